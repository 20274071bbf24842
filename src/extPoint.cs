using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

// In order to load the result of this wizard, you will also need to
// add the output bin/ folder of this project to the list of loaded
// folder in Grasshopper.
// You can use the _GrasshopperDeveloperSettings Rhino command for that.

namespace rmSolve
{
    /// <summary>
    /// Component that encodes three movement-constraint toggles into one integer per point.
    /// </summary>
    public class extPoint : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear,
        /// Subcategory the panel. If you use non-existing tab or panel names,
        /// new tabs/panels will automatically be created.
        /// </summary>
        public extPoint() : base("rmExtPoint", "extPoint","A point with restraints", "rmSolver", "Components")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Points", "Point list", GH_ParamAccess.list);
            // All three toggles default to true, so unconnected toggles mean the point is fully
            // restrained, mask 7.
            pManager.AddBooleanParameter("Dx", "Dx", "X movement contraint", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Dy", "Dy", "Y movement contraint", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Dz", "Dz", "Z movement contraint", GH_ParamAccess.item, true);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            
            pManager.AddPointParameter("Points", "Points", "List of points", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Restraints", "Restraints", "List of restraints", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var pts = new List<Point3d>();
            if (!DA.GetDataList(0, pts))
                return;

            bool dx = true;
            if (!DA.GetData(1, ref dx))
                return;

            bool dy = true;
            if (!DA.GetData(2, ref dy))
                return;

            bool dz = true;
            if (!DA.GetData(3, ref dz))
                return;

            // Bit flags: X is 1, Y is 2, Z is 4. For example, Dx and Dz true with Dy false gives 1
            // | 4 = 5, and all three false gives 0.
            int restraint = 0;
            if (dx) restraint |= 1;
            if (dy) restraint |= 2;
            if (dz) restraint |= 4;

            // Every point gets the same mask. Restraints[i] pairs with Points[i], and both outputs
            // always have the same length.
            var restraints=  new List<int>();
            var cnt = pts.Count;
            for (int i = 0; i < cnt; i++)
            {
                restraints.Add(restraint);
            }
            // Points pass through unchanged, so downstream components can zip them with the
            // restraint list by index.
            DA.SetDataList(0, pts);
            DA.SetDataList(1, restraints);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resource1.Point;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{dc406923-8913-4e78-b015-da639bd1a06e}"); }
        }
    }
}
