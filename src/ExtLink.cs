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
    /// Grasshopper component that writes analysis attributes onto straight-segment curves as
    /// user-dictionary entries, so later components can read them back from the geometry itself.
    /// </summary>
    public class ExtLink : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear,
        /// Subcategory the panel. If you use non-existing tab or panel names,
        /// new tabs/panels will automatically be created.
        /// </summary>
        public ExtLink()
          : base("rmExtLink", "ExtendedLink",
              "A link with attributes",
              "rmSolver", "Components")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // SolveInstance reads these inputs by position, 0 to 6, so reordering or inserting one
            // here needs a matching change there.
            pManager.AddGeometryParameter("Curves", "Curves", "Cables-Truss elements ", GH_ParamAccess.list);
            pManager.AddNumberParameter("Q", "Q", "pre-stress value", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Type", "type", "Type of element (0=cable,1=truss,2=beam)", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Fdm", "Fdm", "Controlled by FDM method (only cables)", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("E", "E", "Stiffness (only truss elements)", GH_ParamAccess.item, 1.0);
            var ixSeed = string.Empty;
            pManager.AddTextParameter("Seed", "Sd", "ixCube seed property", GH_ParamAccess.item, ixSeed);
            pManager.AddNumberParameter("L", "L", "Fixed length (only NFDM cables) ", GH_ParamAccess.item, 0.0);
        }

        

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            
            pManager.AddGeometryParameter("Curves", "Curves", "Cables-Truss elements ", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var curves = new List<Curve>();
            if (!DA.GetDataList(0, curves))
                return;

            var taggedCurves = new List<Curve>();
            var q0 = double.NaN;
            if (!DA.GetData(1, ref q0))
                return;

            var type = 0;
            if (!DA.GetData(2, ref type))
                return;

            bool fdm = false;
            if (!DA.GetData(3, ref fdm))
                return;

            double E = double.NaN;
            if (!DA.GetData(4, ref E))
                return;

            string ixSeed = string.Empty;
            if (!DA.GetData(5, ref ixSeed))
                return;

            double Lr = 0;
            if (!DA.GetData(6, ref Lr))
                return;

            // Curves that are not one of the three handled types are dropped. The output can then
            // be shorter than the input, and its indices no longer line up with it.
            for (int i = 0; i < curves.Count; i++)
            {
                // A null entry is skipped instead of stopping the whole list.
                if (curves[i] is null) continue; 
                // This is an exact type comparison, so a subclass of NurbsCurve does not match. A
                // NurbsCurve of degree above 1 is dropped without tagging, so only
                // straight-segment geometry reaches the output.
                if (curves[i].GetType() == typeof(Rhino.Geometry.NurbsCurve))
                {
                    NurbsCurve c1 = (NurbsCurve)curves[i];
                    if (c1.Degree == 1)
                    {
                        // The key names are the contract with whatever reads these curves. The
                        // same six keys are written in all three branches and must stay in step.
                        // "ixSeed_" is also written by the mesh components.
                        c1.UserDictionary.Set("ixq_", q0);
                        c1.UserDictionary.Set("ixt_", type);
                        c1.UserDictionary.Set("ixfdm_", fdm);
                        c1.UserDictionary.Set("ixE_", E);
                        c1.UserDictionary.Set("ixSeed_", ixSeed);
                        c1.UserDictionary.Set("ixLr_", Lr);
                        taggedCurves.Add(c1);
                    }
                }
                else if (curves[i].GetType() == typeof(Rhino.Geometry.LineCurve))
                {
                    LineCurve c1 = (LineCurve)curves[i];
                    c1.UserDictionary.Set("ixq_", q0);
                    c1.UserDictionary.Set("ixt_", type);
                    c1.UserDictionary.Set("ixfdm_", fdm);
                    c1.UserDictionary.Set("ixE_", E);
                    c1.UserDictionary.Set("ixSeed_", ixSeed);
                    c1.UserDictionary.Set("ixLr_", Lr);
                    taggedCurves.Add(c1);
                }
                else if(curves[i].GetType() == typeof(Rhino.Geometry.PolylineCurve))
                {
                    PolylineCurve c1 = (PolylineCurve)curves[i];
                    c1.UserDictionary.Set("ixq_", q0);
                    c1.UserDictionary.Set("ixt_", type);
                    c1.UserDictionary.Set("ixfdm_", fdm);
                    c1.UserDictionary.Set("ixE_", E);
                    c1.UserDictionary.Set("ixSeed_", ixSeed);
                    c1.UserDictionary.Set("ixLr_", Lr);
                    taggedCurves.Add(c1);
                }
            }
            // Only the tagged curves are output. Curves that were skipped or dropped leave no
            // placeholder.
            DA.SetDataList(0, taggedCurves);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Resource1.Array_on_Curve;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{1226db1e-b7f4-4e06-bc78-574f8d25cc62}"); }
        }
    }
}
