/*
 * Drawing commands are driven here as a user would drive them: pick answers go into the selection
 * queue through Run, and dialog answers go into the measure dialog through OnDialog. AssertRun
 * then checks the run that was built. It counts the trays and fittings and reads the free
 * connector at the far end of the run. Each test places or lays its start first, then runs one
 * command.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Xunit;

namespace LorroRel.Tests
{
    public class DrawTests : LineTest
    {
        /// <summary>
        /// A run with n elbows must have n + 1 trays and n fittings. For example, 2 elbows means 3
        /// trays and 2 fittings. The start's end element must keep exactly one connector, it must
        /// sit at end within 1e-9 feet, and it must be joined.
        /// </summary>
        void AssertRun(FamilyInstance start, int elbows, XYZ end)
        {
            Assert.Equal(elbows + 1, All<CableTray>().Length);
            Assert.Equal(elbows, Fittings().Length);
            var c = Only(End(start).MEPModel.ConnectorManager.Connectors);
            Assert.True(c.Origin.IsAlmostEqualTo(end, 1e-9), c.Origin.ToString());
            Assert.True(c.IsConnected);
        }

        [Fact]
        public void DrawWithMeasuresBuildsEachMoveAndWarnsOfABadLength()
        {
            var start = PlaceStart();
            // The dialogs are answered in order: up 1000, then "abc", which gives warning W01 and
            // changes nothing, then right 2000, then close. The lengths are in millimetres, and
            // 304.8 mm make one foot. So the end is at x = 2000 / 304.8 ≈ 6.56 feet and z = 1000 /
            // 304.8 ≈ 3.28 feet, reached by two trays and one elbow.
            OnDialog<frm_Measure>(
                f => { f.rbUp.Checked = true; f.txtLength.Text = "1000"; f.btnOK.PerformClick(); },
                f => { f.rbRight.Checked = true; f.txtLength.Text = "abc"; f.btnOK.PerformClick(); },
                f => { f.rbRight.Checked = true; f.txtLength.Text = "2000"; f.btnOK.PerformClick(); },
                f => f.btnClose.PerformClick());
            Assert.Equal(Result.Succeeded, Run<JALREZO_MeasurePath>(start.Id.ToString()));
            Assert.Contains("Warning W01: Enter the length as a number of millimetres", output.ToString());
            AssertRun(start, 1, new XYZ(2000 / 304.8, 0, 1000 / 304.8));
        }

        [Fact]
        public void DrawLineMovesAlongTheFarthestAxisUntilCancelled()
        {
            var start = PlaceStart();
            // With no point answered, the command lays no tray yet still returns Succeeded.
            Assert.Equal(Result.Succeeded, Run<JALREZO_DrawPath>(start.Id.ToString()));
            Assert.Empty(All<CableTray>());
            // Each pick moves only along the axis of its largest change, starting from the origin.
            // (0.1, 0.2, 3) moves along Z to (0, 0, 3). (4, -0.3, 3.2) moves along X to (4, 0, 3).
            // (4.2, -2, 2.9) moves along Y to (4, -2, 3). That makes three trays and two elbows.
            Assert.Equal(Result.Succeeded, Run<JALREZO_DrawPath>(start.Id.ToString(), "0.1 0.2 3", "4 -0.3 3.2", "4.2 -2 2.9"));
            AssertRun(start, 2, new XYZ(4, -2, 3));
        }

        [Fact]
        public void DrawWithTargetPointLeavesZeroMovesOut()
        {
            var start = PlaceStart();
            // The target (0, 2, 3) needs no X move, so only the Y and Z moves are built: two trays
            // and one elbow.
            Assert.Equal(Result.Succeeded, Run<JALREZO_MagnetPath>(start.Id.ToString(), "0 2 3"));
            AssertRun(start, 1, new XYZ(0, 2, 3));
        }

        [Fact]
        public void AutoResolveReachesThePickedComponent()
        {
            var start = PlaceStart();
            var trafo = Add(() => doc.Create.NewFamilyInstance(new XYZ(4, 2, 3), Symbol("C:\\JALREZO_Supplier\\REVITM\\trafo\\TR_630kVA.rfa"), StructuralType.NonStructural));
            Assert.Equal(Result.Succeeded, Run<JALREZO_AutoPath>(start.Id.ToString(), trafo.Id.ToString()));
            AssertRun(start, 2, new XYZ(4, 2, 3));
        }

        [Fact]
        public void DrawingFromATrayOrAJoinedStartIsRefused()
        {
            var start = UpThenRight();
            // Picking a tray instead of a start gives E04. Shown counts E19, which appears once
            // for the start that is already joined and again for the furniture.
            Assert.Equal(Result.Succeeded, Run<JALREZO_MagnetPath>(All<CableTray>()[0].Id.ToString()));
            Assert.Contains("Error E04: ", output.ToString());
            Assert.Equal(Result.Succeeded, Run<JALREZO_MagnetPath>(start.Id.ToString()));
            Assert.Equal(1, Shown("Error E19: "));
            Assert.Equal(Result.Succeeded, Run<JALREZO_MagnetPath>(Furniture().Id.ToString()));
            Assert.Equal(2, Shown("Error E19: "));
        }
    }
}
