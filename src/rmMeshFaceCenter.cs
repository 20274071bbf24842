using System;
using System.Drawing;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper.Kernel;

using Rhino;
using Rhino.Collections;

namespace rmSolve
{
    /// <summary>
    /// Outputs one point per face of every non-null mesh, taken as the plain average of the face's
    /// corner vertices. Points from all meshes go into one flat list, in mesh order and then face
    /// order, so a null mesh adds no entries.
    /// </summary>
    public class rmMeshFaceCenter : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the rmMeshFaceCenter class.
        /// </summary>
        public rmMeshFaceCenter()
          : base("rmMeshFaceCenter", "rmMeshFaceCenter",
              "Outputs a list of centroid points for mesh faces",
              "rmSolver", "Util")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh to parse", GH_ParamAccess.list);
        
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Centroid", "Centroid", 
                "Mesh face centroid's", GH_ParamAccess.list);
        
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Mesh> omeshes = new List<Mesh>();
            if (!DA.GetDataList(0, omeshes))
                return;

            if (omeshes.Count == 0)
                return;

            List<Point3d> fcList = new List<Point3d>();
            for (int k = 0; k < omeshes.Count; k++)
            {
                if (omeshes[k] == null) continue;
                for (int i = 0; i < omeshes[k].Faces.Count; i++)
                {
                    // For a triangle D repeats C, so reading p3 is valid for both face kinds. It
                    // is only used for quads.
                    Point3f p0 = omeshes[k].Vertices[omeshes[k].Faces[i].A];
                    Point3f p1 = omeshes[k].Vertices[omeshes[k].Faces[i].B];
                    Point3f p2 = omeshes[k].Vertices[omeshes[k].Faces[i].C];
                    Point3f p3 = omeshes[k].Vertices[omeshes[k].Faces[i].D];

                    if (omeshes[k].Faces[i].IsQuad)
                    {
                        // This is a vertex average, not an area centroid. The sums are done in
                        // float before widening to double. The square
                        // (0,0,0),(2,0,0),(2,2,0),(0,2,0) gives (1,1,0).
                        Point3d fc = new Point3d((p0.X + p1.X + p2.X + p3.X) / 4.0f, (p0.Y + p1.Y + p2.Y + p3.Y) / 4.0f, (p0.Z + p1.Z + p2.Z + p3.Z) / 4.0f);
                        fcList.Add(fc);

                    }
                    else
                    {
                        // The triangle (0,0,0),(3,0,0),(0,3,0) gives (1,1,0).
                        Point3d fc = new Point3d((p0.X + p1.X + p2.X) / 3.0f, (p0.Y + p1.Y + p2.Y) / 3.0f, (p0.Z + p1.Z + p2.Z) / 3.0f);
                        fcList.Add(fc);
                    }


                }
            }


            DA.SetDataList(0, fcList);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resource1.face_center;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{4a5266b9-2990-4b10-9a0c-ae374293b4cf}"); }
        }
    }
}
