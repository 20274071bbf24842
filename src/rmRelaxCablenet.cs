/*
 * Form-finds a network of cable, truss and beam elements with the rmToolClass solver and returns
 * the relaxed shape as line segments. A first pass over the input curves counts nodes and elements
 * so the arrays can be sized, and a second pass fills them using per-curve values read from each
 * curve's user dictionary. Nodes and elements are registered under one group Guid, fixed points
 * are added as global nodes, and formFind runs. On success the solved positions are read back by
 * that Guid, and End then closes the session. A context menu item shows license features taken
 * from the solver's license code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Grasshopper.Kernel;

using Rhino.Geometry;

using System.Runtime.InteropServices;
using System.Collections;
using Rhino;
using rmToolCommon;

namespace rmSolve
{
    public class rmRelaxCablenet : GH_Component
    {
        /// <summary>
        /// These are the values written to cableData.type; they differ from the ixt_ dictionary
        /// codes, which the switch below translates (ixt_ 1 becomes 3, ixt_ 2 stays 2).
        /// </summary>
        private const int Cable = 0;
        private const int Beam = 2;
        private const int TrussTension = 3;

        /// <summary>
        /// Initializes a new instance of the rmRelaxCablenet class.
        /// </summary>
        public rmRelaxCablenet()
          : base("rmRelaxCablenet", "RelaxCablenet",
              "Relax one or more cables",
              "rmSolver", "Solver")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Loops", "Loops", "Number of external loops", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Steps", "Steps", "Number of internal  loops", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Weld", "Weld", "Point Welding treshold", GH_ParamAccess.item, 1e-3);
            pManager.AddCurveParameter("Curves", "Curves", "Cables-Truss-Beam elements ", GH_ParamAccess.list);
            pManager.AddPointParameter("Fixed Points", "FixP", "Fixed point list", GH_ParamAccess.list);
          
            List<int> prest = new List<int>();
            // The empty default lets the component run without restraints; entries pair by index
            // with the fixed points.
            pManager.AddIntegerParameter("Optional Restraints", "OpR", "Optional restraints", GH_ParamAccess.list, prest);
            pManager.AddBooleanParameter("URS", "Urs", "Use URS engine", GH_ParamAccess.item,false);

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Curves", "Cables-Truss-Beam elements ", GH_ParamAccess.list);
        }



        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // This one instance holds all solver state for the run, so the calls must keep their
            // order: Begin, object and node registration, formFind, GetNodes, End.
            rmToolClass Solve = new rmToolClass();

            int loops = 1;
            if (!DA.GetData(0, ref loops)) return;

            int steps = 0;
            if (!DA.GetData(1, ref steps)) return;

            double welding = 1;
            if (!DA.GetData(2, ref welding)) return;

            List<Curve> curveList = new List<Curve>();
            if (!DA.GetDataList(3, curveList)) return;

         
            bool hasPressure = false;

            List<Point3d> globalFixList = new List<Point3d>();
            // Fixed points and restraints are optional, so a missing input just leaves these lists
            // empty.
            DA.GetDataList(4, globalFixList);

            List<int> restList = new List<int>();
            DA.GetDataList(5, restList);

            bool useURS = false;
            if (!DA.GetData(6, ref useURS)) return;



            if (Solve.Begin() != rmUtil.RM_OK) return;

            Solve.setEpsilon(welding);

            // The returned flag tells whether URS was actually enabled; requesting it when
            // unavailable only warns and the solve continues.
            bool ursEnabled=Solve.EnableURS_Solver(useURS);

            if(useURS && !ursEnabled)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "URS engine not available");

            }

            int nNodeCount = 0;
            int nCablesCount = 0;

            ArrayList objList = new ArrayList();


            for (int i = 0; i < curveList.Count; i++)
            {
                if (curveList[i] == null)
                {
                    continue;

                }


                // Exact type checks: only LineCurve and PolylineCurve count, and any other curve
                // type, even a straight NURBS curve, is dropped without a message.
                if (curveList[i].GetType() == typeof(LineCurve))
                {

                    LineCurve lc = (LineCurve)curveList[i];
                    objList.Add(lc);
                    nNodeCount += 2;
                    nCablesCount++;

                }
                else if (curveList[i].GetType() == typeof(PolylineCurve))
                {
                    PolylineCurve pl = (PolylineCurve)curveList[i];
                    objList.Add(pl);
                    // Example: one line plus a 4-point polyline gives nNodeCount = 2 + 4 = 6 and
                    // nCablesCount = 1 + 3 = 4.
                    nCablesCount += pl.PointCount - 1;
                    nNodeCount += pl.PointCount;

                }

            }
            


            // A new Guid per solve names this group so GetNodes can later fetch exactly its nodes.
            Guid groupGuid = Guid.NewGuid();


            // One-element placeholders keep the arrays non-null when no usable curve exists;
            // nNodeCount then stays 0 and the result loop never reads them.
            fpoint[] nodes = new fpoint[1];
            cableData[] cables = new cableData[1];
         

            int objCount = objList.Count;
            if (objCount > 0)
            {
                nodes = new fpoint[nNodeCount];
                cables = new cableData[nCablesCount];
               

                // Write cursors into nodes and cables; because both passes treat curves alike they
                // end at nNodeCount and nCablesCount.
                int noff = 0;
                int eoff = 0;


                for (int i = 0; i < objCount; i++)
                {




                    GeometryBase gBase = (GeometryBase)objList[i];

                    double q;
                    // Per-curve defaults when a key is absent: ixq_ 1, ixE_ 1e6, type Cable, no
                    // flags.
                    if (!gBase.UserDictionary.TryGetDouble("ixq_", out q))
                        q = 1;

                    int ixt;
                    int cableType = 0;

                    if (gBase.UserDictionary.TryGetInteger("ixt_", out ixt))
                    {
                        switch (ixt)
                        {
                            case 0:
                                cableType = Cable;
                                break;
                            case 1:
                                cableType = TrussTension;
                                break;
                            case 2:
                                cableType = Beam;
                                break;

                            default:
                                cableType = Cable;
                                break;
                        }
                    }


                    bool bFDM = false;
                    gBase.UserDictionary.TryGetBool("ixfdm_", out bFDM);
                    // mflags gets bit 1 when ixfdm_ is true and bit 2 when ixLr_ is present and
                    // positive, so both give 3.
                    uint flags = (bFDM == true) ? 1u : 0;

                    double Elast;
                    if (!gBase.UserDictionary.TryGetDouble("ixE_", out Elast))
                        Elast = 1e6;

                    double Lr = 0;
                    if (gBase.UserDictionary.TryGetDouble("ixLr_", out Lr))
                        if (Lr > 0) flags |= 2;


                    if (objList[i].GetType() == typeof(LineCurve))
                    {
                        LineCurve line = (LineCurve)objList[i];

                        cables[eoff] = new cableData();
                        cables[eoff].type = cableType;

                        cables[eoff].Qwarp = q;
                        cables[eoff].F = q;
                        cables[eoff].mflags = flags;
                        cables[eoff].E = Elast;
                        cables[eoff].Lr = Lr;
                        // Each line creates two new nodes, so end points shared with other curves
                        // get separate node entries.
                        cables[eoff].index[0] = noff;
                        cables[eoff].index[1] = noff + 1;

                        nodes[noff] = new fpoint();
                        nodes[noff + 1] = new fpoint();

                        nodes[noff].x = line.Line.From.X;
                        nodes[noff].y = line.Line.From.Y;
                        nodes[noff].z = line.Line.From.Z;

                        nodes[noff + 1].x = line.Line.To.X;
                        nodes[noff + 1].y = line.Line.To.Y;
                        nodes[noff + 1].z = line.Line.To.Z;


                        noff += 2;
                        eoff++;

                    }
                    else if (objList[i].GetType() == typeof(PolylineCurve))
                    {
                        PolylineCurve pline = (PolylineCurve)objList[i];
                      

                            int ptcount = pline.PointCount;
                            for (int j = 0; j < ptcount; j++)
                            {
                                nodes[noff] = new fpoint();
                                nodes[noff].x = pline.Point(j).X;
                                nodes[noff].y = pline.Point(j).Y;
                                nodes[noff].z = pline.Point(j).Z;

                                if (j < ptcount - 1)
                                {

                                    cables[eoff] = new cableData();
                                    cables[eoff].type = cableType;

                                    cables[eoff].Qwarp = q;
                                    cables[eoff].F = q;
                                    cables[eoff].mflags = flags;
                                    cables[eoff].E = Elast;
                                    cables[eoff].Lr = Lr;

                                    // Consecutive polyline elements share nodes: with noff
                                    // starting at 2 and four points, elements link (2,3), (3,4)
                                    // and (4,5), and noff ends at 6.
                                    cables[eoff].index[0] = noff;
                                    cables[eoff].index[1] = noff + 1;
                                    eoff++;




                                }

                                noff++;

                            }
                        

                    }



                }

                // The element indices stored above are positions in the nodes array registered
                // next under the same group Guid.
                int ret=Solve.beginObject(groupGuid);
                if (ret != rmUtil.RM_OK) return;


                ret = Solve.makeNodes(nodes);
                if (ret != rmUtil.RM_OK) return;


                ret = Solve.makeCables(cables);
                if (ret != rmUtil.RM_OK) return;




                ret = Solve.endObject();


            }



            int globalFixCount = globalFixList.Count;
            if (globalFixCount > 0)
            {
               
                fpoint[] nlist = new fpoint[globalFixCount];

                for (int i = 0; i < globalFixCount; i++)
                {
                    nlist[i] = new fpoint();
                    nlist[i].x = globalFixList[i].X;
                    nlist[i].y = globalFixList[i].Y;
                    nlist[i].z = globalFixList[i].Z;
                    // Each fixed point gets restraint 7 unless restList has an entry at its index;
                    // three points with restList {1} get 1, 7 and 7.
                    nlist[i].restraint = 7;
                    if (i < restList.Count)
                        nlist[i].restraint = restList[i];
                }
                int ret = Solve.makeGlobNodes(nlist);
                if (ret != rmUtil.RM_OK) return;

            }


            // hasPressure is false throughout, so no pressure load is requested.
            Solve.setFFSteps(loops,steps,1e-3, hasPressure);
            int solRet = Solve.formFind();

     

            if (solRet == rmUtil.RM_OK)
            {

                List<Curve> polylines = new List<Curve>();
                if (nNodeCount > 0)
                {

                    // The solved positions overwrite the same nodes array, so each element's
                    // stored indices still locate its two ends.
                    Solve.GetNodes(groupGuid, nodes);


                    // One LineCurve per element, so a 4-point polyline input comes back as three
                    // separate lines.
                    for (int i = 0; i < cables.Length; i++)
                    {

                        Point3d pt0 = new Point3d(nodes[cables[i].index[0]].x,nodes[cables[i].index[0]].y, nodes[cables[i].index[0]].z);
                        Point3d pt1 = new Point3d(nodes[cables[i].index[1]].x, nodes[cables[i].index[1]].y, nodes[cables[i].index[1]].z);
                        LineCurve line = new LineCurve(pt0,pt1);

                        polylines.Add(line);

                    }
                }
                DA.SetDataList(0, polylines);

            }
            else
            {
                // Known return codes get specific errors, any other failure a generic one, and no
                // curves are output.
                switch (solRet)
                {
                    case rmUtil.RM_ERR_NULLNODE:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model without nodes");
                        break;
                    case rmUtil.RM_ERR_ZERODOF:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model without degrees of freedom (DOFS)");
                        break;
                    case rmUtil.RM_ERR_NOREST:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model without restraints.");
                        break;
                    case rmUtil.RM_ERR_MAXDOF:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "N° DOFS > Max DOFS.Check license data");
                        break;
                    case rmUtil.RM_ERR_QUAD:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Quad meshes are not supported in NFDM Solver!");
                        break;

                    default:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solver failed to find a solution!");

                        break;
                }
            }

            Solve.End();

        }



        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override Bitmap Icon
            {
                get
                {
                return Resource1.rm;
            }
            }

            /// <summary>
            /// Gets the unique ID for this component. Do not change this ID after release.
            /// </summary>
            public override Guid ComponentGuid
            {
            get { return new Guid("{9b792815-e1d7-4804-92be-0163b16bca76}"); }
            }


        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            GH_DocumentObject.Menu_AppendItem(menu, "License info...", LicenseInfoR);

        }

        private void LicenseRoutine(object sender, EventArgs e)
        {
            rmToolClass r = new rmToolClass();
            r.mk_askey();
        }



      

        void LicenseInfoR(object sender, EventArgs e)
        {
            int FEAT_URS = 1;
            int FEAT_UNLIMITED = 2;

            rmToolClass r = new rmToolClass();

            int l = r.has_license();
            short l_code = r.license_code;
            // license_code is read as bit flags, 1 for URS and 2 for unlimited DOFS; code 3
            // reports both, code 2 only unlimited DOFS.
            int bUrs = l_code & FEAT_URS;
            int bDofsFree = l_code & FEAT_UNLIMITED;


            string urs = (bUrs > 0) ? "URS Enabled" : "URS Not availble";
            string dofs = (bDofsFree > 0) ? "Unlimited DOFS" : "30.000 dofs";

            // A has_license result of zero or less replaces the DOFS text with the trial limit,
            // whatever the code bits say.
            if (l <= 0)
                dofs = "Trial 1000 Dofs";

            string info = urs + "\r\n" + dofs;

            LicenseInfo li = new LicenseInfo();

            li.SetUserText("RhinoMembrane", info);

            li.Show();

            return;
        }
    }
    }
