using System;
using Grasshopper.Kernel;
using Rhino.Geometry;


// In order to load the result of this wizard, you will also need to
// add the output bin/ folder of this project to the list of loaded
// folder in Grasshopper.
// You can use the _GrasshopperDeveloperSettings Rhino command for that.

namespace rmSolve
{
    /// <summary>
    /// Component that attaches warp and weft stress, internal pressure, direction normals and a
    /// seed string to a mesh's user dictionary, and can flip the mesh.
    /// </summary>
    public class ExtMesh : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear,
        /// Subcategory the panel. If you use non-existing tab or panel names,
        /// new tabs/panels will automatically be created.
        /// </summary>
        public ExtMesh()
          : base("rmExtMesh", "ExtMesh",
              "Mesh with Attributes",
              "rmSolver", "Components")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh to attach attributes", GH_ParamAccess.item);
            pManager.AddNumberParameter("Sx", "Sx", "Stress in warp direction", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Sy", "Sy", "Stress in weft direction", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Pressure", "P", "Internal Pressure", GH_ParamAccess.item, 0.0);
            pManager.AddPlaneParameter("Warp", "Warp", "Warp plane", GH_ParamAccess.item, Plane.Unset);
            pManager.AddPlaneParameter("Weft", "Weft", "Weft plane", GH_ParamAccess.item, Plane.Unset);
            pManager.AddBooleanParameter("Flip", "Flip", "Flip mesh orientation", GH_ParamAccess.item, false);
            var ixSeed = string.Empty;
            pManager.AddTextParameter("Seed", "Sd", "ixCube seed property", GH_ParamAccess.item,ixSeed);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
           
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh with attributes", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var mesh = new Mesh();
            if (!DA.GetData(0, ref mesh))
                return;
            // An invalid mesh gives no output, so attributes never ride on broken geometry.
            if (!mesh.IsValid)
                return;
          
            var Sx = double.NaN;
            if (!DA.GetData(1, ref Sx))
                return;
            var Sy = double.NaN;
            if (!DA.GetData(2, ref Sy))
                return;
            var P = 0.0;
            if (!DA.GetData(3, ref P))
                return;

            // Both plane inputs default to Plane.Unset, which fails IsValid below. An unconnected
            // plane therefore leaves its key absent instead of storing a meaningless normal.
            Plane plWarp = Plane.Unset;
            Plane plWeft = Plane.Unset;
            if (!DA.GetData(4, ref plWarp))
                return;
            if (!DA.GetData(5, ref plWeft))
                return;

            bool flip = false;
            if (!DA.GetData(6, ref flip))
                return;
            var ixSeed = string.Empty;
            if (!DA.GetData(7, ref ixSeed))
                return;

            mesh.UserDictionary.Set("ixSx_",Sx);
            mesh.UserDictionary.Set("ixSy_",Sy);
            mesh.UserDictionary.Set("ixP_",P);
            mesh.UserDictionary.Set("ixSeed_",ixSeed);
            // Only the plane normal is stored; its origin and in-plane axes are discarded. Readers
            // must allow "ixWarp_" and "ixWeft_" to be missing.
            if (plWarp.IsValid) mesh.UserDictionary.Set("ixWarp_",plWarp.Normal);
            if (plWeft.IsValid) mesh.UserDictionary.Set("ixWeft_",plWeft.Normal);

            // With flip false, all three arguments are false and the mesh is left unchanged. With
            // true, vertex normals, face normals and face orientation are reversed together, so
            // they stay consistent with each other.
            mesh.Flip(flip, flip, flip);
            DA.SetData(0, mesh);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resource1.Separate_1;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{6aaaf3c4-64a0-4795-88ef-69d4633d17d5}"); }
        }
    }
}
