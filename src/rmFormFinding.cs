/*
 * Form-finds membrane and cable structures in Grasshopper by turning Rhino geometry into node,
 * face and cable arrays for the external rmToolClass solver, then reading the relaxed positions
 * and stresses back. rmRelaxMulti.SolveInstance makes the solver calls in a fixed order: Begin,
 * setEpsilon, EnableURS_Solver, one beginObject/endObject block per mesh, one shared block for all
 * cable curves, makeGlobNodes for the fixed points, setFFSteps, formFind, the readbacks, and End.
 * Each mesh is tracked by the Guid it was registered under, so results can be fetched per object
 * after solving. Material, prestress and pressure values come from keys in each geometry's
 * UserDictionary, with fixed fallbacks when a key is absent. SplitCurve is a separate helper that
 * cuts each curve into equal parameter spans.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.GUI;

using Rhino.Geometry;
using Rhino;
using rmToolCommon;
using System.Windows.Forms;

namespace rmSolve
{
    /// <summary>
    /// Grasshopper component that relaxes several meshes, an optional cable network and fixed
    /// points together in one solver model.
    /// </summary>
    public class rmRelaxMulti : GH_Component
    {
        public rmRelaxMulti()
            : base("rmRelaxMulti", "RmRelaxMulti", "Relax one or more meshes", "rmSolver", "Solver")
        {
        }

        /// <summary>
        /// SolveInstance reads these inputs by position with a running index, so adding, removing
        /// or reordering a registration here shifts every later read.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Steps", "Steps", "Number of internal  loops", GH_ParamAccess.item, 0);
            // Passed unchanged to setEpsilon as the solver's point-welding tolerance.
            pManager.AddNumberParameter("Weld", "Weld", "Point Welding treshold", GH_ParamAccess.item, 0.001);

            pManager.AddMeshParameter("Mesh", "Mesh", "Meshes to relax", GH_ParamAccess.list);
            pManager.AddCurveParameter("Curves", "Curves", "Cables-Truss-Beam elements ", GH_ParamAccess.list);
            pManager.AddPointParameter("Fixed Points", "FixP", "Fixed point list", GH_ParamAccess.list);
            List<int> constraints = new List<int>();
            // An empty default list lets this input stay unconnected, in which case every fixed
            // point keeps the default restraint code.
            pManager.AddIntegerParameter("Optional Restraints", "OpR", "Optional restraints", GH_ParamAccess.list, constraints);
            pManager.AddBooleanParameter("URS", "Urs", "Use URS engine", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Loops", "Loops", "Number of external loops", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Loops", "Loops", "Number of external loops", GH_ParamAccess.item, 1);
        }

        /// <summary>
        /// The output positions 0 to 5 are written by index in SolveInstance: meshes and curves
        /// only when the solve succeeds, the stress and colour lists in every case that reaches the
        /// end.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Relaxed mesh", GH_ParamAccess.list);
            pManager.AddCurveParameter("Curves", "Curves", "Cables-Truss-Beam elements ", GH_ParamAccess.list);
            pManager.AddNumberParameter("Warp Stress", "Warp Stress", "Mesh warp Stress's", GH_ParamAccess.list);
            pManager.AddNumberParameter("Weft Stress", "Weft Stress", "Mesh Weft Stress's", GH_ParamAccess.list);
            pManager.AddColourParameter("ColWarp", "Warp Colour", "Mesh warp stress colors", GH_ParamAccess.list);
            pManager.AddColourParameter("ColWeft", "Weft Colour", "Mesh weft stress colors", GH_ParamAccess.list);

        }

        /// <summary>
        /// Any failed input read returns before the solver is created. Skipped meshes still take a
        /// Guid so that guids[i] stays aligned with meshes[i] for the readback loop.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            rmToolClass rmnet = new rmToolClass();

            int param = 0;
            int steps = 0;
            int solve_result = 0;
            // param++ advances through the input positions in registration order: Steps, Weld,
            // Mesh, Curves, FixP, OpR, URS, Loops.
            if (!DA.GetData(param++, ref steps)) return;

            double epsilon = 1;
            if (!DA.GetData(param++, ref epsilon)) return;

            List<Mesh> meshes = new List<Mesh>();
            if (!DA.GetDataList(param++, meshes)) return;

            List<Curve> curves = new List<Curve>();
            if (!DA.GetDataList(param++, curves)) return;

            // Turns true if any mesh carries a nonzero base pressure, and is then handed to
            // setFFSteps.
            bool have_pressure = false;

            List<Point3d> constrainedPoints = new List<Point3d>();
            if (!DA.GetDataList(param++, constrainedPoints)) return;


            List<int> optionalRestraints = new List<int>();
            if (!DA.GetDataList(param++, optionalRestraints)) return;


            bool use_URS = false;
            if (!DA.GetData(param++, ref use_URS)) return;

            int gsteps = 1;
            if (!DA.GetData(param++, ref gsteps)) return;

            List<Guid> guids = new List<Guid>();


            // Begin must succeed before any other solver call; on failure the component produces
            // no output at all.
            int res = rmnet.Begin();
            if (res != rmUtil.RM_OK)
            {
                return;
            }
            rmnet.setEpsilon(epsilon);

            // enable URS engine
            bool ursres = rmnet.EnableURS_Solver(use_URS);
            // A warning only: if the URS engine is requested but unavailable, the solve still goes
            // ahead.
            if (use_URS && !ursres)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "URS engine not available");

            }
            // These four lists collect values across all meshes in input order, so a downstream
            // list holds the vertices (colours) or faces (stresses) of mesh 0 first, then mesh 1,
            // and so on.
            List<Color> warpColours = new List<Color>();
            List<Color> weftColours = new List<Color>();
            List<double> warpStress = new List<double>();
            List<double> weftStress = new List<double>();

            for (int i = 0; i < meshes.Count; i++)
            {
                // The Guid is created and stored before the null/empty check so that list
                // positions match mesh indices even when a mesh is skipped.
                Guid element_gid = Guid.NewGuid();
                guids.Add(element_gid);
                if ((meshes[i] == null) || (meshes[i].Vertices.Count <= 0))
                {
                    continue;
                }


                List<double> warp_p = null;
                List<double> weft_p = null;

                // Optional per-face prestress overrides are looked up by key; if either key is
                // missing that direction falls back to the uniform value read below.
                foreach (var pair in meshes[i].UserDictionary)
                {
                    if (pair.Key == "warp_P")
                    {
                        // The stored value must really be a List<double>; any other type makes
                        // this cast throw InvalidCastException.
                        warp_p = (List<double>)pair.Value;
                    }
                    if (pair.Key == "weft_P")
                    {
                        weft_p = (List<double>)pair.Value;
                    }
                } // end foreach

                // Everything created up to the matching endObject belongs to this mesh's Guid.
                rmnet.beginObject(element_gid);

                // getting mesh params ! !
                double intensitat_X = 1.0f;
                // The out argument overwrites the initial value even when the lookup fails, so the
                // fallback of 1.0 has to be set again here.
                if (!meshes[i].UserDictionary.TryGetDouble("ixSx_", out intensitat_X))
                {
                    intensitat_X = 1.0f;
                }

                double intensitat_Y = 1.0f;
                if (!meshes[i].UserDictionary.TryGetDouble("ixSy_", out intensitat_Y))
                {
                    intensitat_Y = 1.0f;
                }

                double pressio_base = 0.0f;
                if (!meshes[i].UserDictionary.TryGetDouble("ixP_", out pressio_base))
                {
                    pressio_base = 0.0f;
                }

                // When the key is absent the vector stays Vector3d.Unset, and its sentinel
                // components are passed to the solver unchanged.
                Vector3d warpDir = Vector3d.Unset;
                meshes[i].UserDictionary.TryGetVector3d("ixWarp_", out warpDir);
                Vector3d weftDir = Vector3d.Unset;
                meshes[i].UserDictionary.TryGetVector3d("ixWeft_", out weftDir);
                // Index 0 carries the warp direction and index 1 the weft direction.
                rmToolCommon.fpoint[] orto = new fpoint[2];
                orto[0] = new rmToolCommon.fpoint();
                orto[0].x = warpDir.X;
                orto[0].y = warpDir.Y;
                orto[0].z = warpDir.Z;
                orto[1] = new rmToolCommon.fpoint();
                orto[1].x = weftDir.X;
                orto[1].y = weftDir.Y;
                orto[1].z = weftDir.Z;
                rmnet.setWarpWeftDirs(orto);
                // Uses |= so that one pressurised mesh is enough to switch pressure on for the
                // whole model.
                have_pressure |= (Math.Abs(pressio_base) > 0.0);

                rmToolCommon.fpoint[] nodes = new rmToolCommon.fpoint[meshes[i].Vertices.Count];
                for (int v = 0; v < meshes[i].Vertices.Count; v++)
                {
                    Point3d p = meshes[i].Vertices[v];
                    nodes[v] = new rmToolCommon.fpoint();
                    // Mesh nodes start unrestrained; support comes only from the fixed points
                    // passed through makeGlobNodes.
                    nodes[v].restraint = 0;
                    nodes[v].x = p.X;
                    nodes[v].y = p.Y;
                    nodes[v].z = p.Z;
                }

                // Only the last mesh's makeNodes result survives in res, since each loop pass
                // overwrites it.
                res = rmnet.makeNodes(nodes);

                rmToolCommon.faceData[] faces = new rmToolCommon.faceData[meshes[i].Faces.Count];
                for (int f = 0; f < meshes[i].Faces.Count; f++)
                {
                    faces[f] = new rmToolCommon.faceData();
                    // RhinoCommon stores triangles with D equal to C, so all four indices are
                    // copied for both triangles and quads.
                    faces[f].index[0] = meshes[i].Faces[f].A;
                    faces[f].index[1] = meshes[i].Faces[f].B;
                    faces[f].index[2] = meshes[i].Faces[f].C;
                    faces[f].index[3] = meshes[i].Faces[f].D;

                    // Per-face override with fallback, for example 10 faces and a warp_P list of 6
                    // values gives faces 0 to 5 their own values and faces 6 to 9 the ixSx_
                    // intensity.
                    if ((warp_p != null) && (f < warp_p.Count))
                    {
                        faces[f].Qwarp = warp_p[f];
                    }
                    else
                    {
                        faces[f].Qwarp = intensitat_X;
                    }
                    if ((weft_p != null) && (f < weft_p.Count))
                    {
                        faces[f].Qweft = weft_p[f];
                    }
                    else
                    {
                        faces[f].Qweft = intensitat_Y;
                    }

                    faces[f].pressure = pressio_base;
                }

                int accepted = rmnet.makeFaces(faces);
                // The solver reports how many faces it took; any shortfall stops the component
                // with this error.
                if (accepted != meshes[i].Faces.Count)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Quad meshes are not supported in NFDM Solver!");
                    return;
                }

                rmnet.endObject();
            }// rof meshes


            // Checks the makeNodes result held over from the mesh loop before the cable network is
            // built.
            if (res != rmUtil.RM_OK)
            {
                return;
            }

            int n_nodes = 0;
            int n_elements = 0;
            // First pass over the curves: only straight pieces are kept, and nodes and elements
            // are counted so the arrays in the second pass can be sized exactly.
            ArrayList cable_curves = new ArrayList();
            for (int i = 0; i < curves.Count; i++)
            {
                if (curves[i] == null)
                {
                    continue;
                }
                // GetType is compared exactly, so only plain NurbsCurve, LineCurve and
                // PolylineCurve instances are taken; a NURBS curve counts only when its degree is
                // 1, and anything else is dropped silently.
                if (curves[i].GetType() == typeof(Rhino.Geometry.NurbsCurve))
                {
                    NurbsCurve cable_net = (NurbsCurve)curves[i];
                    // beep... only Lines for the moment
                    if (cable_net.Degree == 1)
                    {
                        // cable network !
                        cable_curves.Add(cable_net);
                        // A single segment gets two nodes of its own and is not shared with any
                        // other curve.
                        n_nodes += 2;
                        n_elements++;
                    }
                }//
                else if (curves[i].GetType() == typeof(LineCurve))
                {
                    LineCurve crv = (LineCurve)curves[i];
                    cable_curves.Add(crv);
                    n_nodes += 2;
                    n_elements++;
                }//
                else if (curves[i].GetType() == typeof(PolylineCurve))
                {
                    PolylineCurve pol = (PolylineCurve)curves[i];
                    cable_curves.Add(pol);
                    // A polyline with 4 points adds 4 nodes and 3 elements, because neighbouring
                    // segments share their joint node.
                    n_elements += (pol.PointCount - 1);
                    n_nodes += pol.PointCount;
                }//
            }//

            // cable net ! ! --------------------------------------------------------
            Guid cable_gid = Guid.NewGuid();
            // Length-one arrays keep cnodes and cables non-null when there are no cables; they are
            // replaced once a network exists.
            rmToolCommon.fpoint[] cnodes = new rmToolCommon.fpoint[1];
            rmToolCommon.cableData[] cables = new rmToolCommon.cableData[1];
            int n_cables = cable_curves.Count;
            if (n_cables > 0)
            {

                // Sized from the first-pass counts, so the second pass must walk the curves in the
                // same order with the same type tests.
                cnodes = new rmToolCommon.fpoint[n_nodes];
                cables = new rmToolCommon.cableData[n_elements];
                int contn = 0;
                int contc = 0;
                for (int i = 0; i < n_cables; i++)
                {
                    // Cast to GeometryBase only to reach UserDictionary, which every accepted
                    // curve type carries.
                    GeometryBase b = (GeometryBase)cable_curves[i];
                    double Q = 1.0;
                    // The fallback is reset here because the failed out lookup replaces the
                    // initial 1.0.
                    if (!b.UserDictionary.TryGetDouble("ixq_", out Q)) Q = 1.0;
                    int type = 0;

                    int type_int = 0;
                    // Maps the stored code to the solver's element type (0 to 0, 1 to 3, 2 to 2,
                    // anything else to 0); with no key the type stays 0.
                    if (b.UserDictionary.TryGetInteger("ixt_", out type_int))
                    {
                        switch (type_int)
                        {
                            case 0: type = 0; break;
                            case 1: type = 3; break;
                            case 2: type = 2; break;
                            default: type = 0; break;
                        }
                    }

                    bool use_fdm = false;
                    b.UserDictionary.TryGetBool("ixfdm_", out use_fdm);
                    // mflags is a bit set: bit 1 comes from ixfdm_ and bit 2 from a positive
                    // ixLr_, so use_fdm true with Lr 2.5 gives 3.
                    uint mflags = (use_fdm) ? 1u : 0u;

                    double material = 1e+6;
                    if (!b.UserDictionary.TryGetDouble("ixE_", out material)) material = 1e+6;
                    double Lr = 0.0;
                    if (b.UserDictionary.TryGetDouble("ixLr_", out Lr))
                    {
                        if (Lr > 0) mflags |= 2u;
                    }

                    if (cable_curves[i].GetType() == typeof(Rhino.Geometry.NurbsCurve))
                    {
                        // single nurbs element (truss') ! ! !
                        Rhino.Geometry.NurbsCurve c = (Rhino.Geometry.NurbsCurve)(cable_curves[i]);
                        cables[contc] = new rmToolCommon.cableData();
                        cables[contc].type = type;
                        // The same ixq_ value sets both Qwarp and F.
                        cables[contc].Qwarp = Q;
                        cables[contc].F = Q;
                        cables[contc].mflags = mflags;
                        cables[contc].E = material;
                        cables[contc].Lr = Lr;
                        // Element endpoints are indices into cnodes, so contn and contc must
                        // advance together with the arrays filled here.
                        cables[contc].index[0] = contn;
                        cables[contc].index[1] = contn + 1;

                        cnodes[contn] = new rmToolCommon.fpoint();
                        cnodes[contn + 1] = new rmToolCommon.fpoint();
                        cnodes[contn + 0].x = c.PointAtStart.X;
                        cnodes[contn + 0].y = c.PointAtStart.Y;
                        cnodes[contn + 0].z = c.PointAtStart.Z;
                        cnodes[contn + 1].x = c.PointAtEnd.X;
                        cnodes[contn + 1].y = c.PointAtEnd.Y;
                        cnodes[contn + 1].z = c.PointAtEnd.Z;
                        contn += 2;
                        contc++;
                    }//
                    else if (cable_curves[i].GetType() == typeof(Rhino.Geometry.LineCurve))
                    {
                        Rhino.Geometry.LineCurve c = (Rhino.Geometry.LineCurve)(cable_curves[i]);
                        cables[contc] = new rmToolCommon.cableData();
                        cables[contc].type = type;
                        cables[contc].Qwarp = Q;
                        cables[contc].F = Q;
                        cables[contc].mflags = mflags;
                        cables[contc].E = material;
                        cables[contc].Lr = Lr;
                        cables[contc].index[0] = contn;
                        cables[contc].index[1] = contn + 1;

                        cnodes[contn] = new rmToolCommon.fpoint();
                        cnodes[contn + 1] = new rmToolCommon.fpoint();
                        cnodes[contn + 0].x = c.Line.From.X;
                        cnodes[contn + 0].y = c.Line.From.Y;
                        cnodes[contn + 0].z = c.Line.From.Z;
                        cnodes[contn + 1].x = c.Line.To.X;
                        cnodes[contn + 1].y = c.Line.To.Y;
                        cnodes[contn + 1].z = c.Line.To.Z;
                        contn += 2;
                        contc++;
                    }//
                    else if (cable_curves[i].GetType() == typeof(Rhino.Geometry.PolylineCurve))
                    {
                        PolylineCurve pol = (PolylineCurve)cable_curves[i];

                        int np = pol.PointCount;
                        // Each point becomes a node, and every point except the last also starts a
                        // segment to the next one; with np of 3 and contn of 4, segments (4,5) and
                        // (5,6) are made and contn ends at 7.
                        for (int k = 0; k < np; k++)
                        {
                            cnodes[contn] = new rmToolCommon.fpoint();
                            cnodes[contn].x = pol.Point(k).X;
                            cnodes[contn].y = pol.Point(k).Y;
                            cnodes[contn].z = pol.Point(k).Z;
                            if (k < (np - 1))
                            {
                                cables[contc] = new rmToolCommon.cableData();
                                cables[contc].type = type;
                                cables[contc].Qwarp = Q;
                                cables[contc].F = Q;
                                cables[contc].mflags = mflags;
                                cables[contc].E = material;
                                cables[contc].Lr = Lr;
                                cables[contc].index[0] = contn;
                                cables[contc].index[1] = contn + 1;
                                contc++;
                            }
                            contn++;
                        }//rof

                    }//fi type

                }//rof i

                // All cable curves go into one solver object under cable_gid, which is used again
                // to read their nodes back.
                rmnet.beginObject(cable_gid);
                res = rmnet.makeNodes(cnodes);
                if (res != rmUtil.RM_OK)
                {
                    return;
                }
                res = rmnet.makeCables(cables);
                if (res != rmUtil.RM_OK)
                {
                    return;
                }
                rmnet.endObject();
            }// fi cable_curves

            // Each fixed point gets the default restraint code 7 unless OpR has a value at the
            // same index, so 3 points with OpR [1] give codes 1, 7 and 7.
            int n_global = constrainedPoints.Count;
            if (n_global > 0)
            {
                rmToolCommon.fpoint[] glob_nodes = new rmToolCommon.fpoint[n_global];
                for (int i = 0; i < n_global; i++)
                {
                    glob_nodes[i] = new rmToolCommon.fpoint();
                    glob_nodes[i].x = constrainedPoints[i].X;
                    glob_nodes[i].y = constrainedPoints[i].Y;
                    glob_nodes[i].z = constrainedPoints[i].Z;
                    glob_nodes[i].restraint = 7;
                    if (i < optionalRestraints.Count)
                    {
                        glob_nodes[i].restraint = optionalRestraints[i];
                    }

                }//
                res = rmnet.makeGlobNodes(glob_nodes);
                if (res != rmUtil.RM_OK)
                {
                    return;
                }
            }



            // set steps and form find ! ! ! !
            rmnet.setFFSteps(gsteps, steps, 0.001, have_pressure);
            // setFFSteps must come before formFind; it passes the external loop count, the
            // internal step count, a fixed 0.001 and the pressure flag.
            solve_result = rmnet.formFind();


            if (solve_result == rmUtil.RM_OK)
            {
                // The model-wide warp and weft stress ranges are read once so that every mesh is
                // coloured on the same scale.
                double n_Wmin = rmnet.minWarp();
                double n_Wmax = rmnet.maxWarp();
                double n_Fmin = rmnet.minWeft();
                double n_Fmax = rmnet.maxWeft();


                // result
                List<Mesh> tris_out = new List<Mesh>();
                for (var i = 0; i < meshes.Count; i++)
                {
                    if ((meshes[i] == null) || (meshes[i].Vertices.Count <= 0))
                    {
                        continue;
                    }

                    Mesh mm = new Mesh();
                    // Copying keeps the input's faces and attributes; only the vertex positions
                    // are replaced below.
                    mm.CopyFrom(meshes[i]);

                    // Must be sized to the vertex count so GetNodes has an element for each node
                    // of this mesh.
                    rmToolCommon.fpoint[] nodes = new rmToolCommon.fpoint[meshes[i].Vertices.Count];
                    rmnet.GetNodes(guids[i], nodes);
                    for (var j = 0; j < mm.Vertices.Count; j++)
                    {
                        // The solver's double coordinates are narrowed to float because Rhino mesh
                        // vertices are stored as Point3f.
                        mm.Vertices[j] = new Point3f((float)nodes[j].x, (float)nodes[j].y, (float)nodes[j].z);

                        // GetColor maps the node stress into the min–max range, and the result is
                        // read as a packed 32-bit ARGB value by Color.FromArgb.
                        int rgb = (int)rmnet.GetColor(n_Wmin, n_Wmax, nodes[j].sx);
                        System.Drawing.Color cx = System.Drawing.Color.FromArgb(rgb);
                        warpColours.Add(cx);

                        rgb = (int)rmnet.GetColor(n_Fmin, n_Fmax, nodes[j].sy);
                        System.Drawing.Color cy = System.Drawing.Color.FromArgb(rgb);
                        weftColours.Add(cy);

                    }

                    // Each entry is allocated before getFaces so the call has objects to fill in.
                    rmToolCommon.faceData[] fd = new rmToolCommon.faceData[meshes[i].Faces.Count];
                    for (var j = 0; j < meshes[i].Faces.Count; j++)
                    {
                        fd[j] = new rmToolCommon.faceData();
                    }

                    rmnet.getFaces(guids[i], fd);

                    // cargamos las tensiones en X e Y del mesh ! ! 
                    for (var j = 0; j < meshes[i].Faces.Count; j++)
                    {
                        // Stress values are per face, while colours are per vertex, so the stress
                        // and colour lists differ in length.
                        warpStress.Add(fd[j].cauchy_x);
                        weftStress.Add(fd[j].cauchy_y);
                    }// rof


                    tris_out.Add(mm);

                }//rof i

                DA.SetDataList(0, tris_out);

                // cable net
                List<Curve> cables_out = new List<Curve>();
                // Cable nodes are read back into the same cnodes array, and each element becomes a
                // straight LineCurve between its two updated nodes; polyline input therefore comes
                // out as separate segments.
                if (n_nodes > 0)
                {
                    rmnet.GetNodes(cable_gid, cnodes);
                    for (var i = 0; i < cables.Length; i++)
                    {
                        Point3d pa = new Point3d(cnodes[cables[i].index[0]].x, cnodes[cables[i].index[0]].y, cnodes[cables[i].index[0]].z);
                        Point3d pb = new Point3d(cnodes[cables[i].index[1]].x, cnodes[cables[i].index[1]].y, cnodes[cables[i].index[1]].z);
                        LineCurve line_output = new LineCurve(pa, pb);
                        cables_out.Add(line_output);
                    }//
                }//

                DA.SetDataList(1, cables_out);
            }// fi actvie
            else
            {
                // Known solver error codes get their own message; any other failure gets the
                // generic one.
                switch (solve_result)
                {
                    case rmUtil.RM_ERR_NULLNODE: AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model without nodes"); break;
                    case rmUtil.RM_ERR_ZERODOF: AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model without degrees of freedom (DOFS)"); break;
                    case rmUtil.RM_ERR_NOREST: AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model without restraints."); break;
                    case rmUtil.RM_ERR_MAXDOF: AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "N° DOFS > Max DOFS.Check license data"); break;
                    case rmUtil.RM_ERR_QUAD: AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Quad meshes are not supported in NFDM Solver!"); break;
                    default: AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solver failed to find a solution!"); break;
                }
            }
            // These lists are written even after a failed solve, in which case they hold only what
            // was gathered before formFind.
            DA.SetDataList(2, warpStress);
            DA.SetDataList(3, weftStress);
            DA.SetDataList(4, warpColours);
            DA.SetDataList(5, weftColours);

            // Closes the solver session opened by Begin.
            res = rmnet.End();
            return;
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resource1.FF; }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Must stay fixed so saved Grasshopper definitions can find this component again.
            get { return new Guid("{1fbe13bb-b2a3-4875-b66e-b441adf9f28a}"); }
        }

        // setup license...
        void LicenseRoutine(System.Object sender, EventArgs e)
        {
            rmToolClass rmeleflat = new rmToolClass();
            rmeleflat.mk_askey();
        }

        /// <summary>
        /// Adds a right-click menu entry that opens the license summary window.
        /// </summary>
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendItem(menu, "License info...",
            this.LicenseInfoR);
        }



        /// <summary>
        /// Builds two lines of license text from a new tool instance and shows them in a
        /// LicenseInfo window.
        /// </summary>
        void LicenseInfoR(System.Object sender, EventArgs e)
        {
            int bit_urs = 0x01;
            int bit_unlimited = 0x02;

            rmToolCommon.rmToolClass tool = new rmToolCommon.rmToolClass();
            int sure = tool.has_license();
            // license_code is a bit set: 0x01 means URS and 0x02 means unlimited DOFS, so a code
            // of 3 shows both, and a code of 1 with a valid license shows URS with the 30.000-DOF
            // limit.
            short cc = tool.license_code;
            int urs = cc & bit_urs;
            int unlimadas = cc & bit_unlimited;

            string stat = (urs>0) ?  "URS Enabled" :  "URS Not availble";
            string dofs = (unlimadas > 0) ? "Unlimited DOFS" : "30.000 dofs";
            
            // Without a valid license the DOF line is replaced by the trial text, whatever the
            // code bits say.
            if (sure <= 0)
            {
                dofs = "Trial 1000 Dofs";
            }

            string info = stat + "\r\n" + dofs;
            LicenseInfo form = new LicenseInfo();
            form.SetUserText("RhinoMembrane", info);
            form.Show();
        }

    }//
    // ------------------- stock Grasshopper assembly info --------------
    public class rmSolveInfo : GH_AssemblyInfo
    {
        /// <summary>
        /// Plugin-level metadata that Grasshopper reads for this assembly.
        /// </summary>
        public override string Description
        {
            get
            {
                return "Provides components for FormFinding";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                return Resource1.logo32;
            }
        }
        public override string Name
        {
            get
            {
                return "Rm Components";
            }
        }
        public override string Version
        {
            get
            {
                return "1.0.0.0";
            }
        }

        public override Guid Id
        {
            get
            {
                // Fixed identifier of the plugin assembly, separate from each component's own
                // Guid.
                return new Guid("{A7DF54F4-6D62-46A0-AC4D-893597485CF2}");
            }
        }
        public override string AuthorName
        {
            get
            {
                //Return a string identifying you or your company.
                return "Sam Porter";
            }
        }
        public override string AuthorContact
        {
            get
            {
                //Return a string representing your preferred contact details.
                return "http://www.membrane-tools.example";
            }
        }
    }



	/// <summary>
	/// Grasshopper utility that splits each input curve into N pieces of equal parameter span,
	/// which are not necessarily of equal length.
	/// </summary>
	public class SplitCurve : GH_Component
	{
	  public SplitCurve()
		: base("SplitCurve", "SplitCurve", "Split curves", "rmSolver", "Util")
	  {
	  }

	  protected override void RegisterInputParams(GH_InputParamManager pManager)
	  {
		  pManager.AddGeometryParameter("Curves", "Curves", "Curves to split", GH_ParamAccess.list);
		  // Values below 2 return the input list unchanged.
		  pManager.AddIntegerParameter("N", "N", "Number of curves", GH_ParamAccess.item, 2);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
		    pManager.AddGeometryParameter("Curves", "Curves", "List of suburves", GH_ParamAccess.list);
		}

        /// <summary>
        /// Split pieces from all curves are gathered into one flat list, and null inputs are
        /// skipped.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            if (!DA.GetDataList(0, curves)) return;

            int n = 0;
            if (!DA.GetData(1, ref n)) return;

            // With n below 2 the input list is passed through as it is, including any null
            // entries.
            if(n < 2)
			{
				DA.SetDataList(0, curves);
				return;
			}

            List<Curve> curves_out = new List<Curve>();

            for (int i = 0; i < curves.Count; i++)
            {
                if (curves[i] == null) continue;
                Rhino.Geometry.Interval interval = curves[i].Domain;
                // A domain of [0,10] with n of 4 gives delta 2.5 and split parameters 2.5, 5 and
                // 7.5, so the curve yields four pieces.
                double delta = (interval.Max - interval.Min) / n;
                List<double> indices = new List<double>();
                for (int j = 0; j < n - 1; j++)
                {
                    double param = interval.Min + ((j + 1) * delta);
					indices.Add(param);
                }//rof

                // The n−1 interior parameters are split in one call, and every returned piece is
                // appended in order.
                Curve[] cc = curves[i].Split(indices);
                for (int k = 0; k < cc.Length; k++)
                {
                    curves_out.Add(cc[k]);
                }

            }//rof

            DA.SetDataList(0, curves_out);
        }

		protected override Bitmap Icon
		{
			get
			{
				return Resource1.Spilt_Curve;
			}
		}

		public override Guid ComponentGuid
		{
			get { return new Guid("{9d68303a-e083-449e-adce-d7b878b80ca4}"); }
		}
        
	}//
}//namespace
