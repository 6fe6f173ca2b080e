/*
 * Checks add-in start-up, the language tables and the series table. Start loads the tables,
 * selects language 1 and the default series tag, and its ribbon items show that tag. Switching
 * language relabels ribbon panels and buttons by the ids kept in their Tag or Id. The choice made
 * through the language combo is saved and read back by LoadLanguage. Messages without text fall
 * back to their id. Series tags are composed from a key and a rating, and unknown tags leave the
 * selection unchanged.
 */
using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace LorroRel.Tests
{
    public class StartTests : AddinTest
    {
        [Fact]
        public void StartLoadsTablesAndRelabelsTheRibbonInTheChosenLanguage()
        {
            var items = Start();
            Assert.Equal(1, App.Globals.nLanguage);
            Assert.Equal("XCP-HP 2500A AL", App.Globals.series.SelectedSeries.tag);
            Assert.Equal("XCP-HP 2500A AL", App.Globals.TSeries.ItemText);
            // SearchRating gives the index of rating 2500 in R. Only the first SeriesListLength
            // entries of SeriesList are valid, which is why they are taken before the comparison.
            var r2500 = App.Globals.series.R[App.Globals.series.SearchRating(2500)];
            Assert.Equal(new[] { "XCP-HP AL", "XCP-HP CU", "MR AL" }, r2500.SeriesList.Take(r2500.SeriesListLength));

            var panel = Autodesk.Windows.ComponentManager.Ribbon.Tabs[0].Panels[0];
            panel.Source.Tag = "ID_PANEL1_TITLE";
            // LangRibbonRefresh finds the button by its message id, replaces its text, and turns
            // each literal "\n" in the message into a line break.
            var draw = new Autodesk.Windows.RibbonButton { Id = "ID_PANEL2_DRAW_LINE", Text = "x" };
            panel.Source.Items.Add(draw);
            App.Globals.lang.SetLanguage(2);
            CallApp("LangRibbonRefresh");
            Assert.Equal("Progettazione", panel.Source.Title);
            Assert.Equal("Serie", App.Globals.Label_Series.ItemText);
            Assert.Equal(App.Globals.lang.GetMessage("ID_PANEL2_DRAW_LINE").Replace("\\n", System.Environment.NewLine), draw.Text);
            Assert.Contains(System.Environment.NewLine, draw.Text);
            // items[1] is the series combo returned by Start; a language change must not reset it.
            Assert.Equal("XCP-HP 2500A AL", items[1].ItemText);
        }

        [Fact]
        public void LanguageSwitchRelabelsAndIsKeptForTheNextStart()
        {
            Start();
            var uca = new UIControlledApplication(app);
            var combo = (ComboBox)uca.CreateRibbonPanel("Calberix Busbars", "Calberix Busbars").AddStackedItems(
                new PushButtonData("JALREZO_btn_logo1", "", "", "LorroRel.Command"),
                new PushButtonData("JALREZO_btn_logo2", "", "", "LorroRel.Command"), new ComboBoxData("JALREZO_SERIES"))[2];
            combo.AddItem(new ComboBoxMemberData("EN", "English"));
            // The second item, "Italiano", is made current before the change handler runs, so the
            // handler switches to language 2.
            combo.Current = combo.AddItem(new ComboBoxMemberData("IT", "Italiano"));
            Autodesk.Windows.ComponentManager.Ribbon.Tabs[0].Panels[0].Source.Tag = "ID_PANEL1_TITLE";

            CallApp("cbLanguage_Changed", combo, null);
            Assert.Equal(2, App.Globals.nLanguage);
            Assert.Equal("Progettazione", Autodesk.Windows.ComponentManager.Ribbon.Tabs[0].Panels[0].Source.Title);

            // A fresh table and language 1 undo the switch in memory, so language 2 coming back
            // from LoadLanguage shows the choice was saved.
            App.Globals.lang = new JALREZO_Lang();
            App.Globals.nLanguage = 1;
            CallApp("LoadLanguage");
            Assert.Equal(2, App.Globals.nLanguage);
            ForgetLanguage();
        }

        [Fact]
        public void MessagesFallBackToTheirId()
        {
            Start();
            Assert.Equal("ID_NOT_IN_TABLE", App.Globals.lang.GetMessage("ID_NOT_IN_TABLE"));
            // This entry has English text and an empty second language, so after switching to
            // language 2 GetMessage falls back to the id.
            App.Globals.lang.Add("ID_ONLY_EN", "Only English", "");
            App.Globals.lang.SetLanguage(2);
            Assert.Equal("ID_ONLY_EN", App.Globals.lang.GetMessage("ID_ONLY_EN"));
            // A language name that is not in the table gives 0.
            Assert.Equal(0, App.Globals.lang.GetLanguage("Deutsch"));
        }

        [Fact]
        public void SeriesTagsComposeFromKeyAndRating()
        {
            Start();
            var s = App.Globals.series;
            Assert.Equal("LB 1000A", s.ComposeTag("LB", 1000));
            // There is no LB series at rating 2500, so ComposeTag returns an empty string.
            Assert.Equal("", s.ComposeTag("LB", 2500));
            s.SelectPos(s.SearchTag("MR 1000A AL"));
            Assert.Equal("MR 1000A AL", App.Globals.TSeries.ItemText);
            // An unknown tag leaves the selection as it was, still "MR 1000A AL".
            s.SelectPos(s.SearchTag("no such tag"));
            Assert.Equal("MR 1000A AL", s.SelectedSeries.tag);
            // GetRFA maps a tag to its terminal family name, without the file extension.
            Assert.Equal("JALREZO_TERMINAL_MR", s.GetRFA("MR 2500A AL"));
        }

        [Fact]
        public void HostRunsTheLogoCommand()
        {
            // The logo command only has to run through the host and return Succeeded.
            Assert.Equal(Result.Succeeded, Run<Command>());
        }
    }
}
