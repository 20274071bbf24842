/*
 * Runs both solver components without a licence, because the licence service refuses every
 * request, and checks what that leaves. The licence window shows the trial text, models are capped
 * at 1000 free coordinates, and asking for URS gives a warning while the solve still goes on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using rmToolCommon;
using Xunit;

namespace rmSolve.Tests
{
    // without a licence (the licence service's stand-in always refuses)
    public class LicenseTests
    {
        [Fact]
        public void LicenseInfoOfEachSolverShowsTheTrial()
        {
            foreach (GH_Component solver in new GH_Component[] { new rmRelaxMulti(), new rmRelaxCablenet() })
            {
                var menu = new ContextMenuStrip();
                solver.AppendAdditionalMenuItems(menu);
                // The forms already open are noted first, so that the window this click opens can
                // be told apart from them.
                var before = Application.OpenForms.OfType<LicenseInfo>().ToList();
                menu.Items.Cast<ToolStripItem>().Single(item => item.Text == "License info...").PerformClick();

                LicenseInfo window = Application.OpenForms.OfType<LicenseInfo>().Except(before).Single();
                Assert.Equal("RhinoMembrane", window.Text);
                // The window holds exactly one control, and its text states the 1000-DOF trial
                // limit.
                Assert.Equal("URS Not availble\r\nTrial 1000 Dofs", window.Controls.Cast<Control>().Single().Text);
                // The window is disposed so that the next solver's click finds only its own new
                // window.
                window.Dispose();
            }
        }

        [Fact]
        public void TrialAllowsAThousandFreeCoordinates()
        {
            // 19 x 19 free vertices have 1083 free coordinates, 17 x 17 have 867
            rmRelaxMulti tooBig = SolverTests.Relax(Host.Grid(20, 10, (i, j) => 0), 20, 1, 1, 0);
            // Over the limit the component reports this error and gives no relaxed mesh.
            Assert.Equal("N° DOFS > Max DOFS.Check license data", tooBig.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            Assert.Empty(tooBig.Output(0));

            rmRelaxMulti allowed = SolverTests.Relax(Host.Grid(18, 10, (i, j) => 0), 18, 1, 1, 0);
            Assert.Empty(allowed.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Single(allowed.Output(0));
        }

        [Fact]
        public void UrsAskedForWarnsAndStillSolves()
        {
            var line = new List<Curve> { new LineCurve(new Point3d(0, 0, 0), new Point3d(2, 0, 0)) };
            var ends = new List<Point3d> { new Point3d(0, 0, 0) };
            // This is one FDM cable with value 1.0 and type 0; all other ExtLink inputs keep their
            // defaults.
            var fdm = Host.Run(new ExtLink(), line, 1.0, 0, true).Output(0);
            // Input 6 set to true asks for URS. The cablenet takes the curves at input 3 and the
            // fixed point at input 4; the multi solver also gets an empty mesh list at input 2.
            var cablenet = Host.Run(new rmRelaxCablenet(), null, null, null, fdm, ends, null, true);
            var multi = Host.Run(new rmRelaxMulti(), null, null, new List<Mesh>(), fdm, ends, null, true);

            foreach (GH_Component solver in new GH_Component[] { cablenet, multi })
            {
                Assert.Equal("URS engine not available", solver.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
                Assert.Empty(solver.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            }
            // the free end of an FDM cable hanging from one fixed point goes to it
            Assert.Equal(0, ((LineCurve)cablenet.Output(0).Single()).Line.To.X, 9);
            Assert.Equal(0, ((LineCurve)multi.Output(1).Single()).Line.To.X, 9);
        }
    }
}
