/*
 * Checks how the series chosen in the ribbon dialog flows into the runs and messages. frm_Series
 * opens with the current rating and key selected. OK with a new pair makes that tag the selected
 * series and the combo text. Cancel, or a pair that yields no series, changes nothing. Set Format
 * START writes the tag onto a START and brings in that series' terminal family, so Adjust Line
 * Format then lays trays and an END of the new series.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Xunit;

namespace LorroRel.Tests
{
    public class SeriesTests : LineTest
    {
        [Fact]
        public void ChosenSeriesBecomesTheStartsFormatAndItsRunsType()
        {
            var start = UpThenRight();
            OnDialog<frm_Series>(f =>
            {
                // The dialog opens on the START's default pair, rating 2500 and key "XCP-HP AL",
                // which together compose the tag "XCP-HP 2500A AL".
                Assert.Equal(2500, f.lstRatings.SelectedItem);
                Assert.Equal("XCP-HP AL", f.lstKeys.SelectedItem);
                Assert.Equal("Rating", f.lblRating.Text);
                f.lstRatings.SelectedItem = 1000;
                f.lstKeys.SelectedItem = "MR AL";
                f.btnOK.PerformClick();
            });
            Assert.Equal(Result.Succeeded, Run<JALREZO_SelectSeries>());
            // Rating 1000 with key "MR AL" composes "MR 1000A AL", which becomes both the selected
            // series and the ribbon combo text.
            Assert.Equal("MR 1000A AL", App.Globals.series.SelectedSeries.tag);
            Assert.Equal("MR 1000A AL", App.Globals.TSeries.ItemText);

            // The series' terminal family is not in the project yet: Set Format START brings it in for the END.
            Assert.Equal(Result.Succeeded, Run<JALREZO_SetFormatPath>(start.Id.ToString()));
            Assert.Equal("MR 1000A AL", start.LookupParameter("Series").AsString());
            // Set Format changes only the START's Series parameter; its family stays the XCP-HP
            // terminal.
            Assert.Equal("JALREZO_TERMINAL_XCP-HP", start.Symbol.Family.Name);
            Assert.Equal(Result.Succeeded, Run<JALREZO_RotatePath>(start.Id.ToString()));
            var trays = All<CableTray>();
            Assert.All(trays, t => Assert.Equal("MR 1000A AL", t.Name));
            var end = End(start);
            // The END family comes from the new series, and it is joined to the last tray.
            Assert.Equal("JALREZO_TERMINAL_MR", end.Symbol.Family.Name);
            Assert.Equal("MR 1000A AL", end.LookupParameter("Series").AsString());
            Assert.Equal(trays.Last(), Partners(Only(end.MEPModel.ConnectorManager.Connectors)).Single().Owner);
        }

        [Fact]
        public void CancelOrNoSeriesChangesNothing()
        {
            OnDialog<frm_Series>(f => f.btnCancel.PerformClick());
            Run<JALREZO_SelectSeries>();
            // The third rating is chosen with the key left as it is, so the combo text keeps the
            // default tag.
            OnDialog<frm_Series>(f => { f.lstRatings.SelectedIndex = 2; f.btnOK.PerformClick(); });
            Run<JALREZO_SelectSeries>();
            Assert.Equal("XCP-HP 2500A AL", App.Globals.TSeries.ItemText);
        }

        [Fact]
        public void SetFormatOfATrayShowsE04()
        {
            UpThenRight();
            // A tray is not a valid pick for Set Format; the command still returns Succeeded but
            // reports E04.
            Assert.Equal(Result.Succeeded, Run<JALREZO_SetFormatPath>(All<CableTray>()[0].Id.ToString()));
            Assert.Contains("Error E04: ", output.ToString());
        }

        [Fact]
        public void InfoGivesVersionAndDate()
        {
            // Info returns Succeeded and writes its version line to the output.
            Assert.Equal(Result.Succeeded, Run<JALREZO_Info>());
            Assert.Contains("Calberix PathPlus: Calberix PathPlus version 1.0.3 - 2021.09.08", output.ToString());
        }
    }
}
