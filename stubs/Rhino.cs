// Stand-in for RhinoCommon (Rhino.Geometry, Rhino.Collections), the host CAD system's SDK,
// which no registry serves and which cannot run here. It holds only the members that rmSolve
// calls, plus what the example and tests need to make input. Curves are held as their
// control points, parameterised by point index and evaluated as that polygon, which is exact
// for lines, polylines and degree-1 NURBS curves, the only curves rmSolve relaxes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }
    }

    public struct Point3f
    {
        public float X, Y, Z;

        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static implicit operator Point3d(Point3f p)
        {
            return new Point3d(p.X, p.Y, p.Z);
        }
    }

    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        // Rhino's RhinoMath.UnsetValue in each component
        public static Vector3d Unset => new Vector3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);

        public bool Unitize()
        {
            double length = Math.Sqrt(this * this);
            if (!(length > 0) || double.IsInfinity(length)) return false;
            X /= length; Y /= length; Z /= length;
            return true;
        }

        public static double operator *(Vector3d a, Vector3d b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
    }

    public struct Plane
    {
        public Vector3d Normal;

        /// <summary>
        /// The origin argument is ignored here and only the normal is kept, while RhinoCommon's
        /// Plane stores the origin and also builds X and Y axes from the normal.
        /// </summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            normal.Unitize();
            Normal = normal;
        }

        public static Plane Unset => new Plane { Normal = Vector3d.Unset };

        public bool IsValid => Normal.X > -1e308 && Math.Abs(Normal * Normal - 1) < 1e-9;
    }

    public struct Interval
    {
        public double Min, Max;

        public Interval(double min, double max) { Min = min; Max = max; }
    }

    public struct Line
    {
        public Point3d From, To;

        public Line(Point3d from, Point3d to) { From = from; To = to; }
    }

    public class Polyline : List<Point3d>
    {
        public bool IsClosed => Count > 2 && this[0].Equals(this[Count - 1]);
    }

    public abstract class GeometryBase
    {
        public Rhino.Collections.ArchivableDictionary UserDictionary { get; } = new Rhino.Collections.ArchivableDictionary();
    }

    public struct MeshFace
    {
        public int A, B, C, D;

        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }

        public bool IsQuad => C != D;
    }

    public class MeshVertexList : List<Point3f>
    {
        public int Add(double x, double y, double z)
        {
            Add(new Point3f((float)x, (float)y, (float)z));
            return Count - 1;
        }
    }

    public class MeshFaceList : List<MeshFace>
    {
        public int AddFace(int a, int b, int c) { return AddFace(a, b, c, c); }

        public int AddFace(int a, int b, int c, int d)
        {
            Add(new MeshFace(a, b, c, d));
            return Count - 1;
        }
    }

    public class Mesh : GeometryBase
    {
        public MeshVertexList Vertices { get; } = new MeshVertexList();
        public MeshFaceList Faces { get; } = new MeshFaceList();

        public bool IsValid => Vertices.Count > 0 && Faces.Count > 0 &&
            Faces.All(f => new[] { f.A, f.B, f.C, f.D }.All(i => i >= 0 && i < Vertices.Count));

        public void CopyFrom(Mesh other)
        {
            Vertices.Clear(); Vertices.AddRange(other.Vertices);
            Faces.Clear(); Faces.AddRange(other.Faces);
        }

        /// <summary>
        /// This stub only reverses the vertex order of each face and ignores the two normal flags,
        /// since it holds no normals; RhinoCommon's Mesh.Flip also reverses vertex and face normals
        /// when those flags are true.
        /// </summary>
        public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation)
        {
            if (!faceOrientation) return;
            for (int i = 0; i < Faces.Count; i++)
            {
                MeshFace f = Faces[i];
                Faces[i] = f.IsQuad ? new MeshFace(f.A, f.D, f.C, f.B) : new MeshFace(f.A, f.C, f.B, f.B);
            }
        }

        // Every chain of edges used by one face only; a closed loop ends on its first point.
        public Polyline[] GetNakedEdges()
        {
            var uses = new Dictionary<Tuple<int, int>, int>();
            foreach (MeshFace f in Faces)
            {
                int[] v = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                for (int i = 0; i < v.Length; i++)
                {
                    var edge = Tuple.Create(Math.Min(v[i], v[(i + 1) % v.Length]), Math.Max(v[i], v[(i + 1) % v.Length]));
                    uses.TryGetValue(edge, out int n);
                    uses[edge] = n + 1;
                }
            }
            var next = new Dictionary<int, List<int>>();
            foreach (var edge in uses.Where(u => u.Value == 1).Select(u => u.Key))
            {
                foreach (var end in new[] { Tuple.Create(edge.Item1, edge.Item2), Tuple.Create(edge.Item2, edge.Item1) })
                {
                    if (!next.ContainsKey(end.Item1)) next[end.Item1] = new List<int>();
                    next[end.Item1].Add(end.Item2);
                }
            }
            var chains = new List<Polyline>();
            while (next.Count > 0)
            {
                // open chains start at one of their ends
                int at = next.Where(n => n.Value.Count % 2 == 1).Select(n => n.Key).DefaultIfEmpty(next.Keys.First()).First();
                var chain = new Polyline { Vertices[at] };
                while (next.TryGetValue(at, out List<int> ends))
                {
                    int to = ends[0];
                    Unlink(next, at, to);
                    Unlink(next, to, at);
                    chain.Add(Vertices[to]);
                    at = to;
                }
                chains.Add(chain);
            }
            return chains.Count > 0 ? chains.ToArray() : null;
        }

        static void Unlink(Dictionary<int, List<int>> next, int from, int to)
        {
            next[from].Remove(to);
            if (next[from].Count == 0) next.Remove(from);
        }
    }

    public abstract class Curve : GeometryBase
    {
        protected readonly List<Point3d> points;

        protected Curve(IEnumerable<Point3d> controlPoints) { points = controlPoints.ToList(); }

        public Interval Domain => new Interval(0, points.Count - 1);

        protected abstract Curve Piece(List<Point3d> piecePoints);

        Point3d PointAt(double t)
        {
            int i = Math.Min((int)Math.Floor(t), points.Count - 2);
            double u = t - i;
            Point3d a = points[i], b = points[i + 1];
            return new Point3d(a.X + (b.X - a.X) * u, a.Y + (b.Y - a.Y) * u, a.Z + (b.Z - a.Z) * u);
        }

        public Curve[] Split(IEnumerable<double> t)
        {
            var cuts = t.Where(c => c > 0 && c < points.Count - 1).Distinct().OrderBy(c => c).ToList();
            cuts.Insert(0, 0);
            cuts.Add(points.Count - 1);
            var pieces = new List<Curve>();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                var piecePoints = new List<Point3d> { PointAt(cuts[i]) };
                for (int k = (int)Math.Floor(cuts[i]) + 1; k < cuts[i + 1]; k++) piecePoints.Add(points[k]);
                piecePoints.Add(PointAt(cuts[i + 1]));
                pieces.Add(Piece(piecePoints));
            }
            return pieces.ToArray();
        }
    }

    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }) { }

        public Line Line => new Line(points[0], points[1]);

        protected override Curve Piece(List<Point3d> piecePoints) { return new LineCurve(piecePoints[0], piecePoints[1]); }
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> polyline) : base(polyline) { }

        public int PointCount => points.Count;

        public Point3d Point(int index) { return points[index]; }

        protected override Curve Piece(List<Point3d> piecePoints) { return new PolylineCurve(piecePoints); }
    }

    public class NurbsCurve : Curve
    {
        NurbsCurve(int degree, IEnumerable<Point3d> controlPoints) : base(controlPoints) { Degree = degree; }

        /// <summary>
        /// The periodic flag is ignored and the curve is always evaluated as its control polygon,
        /// whatever the degree, unlike RhinoCommon, which builds a real NURBS curve of that degree
        /// and can return null for invalid input.
        /// </summary>
        public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> controlPoints)
        {
            return new NurbsCurve(degree, controlPoints);
        }

        public int Degree { get; }

        public Point3d PointAtStart => points[0];

        public Point3d PointAtEnd => points[points.Count - 1];

        protected override Curve Piece(List<Point3d> piecePoints) { return new NurbsCurve(Degree, piecePoints); }
    }
}

namespace Rhino.Collections
{
    public class ArchivableDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> items = new Dictionary<string, object>();

        public bool Set(string key, double value) { items[key] = value; return true; }
        public bool Set(string key, int value) { items[key] = value; return true; }
        public bool Set(string key, bool value) { items[key] = value; return true; }
        public bool Set(string key, string value) { items[key] = value; return true; }
        public bool Set(string key, Rhino.Geometry.Vector3d value) { items[key] = value; return true; }
        public bool Set(string key, IEnumerable<double> values) { items[key] = new List<double>(values); return true; }

        public bool TryGetDouble(string key, out double value) { return TryGet(key, out value); }
        public bool TryGetInteger(string key, out int value) { return TryGet(key, out value); }
        public bool TryGetBool(string key, out bool value) { return TryGet(key, out value); }
        public bool TryGetVector3d(string key, out Rhino.Geometry.Vector3d value) { return TryGet(key, out value); }

        bool TryGet<T>(string key, out T value)
        {
            bool found = items.TryGetValue(key, out object item) && item is T;
            value = found ? (T)item : default(T);
            return found;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
