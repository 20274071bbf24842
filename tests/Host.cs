using System.Collections;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

// WinForms windows and the shared engine state are used from one thread at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace rmSolve.Tests
{
    /// <summary>What the host does in the tests: wire inputs, run a component, and a grid mesh to feed it.</summary>
    static class Host
    {
        // gives the component's first inputs (a list for an IList) and runs it once
        public static T Run<T>(T component, params object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                // An array or list goes to the input as a list. A null leaves the input unwired,
                // so the component uses its default.
                if (inputs[i] is IList list) component.SetInputList(i, list);
                else if (inputs[i] != null) component.SetInput(i, inputs[i]);
            }
            component.ComputeData();
            return component;
        }

        // an n x n grid of size x size, triangulated along (1,1); vertex (i, j) is j * (n + 1) + i, z from height(i, j)
        public static Mesh Grid(int n, double size, System.Func<int, int, double> height)
        {
            var mesh = new Mesh();
            for (int j = 0; j <= n; j++)
            {
                for (int i = 0; i <= n; i++)
                {
                    mesh.Vertices.Add(size * i / n, size * j / n, height(i, j));
                    // The last row and column only add vertices, since faces start at cells. For n
                    // = 1 the faces are (0, 1, 3) and (0, 3, 2).
                    if (i == n || j == n) continue;
                    int a = j * (n + 1) + i;
                    mesh.Faces.AddFace(a, a + 1, a + n + 2);
                    mesh.Faces.AddFace(a, a + n + 2, a + n + 1);
                }
            }
            return mesh;
        }
    }
}
