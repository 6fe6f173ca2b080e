/*
 * Export commands are checked here. Each walks a run from a picked start and writes it to
 * xchangeM.txt under its own link's RevitM folder. The file has a SERIES line, a START line, and
 * then one CT or FI line per element, with positions in whole millimetres. One foot is 304.8 mm,
 * so 3 feet is written as 914 and 4 feet as 1219. Refused picks show an error and leave the file
 * empty, or holding only its head.
 */
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Xunit;

namespace LorroRel.Tests
{
    public class ExportTests : LineTest
    {
        [Fact]
        public void ZalridorExportWritesTheWalkedRun()
        {
            var start = UpThenRight();
            Assert.Equal(Result.Succeeded, Run<ZALRIDOR_SyncPath>(start.Id.ToString()));
            // After the SERIES line, three points are written: the START and two FI lines. That is
            // why the message counts 3.
            Assert.Equal(new[] { "SERIES=XCP-HP 2500A AL", "START;0;0;0;0;1;0", "FI;0;0;914;0;0;0", "FI;1219;0;914;0;0;0" },
                         File.ReadAllLines("C:\\ZALRIDOR\\RevitM\\xchangeM.txt"));
            Assert.Contains("Calberix PathPlus: Points exported to ZALRIDOR: 3", output.ToString());
        }

        [Fact]
        public void JalrezoExportWritesTrayJointsToItsOwnFile()
        {
            var start = PlaceStart();
            Lay(start, new XYZ(0, 0, 3), new XYZ(0, 0, 6), new XYZ(4, 0, 6));
            Assert.Equal(Result.Succeeded, Run<JALREZO_SyncPath>(start.Id.ToString()));
            // The start joins a tray, so the first point is a CT line at 3 feet. Then come the
            // fittings at 6 feet, written as 1829 (1828.8 rounded), and at x = 4 feet, written as
            // 1219.
            Assert.Equal(new[] { "SERIES=XCP-HP 2500A AL", "START;0;0;0;0;1;0", "CT;0;0;914;0;0;0", "FI;0;0;1829;0;0;0", "FI;1219;0;1829;0;0;0" },
                         File.ReadAllLines("C:\\JALREZO_Brightline\\RevitM\\xchangeM.txt"));
            Assert.Contains("Points exported to JALREZO: 4", output.ToString());
            // A JALREZO export writes only its own file, so reading the ZALRIDOR file fails.
            Assert.ThrowsAny<IOException>(() => File.ReadAllText("C:\\ZALRIDOR\\RevitM\\xchangeM.txt"));
        }

        [Fact]
        public void ExportOfATrayShowsE04AndClosesTheFile()
        {
            UpThenRight();
            // Exporting from a tray shows E04 and leaves the file with no content. A later pick of
            // the furniture shows E16 and writes only an empty SERIES and a START line.
            Assert.Equal(Result.Succeeded, Run<ZALRIDOR_SyncPath>(new FilteredElementCollector(doc).OfClass(typeof(CableTray)).FirstElementId().ToString()));
            Assert.Contains("Error E04: ", output.ToString());
            Assert.Empty(File.ReadAllText("C:\\ZALRIDOR\\RevitM\\xchangeM.txt"));
            Assert.Equal(Result.Succeeded, Run<ZALRIDOR_SyncPath>(Furniture().Id.ToString()));
            Assert.Contains("Error E16: ", output.ToString());
            Assert.Equal(new[] { "SERIES=", "START;0;0;0;1;0;0" }, File.ReadAllLines("C:\\ZALRIDOR\\RevitM\\xchangeM.txt"));
        }

        [Fact]
        public void ExportOfALoopFromEquipmentWithoutSeriesWritesEachElementOnce()
        {
            // The walk returns to its start around the loop, yet each tray is written once. One
            // foot of x is written as 305 (304.8 rounded).
            var meter = Ring("category;-2001040\n");
            Assert.Equal(Result.Succeeded, Run<ZALRIDOR_SyncPath>(meter.Id.ToString()));
            Assert.Equal(new[] { "SERIES=", "START;0;0;0;1;0;0", "CT;0;0;914;0;0;0", "CT;305;0;914;0;0;0" },
                         File.ReadAllLines("C:\\ZALRIDOR\\RevitM\\xchangeM.txt"));
        }
    }
}
