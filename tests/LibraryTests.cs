using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace LorroRel.Tests
{
    /// <summary>The library buttons (Transformers, Cabinets): their dialog lists the supplier folder's families,
    /// driven as a user would by a timer while it is open.</summary>
    public class LibraryTests : AddinTest
    {
        string title;
        string[] listed;

        public LibraryTests()
        {
            Start();
            JALREZO_Util.JALREZO_Initialize(app, doc);
        }

        /// <summary>Runs the command; once its dialog is open, notes its title and list, selects file (if any)
        /// and clicks the button that press picks.</summary>
        Result Drive(Type command, string file, Func<frm_Trafo, Button> press)
        {
            OnDialog<frm_Trafo>(form =>
            {
                title = form.Text;
                listed = form.lstFamilies.Items.Cast<string>().ToArray();
                form.lstFamilies.SelectedItem = file;
                press(form).PerformClick();
            });
            return Host.Program.Run(app, command);
        }

        FamilyInstance[] Placed() => new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToArray();

        [Theory]
        [InlineData(typeof(JALREZO_SelectTrafo), "Transformers", "TR_630kVA.rfa")]
        [InlineData(typeof(JALREZO_SelectCabinet), "Cabinets", "CAB_MAIN.rfa")]
        public void ChoosingAFilePlacesItsFamilyAtTheOriginEachTime(Type command, string name, string file)
        {
            Assert.Equal(Result.Succeeded, Drive(command, file, f => f.btnOK));
            Assert.Equal(name, title);
            Assert.Equal(new[] { "CAB_MAIN.rfa", "TR_1000kVA.rfa", "TR_630kVA.rfa" }, listed);
            // Again: the family is in the project already, so LoadFamily gives null and it is found by name.
            Assert.Equal(Result.Succeeded, Drive(command, file, f => f.btnOK));

            var placed = Placed();
            Assert.Equal(2, placed.Length);
            Assert.All(placed, fi => Assert.Equal(file.Replace(".rfa", ""), fi.Symbol.Family.Name));
            Assert.All(placed, fi => Assert.True(((LocationPoint)fi.Location).Point.IsZeroLength()));
            Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(Family)), f => f.Name == placed[0].Symbol.Family.Name);
        }

        [Theory]
        [InlineData(typeof(JALREZO_SelectTrafo))]
        [InlineData(typeof(JALREZO_SelectCabinet))]
        public void LoadFamilyPostsPlaceAComponentAndCancelChangesNothing(Type command)
        {
            int count = new FilteredElementCollector(doc).Count();
            Assert.Equal(Result.Succeeded, Drive(command, null, f => f.btnLoadFamily));
            Assert.EndsWith("Posted command: PlaceAComponent" + Environment.NewLine, output.ToString());
            string before = output.ToString();
            Assert.Equal(Result.Succeeded, Drive(command, "TR_1000kVA.rfa", f => f.btnCancel));
            Assert.Equal(before, output.ToString());
            Assert.Equal(count, new FilteredElementCollector(doc).Count());
            Assert.Empty(Placed());
        }
    }
}
