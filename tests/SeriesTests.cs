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
                Assert.Equal(2500, f.lstRatings.SelectedItem);
                Assert.Equal("XCP-HP AL", f.lstKeys.SelectedItem);
                Assert.Equal("Rating", f.lblRating.Text);
                f.lstRatings.SelectedIndex = 1;
                f.lstKeys.SelectedIndex = 0;
                f.btnOK.PerformClick();
            });
            Assert.Equal(Result.Succeeded, Run<JALREZO_SelectSeries>());
            Assert.Equal("XCP-HP 4000A CU", App.Globals.series.SelectedSeries.tag);
            Assert.Equal("XCP-HP 4000A CU", App.Globals.TSeries.ItemText);

            Assert.Equal(Result.Succeeded, Run<JALREZO_SetFormatPath>(start.Id.ToString()));
            Assert.Equal("XCP-HP 4000A CU", start.LookupParameter("Series").AsString());
            Assert.Equal(Result.Succeeded, Run<JALREZO_RotatePath>(start.Id.ToString()));
            Assert.All(All<CableTray>(), t => Assert.Equal("XCP-HP 4000A CU", t.Name));
            Assert.Equal("XCP-HP 4000A CU", End(start).LookupParameter("Series").AsString());
        }

        [Fact]
        public void CancelOrNoSeriesChangesNothing()
        {
            OnDialog<frm_Series>(f => f.btnCancel.PerformClick());
            Run<JALREZO_SelectSeries>();
            OnDialog<frm_Series>(f => { f.lstRatings.SelectedIndex = 2; f.btnOK.PerformClick(); });
            Run<JALREZO_SelectSeries>();
            Assert.Equal("XCP-HP 2500A AL", App.Globals.TSeries.ItemText);
        }

        [Fact]
        public void SetFormatOfATrayShowsE04()
        {
            UpThenRight();
            Assert.Equal(Result.Succeeded, Run<JALREZO_SetFormatPath>(All<CableTray>()[0].Id.ToString()));
            Assert.Contains("Error E04: ", output.ToString());
        }

        [Fact]
        public void InfoGivesVersionAndDate()
        {
            Assert.Equal(Result.Succeeded, Run<JALREZO_Info>());
            Assert.Contains("Calberix PathPlus: Calberix PathPlus version 1.0.3 - 2021.09.08", output.ToString());
        }
    }
}
