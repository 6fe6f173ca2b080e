/*
 * Checks the commands that place a START terminal from typed arguments. PreciseStart takes a
 * point; StartPath takes a point and a face normal. Both place the current series' terminal, with
 * Series and label set, and load its family once. SyncPath then exports the START as a record in
 * the exchange file. When the terminal file is absent, E20 is shown and nothing is placed.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace LorroRel.Tests
{
    public class StartPathTests : LineTest
    {
        [Fact]
        public void AddStartPointPlacesTheSeriesStartThatExportsItsRecord()
        {
            // The arguments "1 2 3" are a point in feet. PreciseStart points the connector up
            // along +Z.
            Assert.Equal(Result.Succeeded, Run<JALREZO_PreciseStart>("1 2 3"));
            var start = All<FamilyInstance>().Single();
            Assert.Equal("JALREZO_TERMINAL_XCP-HP", start.Name);
            Assert.Equal("XCP-HP 2500A AL", start.LookupParameter("Series").AsString());
            Assert.Equal("JALREZO_LINE_L1", start.LookupParameter("JALREZO_LABEL").AsString());
            Assert.True(Only(start.MEPModel.ConnectorManager.Connectors).CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisZ, 1e-9));

            Run<ZALRIDOR_SyncPath>(start.Id.ToString());
            // Coordinates are exported in millimetres, rounded: 1 ft is 304.8 and becomes 305, 2
            // ft is 609.6 and becomes 610, and 3 ft is 914.4 and becomes 914. The series line
            // comes first.
            Assert.Equal(new[] { "SERIES=XCP-HP 2500A AL", "START;305;610;914;0;1;0" }, File.ReadAllLines("C:\\ZALRIDOR\\RevitM\\xchangeM.txt"));
        }

        [Fact]
        public void AddStartFacePointsTheConnectorOutOfTheFace()
        {
            // Each argument string holds a point followed by a face normal. The connector sits at
            // the point and faces along the normal, +X here and -Z in the second call.
            Assert.Equal(Result.Succeeded, Run<JALREZO_StartPath>("1 2 3 1 0 0"));
            Assert.Equal(Result.Succeeded, Run<JALREZO_StartPath>("0 0 5 0 0 -1"));
            var starts = All<FamilyInstance>();
            // Two STARTs of the same terminal must share one loaded family.
            Assert.Single(All<Family>(), f => f.Name == "JALREZO_TERMINAL_XCP-HP");
            var c = Only(starts[0].MEPModel.ConnectorManager.Connectors).CoordinateSystem;
            Assert.True(c.Origin.IsAlmostEqualTo(new XYZ(1, 2, 3), 1e-9) && c.BasisZ.IsAlmostEqualTo(XYZ.BasisX, 1e-9));
            Assert.True(Only(starts[1].MEPModel.ConnectorManager.Connectors).CoordinateSystem.BasisZ.IsAlmostEqualTo(new XYZ(0, 0, -1), 1e-9));
        }

        [Fact]
        public void MissingTerminalFamilyShowsE20()
        {
            // The file is gone in each form the C: drive stand-in lays it out in.
            File.Delete("c:\\JALREZO_Zucchini\\REVITM\\families\\routing\\JALREZO_TERMINAL_XCP-HP.rfa");
            File.Delete("c:/JALREZO_Zucchini/REVITM/families/routing/JALREZO_TERMINAL_XCP-HP.rfa");
            // The command still returns Succeeded, but it reports E20 and places nothing.
            Assert.Equal(Result.Succeeded, Run<JALREZO_PreciseStart>("0 0 0"));
            Assert.Contains("Error E20: ", output.ToString());
            Assert.Empty(All<FamilyInstance>());
        }
    }
}
