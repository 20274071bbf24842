/*
 * Splits the boundary (naked) edges of a list of meshes into polyline pieces at corners whose
 * angle lies within a degree range. SolveInstance converts the two angle limits to radians, then
 * for every naked-edge polyline collects the vertex indices whose corner angle qualifies. These
 * indices cut the polyline into consecutive runs, and on closed loops the run across the start
 * point is kept in one piece. A polyline with no qualifying corner is output whole, and pieces
 * from all meshes go to one flat list.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper.Kernel;

using Rhino;


namespace rmSolve
{
    public class rmMeshEdge : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the rmMeshEdge class.
        /// </summary>
        public rmMeshEdge()
          : base("rmMeshEdge", "rmmeshEdge",
              "Extract mesh naked edges",
              "rmSolver", "Util")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh to parse", GH_ParamAccess.list);
            
            // The 89° to 91° defaults pick out near-right-angle corners; a straight continuation
            // measures 180° and a hairpin turn nearly 0°, so neither breaks.
            pManager.AddNumberParameter("Min Angle°", "Min Angle°", "Min Break angle in degrees ", GH_ParamAccess.item,89);
            pManager.AddNumberParameter("Max Angle°", "Max Angle°", "Max Break angle in degrees ", GH_ParamAccess.item,91);

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

            pManager.AddCurveParameter("Edges", "Edges", "Mesh Edges", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            
          
            List<Mesh> meshes = new List<Mesh>();
            
            if (!DA.GetDataList(0, meshes)) return;
            if (meshes.Count == 0) return;
            
            double minAngle = double.NaN;
            if (!DA.GetData(1,ref minAngle)) return;

            // Degrees to radians, e.g. 89 gives about 1.553 and 91 about 1.588; both bounds are
            // inclusive below, and a minimum above the maximum lets no corner qualify.
            double minR = minAngle / 180 * Math.PI;

            double maxAngle = double.NaN;
            if (!DA.GetData(2, ref maxAngle)) return;
            double maxR = maxAngle / 180 * Math.PI;

            List<Polyline> pbreaklist = new List<Polyline>();

            for (int i= 0; i <meshes.Count; i++)
            {
                if (meshes[i] == null) continue;
                Polyline[] poly = meshes[i].GetNakedEdges();
                if (poly == null) continue;
                for (int k = 0; k < poly.Length; k++)
                {
                    // Break indices are appended while scanning forward, so idxlist is always in
                    // increasing order.
                    List<int> idxlist = new List<int>();
                    int polyCount = poly[k].Count;
                    // A closed polyline repeats its first point as its last, so the neighbour
                    // before vertex 0 sits at polyCount-2; open polylines never break at their end
                    // points.
                    if (poly[k].IsClosed)
                    {
                        Vector3d v1 = poly[k][1] - poly[k][0];
                        Vector3d v2 = poly[k][polyCount-2] - poly[k][0];
                        v1.Unitize(); v2.Unitize();
                        // The dot of the two unit vectors is the cosine of the corner angle, so
                        // Acos yields 0 to π; a square corner gives dot 0 and π/2 (90°).
                        double ang = Math.Acos(v1 * v2);
                        if (Math.Abs(ang) >= minR && Math.Abs(ang) <= maxR)
                        {
                            idxlist.Add(0);
                        }
                    }
                    for (int j = 1; j < polyCount - 1; j++)
                    {
                        Vector3d v1= poly[k][j - 1] - poly[k][j];
                        Vector3d v2 = poly[k][j + 1] - poly[k][j];
                        v1.Unitize(); v2.Unitize();
                        double ang = Math.Acos(v1 * v2);
                        if (Math.Abs(ang) >= minR && Math.Abs(ang) <= maxR)
                        {
                            idxlist.Add(j);
                        }

                    }

                    if (idxlist.Count > 0)
                    {
                        int startIdx;
                        int endIdx;
                        // On an open polyline the first break is at least index 1, so the run from
                        // point 0 to it always has two or more points.
                        if (!poly[k].IsClosed)
                        {
                            startIdx = 0; endIdx = idxlist[0];

                            if(endIdx!=startIdx)
                            {
                                Polyline polyo = new Polyline();
                                for(int j=startIdx;j<=endIdx;j++)
                                {
                                    polyo.Add(poly[k][j]);
                                }
                                pbreaklist.Add(polyo);
                            }

                        }
                       
                        // Both break vertices are included, so adjacent pieces share their end
                        // points.
                        for(int j=0;j<idxlist.Count-1;j++)
                        {
                            int idx0 = idxlist[j];
                            int idx1 = idxlist[j + 1];
                            if(idx1!=idx0)
                            {
                                Polyline polyo = new Polyline();
                                for(int u=idx0;u<=idx1;u++)
                                {
                                    polyo.Add(poly[k][u]);
                                }
                                pbreaklist.Add(polyo);
                            }
                        }


                        // Example: a closed square p0..p4 (p4 = p0) with four 90° corners gives
                        // idxlist {0,1,2,3}, runs 0–1, 1–2, 2–3, and this final run 3–4.
                        startIdx = idxlist[idxlist.Count-1];
                        endIdx = polyCount - 1;
                        
                        if(endIdx!=startIdx)
                        {
                            Polyline polyo = new Polyline();
                            for(int j=startIdx;j<=endIdx;j++)
                            {
                                polyo.Add(poly[k][j]);
                            }

                            // When the first break is not at vertex 0, the tail run continues past
                            // the seam through points 1 up to that break, skipping point 0 because
                            // it equals the last point already added; breaks {2,5} on a closed
                            // 8-point polyline give runs 2–5 and 5,6,7,1,2.
                            if(idxlist[0]!=0 && poly[k].IsClosed)
                            {
                                for(int j=1;j<=idxlist[0];j++)
                                {
                                    polyo.Add(poly[k][j]);
                                }
                            }
                            pbreaklist.Add(polyo);
                        }
                    }
                    else
                    {
                        pbreaklist.Add(poly[k]);
                    }

                }
            }

            DA.SetDataList(0, pbreaklist);


        }



        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resource1.Surfeace_Planer;
            }
        }
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{763ff938-ce4e-4cfb-819d-7699128ff65e}"); }
        }
    }
}
