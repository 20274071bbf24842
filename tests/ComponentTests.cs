/*
 * Each test wires inputs by position through Host, runs one component once and reads its outputs
 * by index. The tests cover the plug-in's info and its component list, found by reflection, and
 * the tags that ExtMesh, ExtMeshVar and ExtLink write into user dictionaries. They also cover
 * extPoint's restraint codes and the geometry that rmMeshEdge, rmMeshFaceCenter and SplitCurve
 * give for inputs small enough to work out by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace rmSolve.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void PluginListsItselfAndNineComponentsWithIcons()
        {
            var info = new rmSolveInfo();
            Assert.Equal("Rm Components", info.Name);
            Assert.Equal("1.0.0.0", info.Version);
            Assert.Equal(32, info.Icon.Width);

            // Every GH_Component subclass in the assembly is built through its parameterless
            // constructor, so each one needs such a constructor.
            var components = typeof(rmSolveInfo).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GH_Component)))
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            // Nine distinct GUIDs, together with the nine subcategories checked below, mean there
            // are exactly nine components and no two share an ID.
            Assert.Equal(9, components.Select(c => c.ComponentGuid).Distinct().Count());
            Assert.All(components, c => Assert.Equal("rmSolver", c.Category));
            Assert.All(components, c => Assert.Equal(24, c.Icon_24x24.Width));
            // After sorting, the nine subcategories are four Components, two Solver and three
            // Util.
            Assert.Equal(new[] { "Components", "Components", "Components", "Components", "Solver", "Solver", "Util", "Util", "Util" },
                components.Select(c => c.SubCategory).OrderBy(s => s));
        }

        [Fact]
        public void ExtMeshTagsAndFlips()
        {
            // Grid(1, 1) gives four vertices and the two faces (0, 1, 3) and (0, 3, 2).
            Mesh mesh = Host.Grid(1, 1, (i, j) => 0);
            var warp = new Plane(new Point3d(), new Vector3d(1, 0, 0));
            // The values 2, 3 and 0.5 come back under ixSx_, ixSy_ and ixP_. The null weft input
            // stays unset, true asks for the flip, and "s1" is stored as ixSeed_.
            var tagged = (Mesh)Host.Run(new ExtMesh(), mesh, 2.0, 3.0, 0.5, warp, null, true, "s1").Output(0).Single();

            Assert.True(tagged.UserDictionary.TryGetDouble("ixSx_", out double sx) && sx == 2.0);
            Assert.True(tagged.UserDictionary.TryGetDouble("ixSy_", out double sy) && sy == 3.0);
            Assert.True(tagged.UserDictionary.TryGetDouble("ixP_", out double p) && p == 0.5);
            Assert.True(tagged.UserDictionary.TryGetVector3d("ixWarp_", out Vector3d w) && w.X == 1);
            // The weft input was never set, so no ixWeft_ key is written at all.
            Assert.False(tagged.UserDictionary.TryGetVector3d("ixWeft_", out _));
            Assert.Contains(tagged.UserDictionary, pair => pair.Key == "ixSeed_" && (string)pair.Value == "s1");
            // flipped: the first face (0, 1, 3) now runs (0, 3, 1)
            Assert.Equal(new[] { 0, 3, 1 }, new[] { tagged.Faces[0].A, tagged.Faces[0].B, tagged.Faces[0].C });
            Assert.False(tagged.Faces[0].IsQuad);
        }

        [Fact]
        public void ExtMeshVarTagsPerFacePrestress()
        {
            // Inputs 1 to 7 stay unset; only the two lists, at inputs 8 and 9, are given.
            var tagged = (Mesh)Host.Run(new ExtMeshVar(), Host.Grid(1, 1, (i, j) => 0), null, null, null, null, null, null, null,
                new List<double> { 4, 5 }, new List<double> { 6 }).Output(0).Single();

            var tags = tagged.UserDictionary.ToDictionary(pair => pair.Key, pair => pair.Value);
            // Each list is stored whole, even though the two lengths differ (two values against
            // one).
            Assert.Equal(new List<double> { 4, 5 }, (List<double>)tags["warp_P"]);
            Assert.Equal(new List<double> { 6 }, (List<double>)tags["weft_P"]);
            // No value was given for ixSx_, yet it is still written, as 1.0.
            Assert.Equal(1.0, tags["ixSx_"]);
        }

        [Fact]
        public void InvalidMeshGivesNothing()
        {
            // An empty mesh gives no output item from either component.
            Assert.Empty(Host.Run(new ExtMesh(), new Mesh()).Output(0));
            Assert.Empty(Host.Run(new ExtMeshVar(), new Mesh()).Output(0));
        }

        [Fact]
        public void ExtLinkTagsStraightCurvesAndDropsOthers()
        {
            var points = new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0) };
            var curves = new List<Curve>
            {
                new LineCurve(points[0], points[1]),
                new PolylineCurve(points),
                NurbsCurve.Create(false, 1, points),
                NurbsCurve.Create(false, 3, points.Concat(points))
            };
            // ExtLink reads 2.5 back as ixq_, 1 as ixt_, true as ixfdm_, 7.0 as ixE_ and 3.0 as
            // ixLr_; the string sits between the last two.
            List<Curve> tagged = Host.Run(new ExtLink(), curves, 2.5, 1, true, 7.0, "s", 3.0).Output(0).Cast<Curve>().ToList();

            // The line, the polyline and the degree-1 NURBS come back in order. The cubic NURBS
            // through six control points is dropped.
            Assert.Equal(curves.Take(3), tagged);
            foreach (Curve c in tagged)
            {
                Assert.True(c.UserDictionary.TryGetDouble("ixq_", out double q) && q == 2.5);
                Assert.True(c.UserDictionary.TryGetInteger("ixt_", out int type) && type == 1);
                Assert.True(c.UserDictionary.TryGetBool("ixfdm_", out bool fdm) && fdm);
                Assert.True(c.UserDictionary.TryGetDouble("ixE_", out double e) && e == 7.0);
                Assert.True(c.UserDictionary.TryGetDouble("ixLr_", out double lr) && lr == 3.0);
            }
        }

        [Fact]
        public void ExtPointGivesOneRestraintCodePerPoint()
        {
            var points = new List<Point3d> { new Point3d(0, 0, 0), new Point3d(1, 2, 3) };
            // The flags x on, y off, z on give 1 + 4 = 5 for each point, using the restraint bits
            // of fpoint.
            GH_Component c = Host.Run(new extPoint(), points, true, false, true);
            Assert.Equal(points.Cast<object>(), c.Output(0));
            Assert.Equal(new object[] { 5, 5 }, c.Output(1));
            // With no flags given, each point gets 7, so all three axes are held.
            Assert.Equal(new object[] { 7, 7 }, Host.Run(new extPoint(), points).Output(1));
        }

        [Fact]
        public void MeshEdgeBreaksNakedEdgesWithinTheAngleWindow()
        {
            // a 2 x 2 flat grid: one closed naked loop of 8 edges, right angles at the 4 corners, straight between
            var meshes = new List<Mesh> { null, Host.Grid(2, 2, (i, j) => 0) };
            // The null mesh adds no polylines. By default the grid's naked loop breaks at its four
            // right-angle corners, giving four sides of three points each.
            List<Polyline> corners = Host.Run(new rmMeshEdge(), meshes).Output(0).Cast<Polyline>().ToList();
            Assert.Equal(4, corners.Count);
            Assert.All(corners, p => Assert.Equal(3, p.Count));
            // The squared distance between p[0] and p[2] is 4, so each side's ends are 2 apart and
            // the side runs straight.
            Assert.All(corners, p => Assert.Equal(4.0, (p[2] - p[0]) * (p[2] - p[0]), 9));

            // A window of 89 to 181 degrees also takes in the straight 180-degree turns, so all
            // eight unit edges come apart.
            Assert.Equal(8, Host.Run(new rmMeshEdge(), meshes, 89.0, 181.0).Output(0).Count);
            // A window of 10 to 20 degrees catches no vertex, so the loop stays whole: eight
            // vertices plus the repeated start.
            Polyline whole = (Polyline)Host.Run(new rmMeshEdge(), meshes, 10.0, 20.0).Output(0).Single();
            Assert.True(whole.IsClosed);
            Assert.Equal(9, whole.Count);
        }

        [Fact]
        public void FaceCenterAveragesTrianglesAndQuads()
        {
            var mesh = new Mesh();
            mesh.Vertices.Add(0, 0, 0);
            mesh.Vertices.Add(4, 0, 0);
            mesh.Vertices.Add(4, 4, 0);
            mesh.Vertices.Add(0, 4, 4);
            mesh.Faces.AddFace(0, 1, 2, 3);
            mesh.Faces.AddFace(0, 1, 2);
            List<Point3d> centers = Host.Run(new rmMeshFaceCenter(), new List<Mesh> { null, mesh }).Output(0).Cast<Point3d>().ToList();
            // Centres are plain vertex means. The quad gives (0+4+4+0)/4, (0+0+4+4)/4, 4/4 = (2,
            // 2, 1), the triangle gives (8/3, 4/3, 0), and the null mesh adds nothing.
            double[] expected = { 2, 2, 1, 8 / 3.0, 4 / 3.0, 0 };
            double[] actual = centers.SelectMany(c => new[] { c.X, c.Y, c.Z }).ToArray();
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], actual[i], 5);
        }

        [Fact]
        public void SplitCurveGivesEqualParameterPieces()
        {
            var curves = new List<Curve> { null, new LineCurve(new Point3d(0, 0, 0), new Point3d(8, 0, 0)) };
            List<LineCurve> pieces = Host.Run(new SplitCurve(), curves, 4).Output(0).Cast<LineCurve>().ToList();
            // Four pieces of equal parameter length on a line from 0 to 8 run 0-2, 2-4, 4-6 and
            // 6-8.
            Assert.Equal(new double[] { 0, 2, 4, 6 }, pieces.Select(p => p.Line.From.X));
            Assert.Equal(new double[] { 2, 4, 6, 8 }, pieces.Select(p => p.Line.To.X));

            // With one piece the curve is not split: the item at index 1 is the very same input
            // object.
            Assert.Same(curves[1], Host.Run(new SplitCurve(), curves, 1).Output(0)[1]);
        }
    }
}
