/*
 * Form finding is tested two ways: through rmRelaxMulti and rmRelaxCablenet fed by ExtMesh,
 * ExtLink and extPoint, and directly on rmToolClass. On the engine the calls run Begin,
 * setEpsilon, one beginObject/makeNodes/makeCables/endObject group per object, makeGlobNodes,
 * setFFSteps, formFind, GetNodes and End. Small models with hand-worked answers check welding,
 * per-axis restraints, FDM against NFDM cables, fixed lengths, tension trusses, pressure, the warp
 * direction and every error message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using rmToolCommon;
using Xunit;

namespace rmSolve.Tests
{
    public class SolverTests
    {
        // the boundary vertices of a Host.Grid, fixed through extPoint
        internal static extPoint FixBoundary(Mesh mesh, int n)
        {
            // Grid vertex v is in column v % (n + 1). It lies on the boundary when that column is
            // 0 or n, or when v <= n (row 0) or v >= n (n + 1) (row n). For n = 2 that is every
            // vertex but 4. With no flags, extPoint holds each of them on all three axes.
            var boundary = Enumerable.Range(0, mesh.Vertices.Count)
                .Where(v => v % (n + 1) == 0 || v % (n + 1) == n || v <= n || v >= n * (n + 1))
                .Select(v => (Point3d)mesh.Vertices[v]).ToList();
            return Host.Run(new extPoint(), boundary);
        }

        /// <summary>
        /// Tags the mesh through ExtMesh (a null warp leaves that input unset) and fixes its
        /// boundary. It then runs rmRelaxMulti with 3 at input 0, the tagged mesh at 2, no curves
        /// at 3, the fixed points and their codes at 4 and 5, and 100 at 7.
        /// </summary>
        internal static rmRelaxMulti Relax(Mesh mesh, int n, double sx, double sy, double pressure, object warp = null)
        {
            var tagged = Host.Run(new ExtMesh(), mesh, sx, sy, pressure, warp).Output(0);
            extPoint fix = FixBoundary(mesh, n);
            return Host.Run(new rmRelaxMulti(), 3, null, tagged, new List<Curve>(), fix.Output(0), fix.Output(1), null, 100);
        }

        [Fact]
        public void RelaxMultiSettlesASkewBoundaryIntoASaddleWithThePrescribedStress()
        {
            const int n = 8;
            // Only the boundary vertices are raised, to 2 (1 - 2i/n)(1 - 2j/n). This gives +2 at
            // corners (0, 0) and (n, n), -2 at (n, 0) and (0, n), and straight lines between; the
            // interior starts flat.
            Mesh mesh = Host.Grid(n, 8, (i, j) => (i % n == 0 || j % n == 0) ? 2 * (1 - 2.0 * i / n) * (1 - 2.0 * j / n) : 0);
            rmRelaxMulti relax = Relax(mesh, n, 1.5, 1.0, 0);

            Assert.Empty(relax.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            var relaxed = (Mesh)relax.Output(0).Single();
            // above the middle towards the high corners (0, 0) and (n, n), below it towards the low ones
            Assert.True(relaxed.Vertices[2 * (n + 1) + 2].Z > 0.1 && relaxed.Vertices[(n - 2) * (n + 1) + n - 2].Z > 0.1);
            Assert.True(relaxed.Vertices[2 * (n + 1) + n - 2].Z < -0.1 && relaxed.Vertices[(n - 2) * (n + 1) + 2].Z < -0.1);
            // Output 2 has one value per face: two triangles per cell give 2 x 8 x 8 = 128, each
            // near the warp value 1.5. Output 3 likewise stays near the weft value 1.0.
            Assert.Equal(2 * n * n, relax.Output(2).Count);
            Assert.All(relax.Output(2), s => Assert.Equal(1.5, (double)s, 0.02));
            Assert.All(relax.Output(3), s => Assert.Equal(1.0, (double)s, 0.02));
            // Output 4 has one entry per vertex, and every colour in output 5 is fully opaque.
            Assert.Equal(mesh.Vertices.Count, relax.Output(4).Count);
            Assert.All(relax.Output(5), c => Assert.Equal(255, ((Color)c).A));
        }

        [Fact]
        public void RelaxCablenetSettlesWeldedLinesInEquilibrium()
        {
            Func<double, double, double, Point3d> P = (x, y, z) => new Point3d(x, y, z);
            // A five-point polyline along x with its ends raised to z = 1 is crossed by four
            // separate line pieces along y. Their shared endpoints at y = -1, 0 and 1 are to be
            // welded.
            var curves = new List<Curve>
            {
                new PolylineCurve(new[] { P(-2, 0, 1), P(-1, 0, 0), P(0, 0, 0), P(1, 0, 0), P(2, 0, 1) }),
                new LineCurve(P(0, -2, -1), P(0, -1, 0)), new LineCurve(P(0, -1, 0), P(0, 0, 0)),
                new LineCurve(P(0, 0, 0), P(0, 1, 0)), new LineCurve(P(0, 1, 0), P(0, 2, -2))
            };
            var ends = new List<Point3d> { P(-2, 0, 1), P(2, 0, 1), P(0, -2, -1), P(0, 2, -2) };
            // Only the first value, 2.0, is given to ExtLink; the other inputs keep their
            // defaults.
            List<Curve> tagged = Host.Run(new ExtLink(), curves, 2.0).Output(0).Cast<Curve>().ToList();
            // Input 0 is 100, the tagged curves go to input 3, and the four fixed ends go to input
            // 4.
            List<Line> lines = Host.Run(new rmRelaxCablenet(), 100, null, null, tagged, ends).Output(0).Cast<LineCurve>().Select(c => c.Line).ToList();

            // The polyline's four segments plus the four lines make eight.
            Assert.Equal(8, lines.Count);
            var free = lines.SelectMany(l => new[] { l.From, l.To }).Distinct().Where(p => !ends.Contains(p)).ToList();
            // The free nodes are (-1,0,0), (1,0,0), (0,-1,0), (0,1,0) and the crossing (0,0,0).
            // Distinct finds exactly five only if welded endpoints come back with identical
            // coordinates.
            Assert.Equal(5, free.Count);
            foreach (Point3d node in free)
            {
                // cables of equal force: their unit vectors from the node sum to 0, to the solver's tolerance
                var sum = new Vector3d();
                foreach (Line l in lines.Where(l => l.From.Equals(node) || l.To.Equals(node)))
                {
                    Vector3d u = l.From.Equals(node) ? l.To - l.From : l.From - l.To;
                    u.Unitize();
                    sum = new Vector3d(sum.X + u.X, sum.Y + u.Y, sum.Z + u.Z);
                }
                Assert.True(Math.Sqrt(sum * sum) < 1e-2, $"unbalanced at {node.X},{node.Y},{node.Z}");
            }
        }

        [Fact]
        public void EachMistakeGivesItsMessage()
        {
            Mesh flat = Host.Grid(2, 2, (i, j) => 0);
            // Runs rmRelaxMulti with one mesh, the curves and the fixed points at inputs 2 to 4,
            // leaves input 5 unset, and expects exactly one error.
            Func<Mesh, List<Curve>, List<Point3d>, string> error = (mesh, curves, points) =>
                Host.Run(new rmRelaxMulti(), null, null, new List<Mesh> { mesh }, curves, points)
                    .RuntimeMessages(GH_RuntimeMessageLevel.Error).Single();
            var noCurves = new List<Curve>();
            var allVertices = flat.Vertices.Select(v => (Point3d)v).ToList();

            // An empty mesh with no curves gives no nodes at all, whatever points are fixed.
            Assert.Equal("Model without nodes", error(new Mesh(), noCurves, allVertices));
            Assert.Equal("Model without restraints.", error(flat, noCurves, new List<Point3d>()));
            // Fixing every vertex leaves nothing free to move.
            Assert.Equal("Model without degrees of freedom (DOFS)", error(flat, noCurves, allVertices));
            var quad = new Mesh();
            quad.CopyFrom(flat);
            // The cell (0, 1, 4, 3) of the 2 x 2 grid is added as a quad beside its two triangles.
            // With only vertex 0 fixed, the model is otherwise solvable.
            quad.Faces.AddFace(0, 1, 4, 3);
            Assert.Equal("Quad meshes are not supported in NFDM Solver!", error(quad, noCurves, allVertices.Take(1).ToList()));
            // cables without force: the free node's equations are singular
            var slack = Host.Run(new ExtLink(), new List<Curve> { new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)) }, 0.0).Output(0);
            // The lone line has its start (0, 0, 0) fixed and its other end free.
            Assert.Equal("Solver failed to find a solution!", error(new Mesh(), slack.Cast<Curve>().ToList(), allVertices.Take(1).ToList()));

            // the engine itself refuses a quad once the model is otherwise sound
            var tool = new rmToolClass();
            tool.Begin();
            tool.beginObject(Guid.NewGuid());
            tool.makeNodes(new[] { Node(0, 0, 0, 7), Node(1, 0, 0), Node(1, 1, 0), Node(0, 1, 0) });
            // makeFaces accepts the quad and returns 0; only formFind refuses it.
            Assert.Equal(0, tool.makeFaces(new[] { new faceData { index = new[] { 0, 1, 2, 3 } } }));
            Assert.Equal(rmUtil.RM_ERR_QUAD, tool.formFind());
        }

        /// <summary>
        /// Restraint 0 leaves a node free on every axis, while 7 holds all three.
        /// </summary>
        static fpoint Node(double x, double y, double z, int restraint = 0)
        {
            return new fpoint { x = x, y = y, z = z, restraint = restraint };
        }

        /// <summary>
        /// Qwarp and F both take q. In these tests mflags 1 keeps the force density q, mflags 0
        /// keeps the force q, and mflags 2 with Lr drives the cable to length Lr. Types 3 and 2
        /// with E give the truss and the beam.
        /// </summary>
        static cableData Cable(int a, int b, double q, uint mflags = 1, int type = 0, double E = 0, double Lr = 0)
        {
            return new cableData { index = new[] { a, b }, Qwarp = q, F = q, mflags = mflags, type = type, E = E, Lr = Lr };
        }

        // one model of the given objects (nodes and their cables), global restraints, and its nodes after the solve
        static int Solve(double weld, fpoint[] globals, out List<fpoint[]> result, params Tuple<fpoint[], cableData[]>[] objects)
        {
            // Each call builds a fresh engine. The weld tolerance set next decides whether nodes
            // of different objects that lie this close become one node.
            var tool = new rmToolClass();
            tool.Begin();
            tool.setEpsilon(weld);
            // Each object gets its own Guid, and its solved nodes are read back under that Guid.
            var ids = objects.Select(o => Guid.NewGuid()).ToList();
            for (int i = 0; i < objects.Length; i++)
            {
                tool.beginObject(ids[i]);
                tool.makeNodes(objects[i].Item1);
                tool.makeCables(objects[i].Item2);
                tool.endObject();
            }
            // Global nodes come after all the objects. A global node lying on an object's node
            // passes its restraint to that node, as the welding test shows.
            tool.makeGlobNodes(globals);
            tool.setFFSteps(300, 0, 1e-10, false);
            int code = tool.formFind();
            // Each result array has one slot per input node of its object, and GetNodes fills it
            // with the solved nodes.
            result = ids.Select((id, i) => new fpoint[objects[i].Item1.Length]).ToList();
            for (int i = 0; i < ids.Count; i++) tool.GetNodes(ids[i], result[i]);
            tool.End();
            // The formFind code is returned even when it is not RM_OK, and the nodes are read back
            // either way.
            return code;
        }

        static fpoint Solve(fpoint[] nodes, params cableData[] cables)
        {
            List<fpoint[]> result;
            // Uses weld 1e-3, no global nodes and a single object. The last node is returned
            // because every caller puts its free node last.
            Assert.Equal(rmUtil.RM_OK, Solve(1e-3, new fpoint[0], out result, Tuple.Create(nodes, cables)));
            return result[0].Last();
        }

        static double Distance(fpoint a, fpoint b)
        {
            return Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }

        [Fact]
        public void WeldingJoinsObjectsAndRestraintsHoldPerAxis()
        {
            var first = Tuple.Create(new[] { Node(0, 0, 0, 7), Node(1, 0, 1) }, new[] { Cable(0, 1, 1) });
            // The second object's free node sits 0.0004 from the first's at (1, 0, 1). The global
            // node at (1, 0, 1) has restraint 4, so it holds z only.
            var second = Tuple.Create(new[] { Node(1, 0.0004, 1), Node(3, 0, 0, 7) }, new[] { Cable(0, 1, 1) });
            var zOnly = new[] { Node(1, 0, 1, 4) };
            List<fpoint[]> r;

            // welded: one node between the two fixed ends, free in x and y, held in z
            Assert.Equal(rmUtil.RM_OK, Solve(1e-3, zOnly, out r, first, second));
            // The merged node has FDM q 1 to (0, 0, 0) and to (3, 0, 0), so x = (0 + 3) / 2 = 1.5,
            // y = 0 and z is held at 1. Both objects read back that same node.
            Assert.Equal(new[] { 1.5, 0, 1 }, new[] { r[0][1].x, r[0][1].y, r[0][1].z });
            Assert.Equal(new[] { 1.5, 0, 1 }, new[] { r[1][0].x, r[1][0].y, r[1][0].z });

            // apart: each end node goes to the fixed node it hangs from
            Assert.Equal(rmUtil.RM_OK, Solve(1e-5, zOnly, out r, first, second));
            // 0.0004 exceeds 1e-5, so the nodes stay apart. The global node still lands on the
            // first free node, keeping z = 1 while its one cable pulls x to 0; the unheld second
            // node reaches (3, 0, 0).
            Assert.Equal(new double[] { 0, 0, 1 }, new[] { r[0][1].x, r[0][1].y, r[0][1].z });
            Assert.Equal(new double[] { 3, 0, 0 }, new[] { r[1][0].x, r[1][0].y, r[1][0].z });
        }

        [Fact]
        public void FdmKeepsForceDensitiesAndNfdmKeepsForces()
        {
            fpoint[] star = { Node(0, 0, 0, 7), Node(4, 0, 0, 7), Node(0, 4, 0, 7), Node(1, 1, 1) };
            // FDM with q 1, 2, 1 to the fixed points gives x = (1*0 + 2*4 + 1*0) / (1 + 2 + 1) =
            // 2, y = (1*4) / 4 = 1 and z = 0.
            fpoint fdm = Solve(star, Cable(0, 3, 1), Cable(1, 3, 2), Cable(2, 3, 1));
            Assert.True(Math.Abs(fdm.x - 2) < 1e-9 && Math.Abs(fdm.y - 1) < 1e-9 && Math.Abs(fdm.z) < 1e-9);

            // mflags 0 keeps forces instead, so the node moves until the forces 1, 1.2 and 1
            // balance, rather than the force densities.
            fpoint nfdm = Solve(star, Cable(0, 3, 1, 0), Cable(1, 3, 1.2, 0), Cable(2, 3, 1, 0));
            // forces 1, 1.2, 1 along the cables balance
            double fx = 0, fy = 0;
            double[] force = { 1, 1.2, 1 };
            for (int i = 0; i < 3; i++)
            {
                fx += force[i] * (star[i].x - nfdm.x) / Distance(star[i], nfdm);
                fy += force[i] * (star[i].y - nfdm.y) / Distance(star[i], nfdm);
            }
            // The node also settles in z = 0, the plane of its anchors.
            Assert.True(Math.Abs(fx) < 1e-6 && Math.Abs(fy) < 1e-6 && Math.Abs(nfdm.z) < 1e-9);
        }

        [Fact]
        public void FixedLengthCableReachesItsLength()
        {
            fpoint[] nodes = { Node(0, 0, 0, 7), Node(10, 0, 0, 7), Node(0, 10, 0, 7), Node(3, 3, 0) };
            // Cable 0 (mflags 2, Lr 2) ends exactly 2 long. The other two cables pull with force 1
            // each and set its direction.
            fpoint free = Solve(nodes, Cable(0, 3, 1, 2, Lr: 2), Cable(1, 3, 1, 0), Cable(2, 3, 1, 0));
            Assert.Equal(2, Distance(nodes[0], free), 1e-6);
        }

        [Fact]
        public void TensionTrussTakesNoCompression()
        {
            // two cables pull the node up to the origin, shortening the bar to the fixed point above it
            fpoint[] nodes = { Node(-1, 0, 0, 7), Node(1, 0, 0, 7), Node(0, 0, 1, 7), Node(0, 0, -1) };
            // The third element joins the node to (0, 0, 1) with q 0, mflags 0, type 3 and E 1.
            // The cables alone would bring the node to (0, 0, 0), halving that element's length.
            fpoint truss = Solve(nodes, Cable(0, 3, 1), Cable(1, 3, 1), Cable(2, 3, 0, 0, type: 3, E: 1));
            Assert.Equal(0, truss.z, 1e-9);
            fpoint beam = Solve(nodes, Cable(0, 3, 1), Cable(1, 3, 1), Cable(2, 3, 0, 0, type: 2, E: 1));
            // Type 2 with the same data resists the shortening and holds the node well below 0.
            Assert.True(beam.z < -0.1);
        }

        [Fact]
        public void PressureLiftsAFlatMembrane()
        {
            // small deflection of a square under pressure p and stress s: centre rise 0.0737 p a^2 / s
            const int n = 12;
            // Worked: 0.0737 x 0.01 x 10^2 / 1 = 0.0737 for the 10-wide square. The centre vertex
            // is (6, 6), index 6 x 13 + 6 = 84.
            var relaxed = (Mesh)Relax(Host.Grid(n, 10, (i, j) => 0), n, 1, 1, 0.01).Output(0).Single();
            Assert.Equal(0.0737, relaxed.Vertices[n / 2 * (n + 1) + n / 2].Z, 0.003);
        }

        [Fact]
        public void WarpRunsAlongXUnlessGiven()
        {
            // under pressure the membrane is flatter along its stiffer (warp) direction
            const int n = 8;
            Func<object, double> alongX = warp =>
            {
                var relaxed = (Mesh)Relax(Host.Grid(n, 10, (i, j) => 0), n, 3, 1, 0.05, warp).Output(0).Single();
                // The points sit a quarter span from the centre: (i, j) = (2, 4) out along x and
                // (4, 2) out along y. The result is z along x minus z along y, under warp value 3,
                // weft 1 and pressure 0.05.
                return relaxed.Vertices[n / 2 * (n + 1) + n / 4].Z - relaxed.Vertices[n / 4 * (n + 1) + n / 2].Z;
            };
            // Without a warp plane the difference is negative. Given the plane with normal (0, 1,
            // 0) its sign flips, so the warp no longer runs along x.
            Assert.True(alongX(null) < -1e-3);
            Assert.True(alongX(new Plane(new Point3d(), new Vector3d(0, 1, 0))) > 1e-3);
        }
    }
}
