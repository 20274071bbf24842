// The host's part, played with the Rhino/Grasshopper stand-in in stubs/: load the plug-in as
// Grasshopper does, list it, and run one definition, a membrane with edge cables.
// With --license, opens "License info..." of both solver components instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;

/// <summary>
/// Runs once: loads the plug-in and prints its components, then either opens the licence windows or
/// solves the sample model and prints the results.
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        // Loads rmSolve.dll from the program's own folder, not from the working directory.
        Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rmSolve.dll"));
        // Single throws unless the plug-in has exactly one GH_AssemblyInfo subclass.
        var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().Single(t => t.IsSubclassOf(typeof(GH_AssemblyInfo))));
        Console.WriteLine($"{info.Name} {info.Version} by {info.AuthorName}, icon {info.Icon.Width}x{info.Icon.Height}");
        // Each component is created through its parameterless constructor and keyed by class name,
        // so ToDictionary throws if two component classes share a name.
        var components = plugin.GetTypes().Where(t => t.IsSubclassOf(typeof(GH_Component)))
            .Select(t => (GH_Component)Activator.CreateInstance(t)).ToDictionary(c => c.GetType().Name);
        foreach (GH_Component c in components.Values.OrderBy(c => c.SubCategory))
        {
            Console.WriteLine($"  {c.Category} > {c.SubCategory} > {c.Name}");
        }
        if (args.Contains("--license"))
        {
            // These lookups throw KeyNotFoundException if the plug-in has no class of that name.
            ShowLicenseInfo(components["rmRelaxMulti"], components["rmRelaxCablenet"]);
            return;
        }

        // a 6x6 triangulated mesh whose boundary is a skew quadrilateral, flat inside
        const int n = 6;
        var mesh = new Mesh();
        for (int j = 0; j <= n; j++)
        {
            for (int i = 0; i <= n; i++)
            {
                bool edge = i == 0 || j == 0 || i == n || j == n;
                // Only border vertices are lifted, by z = 3(1 - 2i/n)(1 - 2j/n). The corners sit
                // at +3, -3, -3, +3 in the index order 0, n, n(n+1), (n+1)^2 - 1, and each side's
                // midpoint sits at 0.
                mesh.Vertices.Add(10.0 * i / n, 10.0 * j / n, edge ? 3 * (1 - 2.0 * i / n) * (1 - 2.0 * j / n) : 0);
                if (i < n && j < n)
                {
                    // a is the cell's lower-left vertex in row-major order; a+1, a+n+1 and a+n+2
                    // are its right, upper and upper-right neighbours. The two faces split the
                    // cell along that diagonal; with n = 6 this gives 49 vertices and 72
                    // triangles.
                    int a = j * (n + 1) + i;
                    mesh.Faces.AddFace(a, a + 1, a + n + 2);
                    mesh.Faces.AddFace(a, a + n + 2, a + n + 1);
                }
            }
        }
        GH_Component extMesh = Run(components["ExtMesh"], mesh);

        // its naked edges, broken at the corners, become edge cables of force 10
        GH_Component edges = Run(components["rmMeshEdge"], new List<Mesh> { mesh }, 60.0, 120.0);
        // Each polyline from the edge component's output 0 is wrapped in a PolylineCurve and
        // passed to ExtLink as one list.
        GH_Component extLink = Run(components["ExtLink"], edges.Output(0).Cast<Polyline>().Select(p => new PolylineCurve(p)).ToList(), 10.0);

        // the four corners are fixed
        var corners = new[] { 0, n, n * (n + 1), (n + 1) * (n + 1) - 1 }.Select(v => (Point3d)mesh.Vertices[v]).ToList();
        GH_Component fixedPoints = Run(components["extPoint"], corners);

        GH_Component relax = components["rmRelaxMulti"];
        // Only inputs 2 to 5 and 7 are set; the others stay at their registered defaults. Outputs
        // 0 and 1 of the point component go to inputs 4 and 5.
        relax.SetInputList(2, extMesh.Output(0));
        relax.SetInputList(3, extLink.Output(0));
        relax.SetInputList(4, fixedPoints.Output(0));
        relax.SetInputList(5, fixedPoints.Output(1));
        relax.SetInput(7, 100);
        relax.ComputeData();
        // Errors are printed, but the run goes on to read the outputs.
        foreach (string error in relax.RuntimeMessages(GH_RuntimeMessageLevel.Error)) Console.WriteLine("Error: " + error);

        Console.WriteLine("Relaxed vertices:");
        foreach (Mesh relaxed in relax.Output(0))
        {
            foreach (Point3f p in relaxed.Vertices) Console.WriteLine($"  {p.X,7:F3} {p.Y,7:F3} {p.Z,7:F3}");
        }
        // Outputs 2 and 3 are read as lists of numbers, and only their range is printed.
        List<double> warp = relax.Output(2).Cast<double>().ToList(), weft = relax.Output(3).Cast<double>().ToList();
        Console.WriteLine($"Warp stress {warp.Min():F4} to {warp.Max():F4}, weft stress {weft.Min():F4} to {weft.Max():F4}");
    }

    // gives the component's first inputs and runs it
    static GH_Component Run(GH_Component component, params object[] inputs)
    {
        // A value's position in inputs is its input index. Any IList, such as List<Mesh>, becomes
        // a list input; anything else becomes a single item.
        for (int i = 0; i < inputs.Length; i++)
        {
            if (inputs[i] is System.Collections.IList list) component.SetInputList(i, list);
            else component.SetInput(i, inputs[i]);
        }
        // Returns the same component so the caller can read its outputs with Output.
        component.ComputeData();
        return component;
    }

    static void ShowLicenseInfo(params GH_Component[] solvers)
    {
        foreach (GH_Component solver in solvers)
        {
            // Each solver gets a fresh menu. Single throws unless exactly one of the items it
            // appends has this text.
            var menu = new ContextMenuStrip();
            solver.AppendAdditionalMenuItems(menu);
            menu.Items.Cast<ToolStripItem>().Single(item => item.Text == "License info...").PerformClick();
        }
        // Every open form is laid out and counted, whatever opened it.
        var windows = Application.OpenForms.Cast<Form>().ToList();
        int open = windows.Count;
        foreach (Form window in windows)
        {
            // Places the windows left to right, 320 pixels apart, starting at x 40.
            window.Left = 40 + 320 * windows.IndexOf(window);
            window.Top = 40;
            Console.WriteLine($"{window.Text}: {string.Join(" | ", window.Controls.Cast<Control>().Select(c => c.Text.Replace("\r\n", " / ")))}");
            // Counts the windows down as they close; closing the last one ends the message loop
            // started below.
            window.FormClosed += (sender, e) => { if (--open == 0) Application.ExitThread(); };
        }
        // Runs without a main form, so it returns only through the ExitThread call above.
        Application.Run();
    }
}
