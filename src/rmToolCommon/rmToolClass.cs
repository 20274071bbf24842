/*
 * Builds a form-finding model from objects and relaxes it by the force density method. Between
 * beginObject and endObject, an object's points are welded into one shared node list by distance.
 * Its triangles and cables are stored with indexes mapped from the object's own point order to
 * those shared nodes, and global points then add restraint bits. formFind checks the model, then
 * repeats ForceDensities (spring strengths from the current shape) and Solve (one LU-factored
 * linear system per coordinate) until no node moves more than the tolerance. Stresses then puts
 * face stresses onto nodes, and GetNodes and getFaces read the results back per object by its
 * Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rmLicense;

namespace rmToolCommon
{
    /// <summary>
    /// The form-finding engine. Objects (meshes, cable groups) give nodes, membrane triangles and
    /// cables; nodes within epsilon of each other are welded into one node of the model. The model
    /// is relaxed by the force density method: each external loop takes every element's force
    /// densities from the current geometry and solves the linear equilibrium of the free nodes,
    /// one coordinate at a time.
    /// </summary>
    public class rmToolClass
    {
        /// <summary>
        /// These feed maxDofs and EnableURS_Solver: 1000 free degrees of freedom without a licence,
        /// 30000 with one, and no limit when FEAT_UNLIMITED is set. FEAT_URS alone decides
        /// EnableURS_Solver.
        /// </summary>
        const int FEAT_URS = 0x01;
        const int FEAT_UNLIMITED = 0x02;
        const int TRIAL_DOFS = 1000;
        const int LICENSED_DOFS = 30000;
        // the equations were singular or a result was not finite
        const int RM_ERR_NOSOLUTION = 900;

        struct V3
        {
            public double X, Y, Z;

            public V3(double x, double y, double z) { X = x; Y = y; Z = z; }

            /// <summary>
            /// Index 0 is X, 1 is Y and any other value is Z, so Solve can address a coordinate by
            /// its loop counter k.
            /// </summary>
            public double this[int k]
            {
                get { return k == 0 ? X : k == 1 ? Y : Z; }
                set { if (k == 0) X = value; else if (k == 1) Y = value; else Z = value; }
            }

            /// <summary>
            /// Euclidean length, from the dot product of the vector with itself.
            /// </summary>
            public double Length => Math.Sqrt(this * this);

            public static V3 operator -(V3 a, V3 b) { return new V3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
            public static V3 operator *(V3 a, double s) { return new V3(a.X * s, a.Y * s, a.Z * s); }
            public static double operator *(V3 a, V3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

            public static V3 Cross(V3 a, V3 b)
            {
                return new V3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
            }
        }

        class Node
        {
            public V3 p;
            public int restraint;
            public double sx, sy;
        }

        /// <summary>
        /// n holds indexes into the shared node list, not into the object's points. warp is copied
        /// from the object when makeFaces runs.
        /// </summary>
        class Face
        {
            public int[] n = new int[3];
            public double Qwarp, Qweft, pressure, cauchy_x, cauchy_y;
            public V3 warp;
            // force densities of the edges opposite each node
            public double[] q = new double[3];
        }

        /// <summary>
        /// L0 is the length when formFind starts. q carries over between external loops, which the
        /// Lr rule in ForceDensities builds on.
        /// </summary>
        class Cable
        {
            public int a, b, type;
            public double Qwarp, F, E, Lr, L0, q;
            public uint mflags;
        }

        /// <summary>
        /// nodes maps the object's point order to shared node indexes. faces keeps one entry per
        /// face offered, null for a quad, so results line up with the caller's arrays.
        /// </summary>
        class ModelObject
        {
            public List<int> nodes = new List<int>();
            public List<Face> faces = new List<Face>();
            public V3 warp;
        }

        /// <summary>
        /// One spring between nodes i and j with force density q. Each cable and each face edge
        /// adds one, so an edge shared by two faces gives two bars.
        /// </summary>
        struct Bar
        {
            public int i, j;
            public double q;
        }

        readonly List<Node> nodes = new List<Node>();
        readonly List<Face> faces = new List<Face>();
        readonly List<Cable> cables = new List<Cable>();
        readonly Dictionary<Guid, ModelObject> objects = new Dictionary<Guid, ModelObject>();
        /// <summary>
        /// Set by beginObject and cleared by endObject and Clear. makeNodes, makeFaces, makeCables
        /// and setWarpWeftDirs all dereference it, so they need an open object.
        /// </summary>
        ModelObject current;
        /// <summary>
        /// Welding distance for makeNodes and makeGlobNodes. Clear keeps it, as it keeps the
        /// setFFSteps values.
        /// </summary>
        double epsilon = 0.001;
        int externalLoops = 1, internalLoops = 0;
        double tolerance = 0.001;
        bool hasPressure, quadOffered;
        /// <summary>
        /// Written only by Stresses and read back through minWarp to maxWeft.
        /// </summary>
        double warpMin, warpMax, weftMin, weftMax;

        /// <summary>Feature bits of the licence: 1 URS, 2 unlimited degrees of freedom.</summary>
        public short license_code;

        /// <summary>
        /// Begin and End both empty the model, so results must be read with GetNodes and getFaces
        /// before End.
        /// </summary>
        public int Begin()
        {
            Clear();
            return rmUtil.RM_OK;
        }

        public int End()
        {
            Clear();
            return rmUtil.RM_OK;
        }

        void Clear()
        {
            nodes.Clear();
            faces.Clear();
            cables.Clear();
            objects.Clear();
            current = null;
            quadOffered = false;
        }

        public void setEpsilon(double weld)
        {
            epsilon = weld;
        }

        public int has_license()
        {
            short code;
            bool licensed = LicenseService.TryGetLicense(out code);
            // Without a licence the feature bits are reset to 0. A licence lost since the last
            // call therefore also drops URS and the higher limit.
            license_code = licensed ? code : (short)0;
            return licensed ? 1 : 0;
        }

        public void mk_askey()
        {
            LicenseService.RequestKey();
        }

        int maxDofs()
        {
            // Example: 400 nodes, each free in all three coordinates, give 1200 free degrees of
            // freedom, which exceeds the trial limit.
            if (has_license() <= 0) return TRIAL_DOFS;
            return ((license_code & FEAT_UNLIMITED) != 0) ? int.MaxValue : LICENSED_DOFS;
        }

        public bool EnableURS_Solver(bool enable)
        {
            // Refreshes license_code before testing bit 1.
            has_license();
            return enable && (license_code & FEAT_URS) != 0;
        }

        /// <summary>
        /// An id used again replaces the earlier entry here, but that object's nodes, faces and
        /// cables stay in the model.
        /// </summary>
        public int beginObject(Guid id)
        {
            current = new ModelObject();
            objects[id] = current;
            return rmUtil.RM_OK;
        }

        public int endObject()
        {
            current = null;
            return rmUtil.RM_OK;
        }

        public void setWarpWeftDirs(fpoint[] dirs)
        {
            // a zero or unset vector is not given; weft always lies perpendicular to warp
            var warp = new V3(dirs[0].x, dirs[0].y, dirs[0].z);
            // A NaN or infinite component fails this comparison and leaves warp zero, so WarpWeft
            // falls back to the global axes. Faces copy warp when made, so this must come before
            // makeFaces.
            current.warp = (warp.Length < 1e300) ? warp : new V3();
        }

        public int makeNodes(fpoint[] points)
        {
            foreach (fpoint p in points)
            {
                var at = new V3(p.x, p.y, p.z);
                // Takes the first node within epsilon in creation order, not the nearest one. The
                // search is linear over all nodes, so welding n points costs on the order of n
                // squared comparisons.
                int i = nodes.FindIndex(n => (n.p - at).Length <= epsilon);
                if (i < 0)
                {
                    i = nodes.Count;
                    nodes.Add(new Node { p = at });
                }
                // Restraint bits only accumulate: a point welded onto a node fixes those
                // coordinates for every object sharing that node.
                nodes[i].restraint |= p.restraint;
                current.nodes.Add(i);
            }
            return rmUtil.RM_OK;
        }

        /// <summary>Adds the triangles; returns how many were accepted (a quad is not).</summary>
        public int makeFaces(faceData[] data)
        {
            int accepted = 0;
            foreach (faceData d in data)
            {
                Face f = null;
                // The indexes refer to the object's points in the order given to makeNodes, so
                // makeNodes must come first for this object.
                if (d.index[2] == d.index[3])
                {
                    f = new Face { Qwarp = d.Qwarp, Qweft = d.Qweft, pressure = d.pressure, warp = current.warp };
                    for (int k = 0; k < 3; k++) f.n[k] = current.nodes[d.index[k]];
                    faces.Add(f);
                    accepted++;
                }
                else
                {
                    // The quad is dropped, but formFind returns RM_ERR_QUAD until the next Clear.
                    quadOffered = true;
                }
                // Adds null for a quad so that position k in getFaces stays the caller's face k.
                current.faces.Add(f);
            }
            return accepted;
        }

        public int makeCables(cableData[] data)
        {
            foreach (cableData d in data)
            {
                // End indexes are mapped through the open object's points, like face indexes.
                cables.Add(new Cable
                {
                    a = current.nodes[d.index[0]],
                    b = current.nodes[d.index[1]],
                    type = d.type,
                    Qwarp = d.Qwarp,
                    F = d.F,
                    E = d.E,
                    Lr = d.Lr,
                    mflags = d.mflags
                });
            }
            return rmUtil.RM_OK;
        }

        /// <summary>Every model node within epsilon of a global node takes its restraint bits.</summary>
        public int makeGlobNodes(fpoint[] globals)
        {
            foreach (fpoint g in globals)
            {
                var at = new V3(g.x, g.y, g.z);
                foreach (Node n in nodes)
                {
                    // Unlike makeNodes, this adds no node: a global point farther than epsilon
                    // from every node has no effect.
                    if ((n.p - at).Length <= epsilon) n.restraint |= g.restraint;
                }
            }
            return rmUtil.RM_OK;
        }

        public void setFFSteps(int loops, int steps, double tol, bool pressure)
        {
            // steps only count when pressure is true. A loops value below 1 still runs one
            // external loop.
            externalLoops = loops;
            internalLoops = steps;
            tolerance = tol;
            hasPressure = pressure;
        }

        public int formFind()
        {
            if (nodes.Count == 0) return rmUtil.RM_ERR_NULLNODE;
            // Counts restrained coordinates. Bits 0, 1 and 2 are x, y and z, so restraint 7 counts
            // 3 and restraint 5 counts 2; higher bits are ignored.
            int restrained = nodes.Sum(n => (n.restraint & 1) + ((n.restraint >> 1) & 1) + ((n.restraint >> 2) & 1));
            int free = 3 * nodes.Count - restrained;
            // The checks run in this order, so a model that has quads and no restraint reports
            // RM_ERR_NOREST.
            if (restrained == 0) return rmUtil.RM_ERR_NOREST;
            if (free == 0) return rmUtil.RM_ERR_ZERODOF;
            // maxDofs calls has_license, so the licence is read again on every formFind.
            if (free > maxDofs()) return rmUtil.RM_ERR_MAXDOF;
            if (quadOffered) return rmUtil.RM_ERR_QUAD;

            foreach (Cable c in cables)
            {
                // L0 and the starting q come from the geometry before any relaxation. A cable with
                // both ends on one node is skipped later in ForceDensities.
                c.L0 = (nodes[c.b].p - nodes[c.a].p).Length;
                c.q = c.F / c.L0;
            }
            for (int loop = 0; loop < Math.Max(1, externalLoops); loop++)
            {
                // V3 is a struct, so this array keeps the positions from the loop's start while
                // Solve moves the nodes.
                V3[] before = nodes.Select(n => n.p).ToArray();
                List<Bar> bars = ForceDensities();
                // Factors are dropped at each external loop because the bars change. Within one
                // loop the bars stay fixed, so later inner steps reuse the factors and only the
                // pressure loads follow the moved shape.
                var factors = new LU[3];
                // Runs internalLoops + 1 solves when there is pressure and one otherwise; for
                // example, steps 3 gives 4 solves.
                for (int step = 0; step <= (hasPressure ? internalLoops : 0); step++)
                {
                    if (!Solve(bars, factors)) return RM_ERR_NOSOLUTION;
                }
                double moved = 0;
                for (int i = 0; i < nodes.Count; i++) moved = Math.Max(moved, (nodes[i].p - before[i]).Length);
                // Stops early once the largest node movement in this loop is within tolerance.
                // Otherwise all external loops run.
                if (moved <= tolerance) break;
            }
            // Runs after convergence or after the last loop alike. The failure returns above skip
            // it, so the stress values from any earlier run are kept.
            Stresses();
            return rmUtil.RM_OK;
        }

        // warp: the given direction, else the global X axis (Y where X is normal to the face),
        // projected on the face; weft: perpendicular to warp in the face
        static void WarpWeft(Face f, V3 normal, out V3 w, out V3 v)
        {
            // Subtracting the normal component projects the given warp onto the face's plane.
            // Example: normal (0,0,1) with no warp gives w = (1,0,0) and v = n × w = (0,1,0).
            V3 n = normal * (1 / normal.Length);
            w = f.warp - n * (f.warp * n);
            if (w.Length < 1e-9) w = new V3(1, 0, 0) - n * n.X;
            if (w.Length < 1e-9) w = new V3(0, 1, 0) - n * n.Y;
            w = w * (1 / w.Length);
            // n and w are unit vectors and perpendicular, so v is a unit vector too.
            v = V3.Cross(n, w);
        }

        // edge vectors l_k = x_(k+2) - x_(k+1), opposite each node k, and the face's normal (twice its area long)
        V3[] Edges(Face f, out V3 normal)
        {
            V3 a = nodes[f.n[0]].p, b = nodes[f.n[1]].p, c = nodes[f.n[2]].p;
            normal = V3.Cross(b - a, c - a);
            return new[] { c - b, a - c, b - a };
        }

        List<Bar> ForceDensities()
        {
            var bars = new List<Bar>();
            foreach (Cable c in cables)
            {
                // A cable folded onto one welded node has no length and adds no bar.
                if (c.a == c.b) continue;
                double L = (nodes[c.b].p - nodes[c.a].p).Length;
                if (c.type == 2 || c.type == 3)
                {
                    // beam and tension truss: elastic bars on their starting length; the truss takes no compression
                    double force = c.F + c.E * (L - c.L0) / c.L0;
                    if (c.type == 3) force = Math.Max(0, force);
                    c.q = force / L;
                }
                else if ((c.mflags & 1) != 0)
                {
                    // mflags bit 1 fixes the force density itself at Qwarp, whatever the length.
                    c.q = c.Qwarp;
                }
                else if ((c.mflags & 2) != 0 && c.Lr > 0)
                {
                    // Scales the previous loop's q, so the changes compound across external loops,
                    // starting from F / L0 as set in formFind.
                    c.q *= L / c.Lr;
                }
                else
                {
                    // Keeps the force at F on the current length: F 10 on a length of 2.5 gives q
                    // 4.
                    c.q = c.F / L;
                }
                bars.Add(new Bar { i = c.a, j = c.b, q = c.q });
            }
            foreach (Face f in faces)
            {
                V3 normal, w, v;
                V3[] l = Edges(f, out normal);
                WarpWeft(f, normal, out w, out v);
                double area = normal.Length / 2;
                for (int k = 0; k < 3; k++)
                {
                    int i = (k + 1) % 3, j = (k + 2) % 3;
                    // With Qwarp = Qweft = s, the bracket becomes s times l_i · l_j, since w and v
                    // span the face. Example: a = (0,0,0), b = (1,0,0), c = (0,1,0), area 0.5:
                    // edge b–c (opposite the right angle) gets q 0, and both legs get s / 2. An
                    // obtuse angle opposite an edge makes that edge's q negative.
                    f.q[k] = -(f.Qweft * (l[i] * w) * (l[j] * w) + f.Qwarp * (l[i] * v) * (l[j] * v)) / (4 * area);
                    bars.Add(new Bar { i = f.n[i], j = f.n[j], q = f.q[k] });
                }
            }
            return bars;
        }

        // solves sum_j q_ij (x_j - x_i) + p_i = 0 for the free nodes, per coordinate
        bool Solve(List<Bar> bars, LU[] factors)
        {
            var load = new V3[nodes.Count];
            foreach (Face f in faces)
            {
                V3 normal;
                Edges(f, out normal);
                foreach (int i in f.n)
                {
                    // normal is twice the area long, so dividing by 6 gives each of the three
                    // nodes pressure × area / 3 along the normal. The loads follow the current
                    // shape, so they change between inner steps.
                    load[i].X += f.pressure * normal.X / 6;
                    load[i].Y += f.pressure * normal.Y / 6;
                    load[i].Z += f.pressure * normal.Z / 6;
                }
            }
            for (int k = 0; k < 3; k++)
            {
                int[] row = new int[nodes.Count];
                int n = 0;
                // Maps nodes free in coordinate k to equation rows 0 to n - 1. -1 marks a node
                // restrained in k, whose known coordinate goes to the right-hand side.
                for (int i = 0; i < nodes.Count; i++) row[i] = ((nodes[i].restraint >> k) & 1) != 0 ? -1 : n++;
                if (n == 0) continue;

                if (factors[k] == null)
                {
                    // The matrix depends only on the bars and on which nodes are free. A
                    // coordinate with the same restraint pattern as an earlier one therefore
                    // shares that coordinate's factors.
                    for (int s = 0; s < k && factors[k] == null; s++)
                    {
                        if (nodes.All(node => ((node.restraint >> k) & 1) == ((node.restraint >> s) & 1))) factors[k] = factors[s];
                    }
                }
                if (factors[k] == null)
                {
                    var a = new double[n, n];
                    foreach (Bar b in bars)
                    {
                        int ri = row[b.i], rj = row[b.j];
                        // A bar to a restrained node adds only to the free end's diagonal. The
                        // restrained node's coordinate enters through rhs below.
                        if (ri >= 0) a[ri, ri] += b.q;
                        if (rj >= 0) a[rj, rj] += b.q;
                        if (ri >= 0 && rj >= 0)
                        {
                            a[ri, rj] -= b.q;
                            a[rj, ri] -= b.q;
                        }
                    }
                    factors[k] = LU.Factor(a);
                    // Singular matrix. For example, a free node that no bar reaches gives a zero
                    // row and column.
                    if (factors[k] == null) return false;
                }

                var rhs = new double[n];
                for (int i = 0; i < nodes.Count; i++)
                {
                    if (row[i] >= 0) rhs[row[i]] += load[i][k];
                }
                foreach (Bar b in bars)
                {
                    int ri = row[b.i], rj = row[b.j];
                    // Coordinates of restrained neighbours move to the right-hand side, weighted
                    // by the bar's q.
                    if (ri >= 0 && rj < 0) rhs[ri] += b.q * nodes[b.j].p[k];
                    if (rj >= 0 && ri < 0) rhs[rj] += b.q * nodes[b.i].p[k];
                }
                double[] x = factors[k].Solve(rhs);
                // Coordinates solved before a failure have already been written to the nodes.
                if (x.Any(value => double.IsNaN(value) || double.IsInfinity(value))) return false;
                for (int i = 0; i < nodes.Count; i++)
                {
                    if (row[i] >= 0) nodes[i].p[k] = x[row[i]];
                }
            }
            return true;
        }

        // Cauchy stresses that the final edge forces carry on the final shape:
        // sigma = sum_k q_k l_k (x) l_k / A, read along warp and weft
        void Stresses()
        {
            var count = new int[nodes.Count];
            foreach (Node n in nodes) n.sx = n.sy = 0;
            foreach (Face f in faces)
            {
                V3 normal, w, v;
                V3[] l = Edges(f, out normal);
                WarpWeft(f, normal, out w, out v);
                double area = normal.Length / 2;
                f.cauchy_x = f.cauchy_y = 0;
                for (int k = 0; k < 3; k++)
                {
                    // Uses q from the last ForceDensities on the final shape. Example: the unit
                    // right triangle above with q = (0, s/2, s/2) and w = (1,0,0) gives cauchy_x =
                    // (s/2 · 1) / 0.5 = s, and cauchy_y = s the same way.
                    f.cauchy_x += f.q[k] * (l[k] * w) * (l[k] * w) / area;
                    f.cauchy_y += f.q[k] * (l[k] * v) * (l[k] * v) / area;
                }
                foreach (int i in f.n)
                {
                    // A node's stress is the plain mean over its faces, not weighted by area.
                    nodes[i].sx += f.cauchy_x;
                    nodes[i].sy += f.cauchy_y;
                    count[i]++;
                }
            }
            var stressed = new List<Node>();
            for (int i = 0; i < nodes.Count; i++)
            {
                // Nodes reached only by cables have no face and keep 0. They are left out of the
                // minimum and maximum below.
                if (count[i] == 0) continue;
                nodes[i].sx /= count[i];
                nodes[i].sy /= count[i];
                stressed.Add(nodes[i]);
            }
            // With no faces at all, the four extremes are 0.
            warpMin = stressed.Count > 0 ? stressed.Min(n => n.sx) : 0;
            warpMax = stressed.Count > 0 ? stressed.Max(n => n.sx) : 0;
            weftMin = stressed.Count > 0 ? stressed.Min(n => n.sy) : 0;
            weftMax = stressed.Count > 0 ? stressed.Max(n => n.sy) : 0;
        }

        public double minWarp() { return warpMin; }
        public double maxWarp() { return warpMax; }
        public double minWeft() { return weftMin; }
        public double maxWeft() { return weftMax; }

        /// <summary>Gives back the object's nodes, in the order they were given.</summary>
        public int GetNodes(Guid id, fpoint[] points)
        {
            // Throws KeyNotFoundException for an id not given to beginObject since the last Clear.
            // A welded node is reported in each object that shares it, and restraint is not
            // written.
            List<int> ids = objects[id].nodes;
            for (int k = 0; k < ids.Count && k < points.Length; k++)
            {
                Node n = nodes[ids[k]];
                if (points[k] == null) points[k] = new fpoint();
                points[k].x = n.p.X;
                points[k].y = n.p.Y;
                points[k].z = n.p.Z;
                points[k].sx = n.sx;
                points[k].sy = n.sy;
            }
            return rmUtil.RM_OK;
        }

        /// <summary>Gives back the object's faces' stresses, in the order they were given.</summary>
        public int getFaces(Guid id, faceData[] data)
        {
            List<Face> given = objects[id].faces;
            for (int k = 0; k < given.Count && k < data.Length; k++)
            {
                // Quad entries are null, and the caller's element for them is left as it was.
                if (given[k] == null) continue;
                if (data[k] == null) data[k] = new faceData();
                data[k].cauchy_x = given[k].cauchy_x;
                data[k].cauchy_y = given[k].cauchy_y;
            }
            return rmUtil.RM_OK;
        }

        /// <summary>An opaque ARGB colour, from blue at min to red at max.</summary>
        public uint GetColor(double min, double max, double value)
        {
            // Example: min 0, max 10 and value 5 give t 0.5 and red = Math.Round(127.5) = 128
            // (round half to even), blue 127, so 0xFF80007F. max <= min gives pure blue.
            double t = (max > min) ? Math.Max(0, Math.Min(1, (value - min) / (max - min))) : 0;
            uint red = (uint)Math.Round(255 * t);
            return 0xFF000000u | (red << 16) | (255u - red);
        }

        // dense LU factors with partial pivoting
        class LU
        {
            double[,] a;
            int[] perm;

            /// <summary>
            /// Works in place, so the caller's array is overwritten: rows are permuted, multipliers
            /// are stored below the diagonal, and perm[r] is the original row now at r.
            /// </summary>
            public static LU Factor(double[,] a)
            {
                int n = a.GetLength(0);
                var perm = Enumerable.Range(0, n).ToArray();
                double scale = 0;
                foreach (double value in a) scale = Math.Max(scale, Math.Abs(value));
                for (int c = 0; c < n; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                    // A pivot no larger than 1e-12 of the largest entry counts as zero. The
                    // negated test also rejects NaN, and an all-zero matrix (scale 0) always fails
                    // here.
                    if (!(Math.Abs(a[p, c]) > 1e-12 * scale)) return null;
                    if (p != c)
                    {
                        for (int k = 0; k < n; k++)
                        {
                            double t = a[c, k]; a[c, k] = a[p, k]; a[p, k] = t;
                        }
                        int ti = perm[c]; perm[c] = perm[p]; perm[p] = ti;
                    }
                    for (int r = c + 1; r < n; r++)
                    {
                        double m = a[r, c] / a[c, c];
                        // A zero multiplier leaves the row unchanged, so the update is skipped.
                        if (m == 0) continue;
                        a[r, c] = m;
                        for (int k = c + 1; k < n; k++) a[r, k] -= m * a[c, k];
                    }
                }
                return new LU { a = a, perm = perm };
            }

            public double[] Solve(double[] b)
            {
                int n = perm.Length;
                var x = new double[n];
                for (int r = 0; r < n; r++)
                {
                    // Forward substitution with the unit lower factor on b reordered by perm; back
                    // substitution then divides by the pivots on the diagonal.
                    double s = b[perm[r]];
                    for (int k = 0; k < r; k++) s -= a[r, k] * x[k];
                    x[r] = s;
                }
                for (int r = n - 1; r >= 0; r--)
                {
                    double s = x[r];
                    for (int k = r + 1; k < n; k++) s -= a[r, k] * x[k];
                    x[r] = s / a[r, r];
                }
                return x;
            }
        }
    }
}
