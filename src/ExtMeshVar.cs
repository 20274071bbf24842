using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace rmSolve
{
    /// <summary>
    /// Variant of ExtMesh with two extra list inputs for warp and weft pre-tension. Inputs 0 to 7
    /// match ExtMesh in order and meaning, so both must change together.
    /// </summary>
    public class ExtMeshVar : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ExtMeshVar class.
        /// </summary>
        public ExtMeshVar()
          : base("rmExtMeshVar", "ExtMeshVar",
              "Mesh with Attributes and variable pre-stress",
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
            pManager.AddTextParameter("Seed", "Sd", "ixCube seed property", GH_ParamAccess.item, ixSeed);

            // The lists default to empty. They are stored as given, with no check that their
            // lengths match each other or the mesh.
            var warpTens = new List<double>();
            pManager.AddNumberParameter("WarpT", "Warp List", "List of warp pre-tensions",GH_ParamAccess.list, warpTens);
            var weftTens = new List<double>();
            pManager.AddNumberParameter("WeftT", "Weft List", "List of weft pre-tensions", GH_ParamAccess.list, weftTens);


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

            var warpList = new List<double>();
            // Indices 8 and 9 follow the two list parameters registered last.
            if (!DA.GetDataList(8, warpList)) return;

            var weftList = new List<double>();
            if (!DA.GetDataList(9, weftList)) return;

            mesh.UserDictionary.Set("ixSx_",Sx);
            mesh.UserDictionary.Set("ixSy_",Sy);
            mesh.UserDictionary.Set("ixP_", P);


            // Unlike the other entries, these keys have no "ix" prefix and no trailing underscore.
            // Readers must use these exact names.
            mesh.UserDictionary.Set("warp_P", warpList);
            mesh.UserDictionary.Set("weft_P", weftList);

            mesh.UserDictionary.Set("ixSeed_", ixSeed);
            // As in ExtMesh, only valid planes are stored, and only their normals.
            if (plWarp.IsValid) mesh.UserDictionary.Set("ixWarp_",plWarp.Normal);
            if (plWeft.IsValid) mesh.UserDictionary.Set("ixWeft_",plWeft.Normal);

            mesh.Flip(flip, flip, flip);
            DA.SetData(0, mesh);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resource1.Separate_2;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("275A7C18-98BE-4AF7-9CF7-08C6155D7547"); }
        }
    }
}
