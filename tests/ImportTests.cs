using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ClosedXML.Excel;
using Xunit;

namespace LorroRel.Tests
{
    /// <summary>Import Line of both links: each row of the exchange sheet built into a family and placed.</summary>
    public class ImportTests : AddinTest
    {
        public ImportTests() => CallApp("LoadLanguage");

        /// <summary>The sheet Xchange, as a partner tool writes it: a header row, then a busbar, an accessory,
        /// a GEN row of 2, a blank row, a copy of the busbar's product and a product whose block is missing. Columns 5 to 34
        /// hold their column number; 40, 41, 42 the position x, z, y in mm; 43 the turn about X.</summary>
        static void WriteXchange(string path)
        {
            object[][] rows =
            {
                // code, reference (2), quantity (3), x, z, y, turn, copy (46), product (47), label (48)
                new object[] { "JALREZO-BB01", "BB-1", 1, 3048, 609.6, 1524, 90, 0, "BB_2500", "JALREZO_LINE_L1" },
                new object[] { "ACC-BRACKET", "BR-1", 1, 0, 0, 0, 0, 0, "ACC_BRACKET", "JALREZO_LINE_L1" },
                new object[] { "GEN-SCREWS", "SC-1", 2, 304.8, 0, 0, 0, 0, "", "" },
                null, // a blank row
                new object[] { "JALREZO-BB02", "BB-2", 1, 6096, 609.6, 1524, 0, 1, "BB_2500", "JALREZO_LINE_L2" },
                new object[] { "ACC-NOBLOCK", "NB-1", 1, 0, 0, 0, 0, 0, "NO_BLOCK", "JALREZO_LINE_L1" },
            };
            var cells = new[] { 1, 2, 3, 40, 41, 42, 43, 46, 47, 48 };
            using (var book = new XLWorkbook())
            {
                var sheet = book.AddWorksheet("Xchange");
                for (int c = 1; c <= 48; c++) sheet.Cell(1, c).Value = "column " + c;
                for (int r = 0; r < rows.Length; r++)
                {
                    var v = rows[r];
                    if (v == null) continue;
                    for (int i = 0; i < cells.Length; i++) sheet.Cell(r + 2, cells[i]).Value = XLCellValue.FromObject(v[i]);
                    sheet.Cell(r + 2, 4).Value = "Product " + v[0];
                    for (int c = 5; c <= 34; c++) sheet.Cell(r + 2, c).Value = c;
                    sheet.Cell(r + 2, 44).Value = sheet.Cell(r + 2, 45).Value = 0;
                }
                book.SaveAs(path);
            }
        }

        [Fact]
        public void JalrezoImportLinePlacesEachRow() => ImportLinePlacesEachRow<JALREZO_BuildLine>("c:\\JALREZO_Brightline\\REVIT\\xchange.xlsx", "C:\\JALREZO_Brightline\\REVIT\\");

        [Fact]
        public void ZalridorImportLinePlacesEachRow() => ImportLinePlacesEachRow<ZALRIDOR_BuildLine>("c:\\ZALRIDOR\\REVIT\\xchange.xlsx", "C:\\ZALRIDOR\\REVIT\\");

        void ImportLinePlacesEachRow<T>(string xchange, string folder) where T : IExternalCommand
        {
            WriteXchange(xchange);
            Assert.Equal(Result.Succeeded, Run<T>());

            Assert.Contains("parameter;Weight;17", File.ReadAllLines(folder + "families\\BB_2500.rfa"));
            var placed = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToArray();
            var bars = placed.Where(f => f.Name == "BB_2500").ToArray();
            Assert.Equal(2, bars.Length);
            Assert.True(((LocationPoint)bars[0].Location).Point.IsAlmostEqualTo(new XYZ(10, 5, 2), 1e-9));
            Assert.True(bars[0].FacingOrientation.IsAlmostEqualTo(new XYZ(0, 0, -1), 1e-9));
            Assert.Equal("JALREZO_LINE_L1", bars[0].LookupParameter("JALREZO_LABEL").AsString());
            Assert.Equal("BB-1", bars[0].LookupParameter("Reference").AsString());
            Assert.Equal(17, bars[0].LookupParameter("Weight").AsDouble());
            // The second row of the product copies the first one's type to its own place and label.
            Assert.Same(bars[0].Symbol, bars[1].Symbol);
            Assert.True(((LocationPoint)bars[1].Location).Point.IsAlmostEqualTo(new XYZ(20, 5, 2), 1e-9));
            Assert.Equal("JALREZO_LINE_L2", bars[1].LookupParameter("JALREZO_LABEL").AsString());

            Assert.Equal("BR-1", placed.Single(f => f.Name == "ACC_BRACKET").LookupParameter("Reference").AsString());
            var screws = placed.Where(f => f.Name == "Z_GEN_acc").ToArray();
            Assert.Equal(2, screws.Length);
            Assert.All(screws, s =>
            {
                Assert.Equal("SC-1", s.LookupParameter("Reference").AsString());
                Assert.Equal("Product GEN-SCREWS", s.LookupParameter("Product Description").AsString());
            });
            Assert.True(((LocationPoint)screws[0].Location).Point.IsAlmostEqualTo(new XYZ(1, 0, 0), 1e-9));

            Assert.DoesNotContain(placed, f => f.Name == "NO_BLOCK");
            Assert.Contains(JALREZO_Util.GetMessage("ID_ERR_E05") + ": " + folder + "blocks\\NO_BLOCK.dwg", output.ToString());
        }

        delegate void Rotate(Document doc, FamilyInstance famInst, double px, double py, double pz, int rotx, int roty, int rotz);

        [Fact]
        public void JalrezoRotateInstanceTurnsByItsCases() => RotateInstanceTurnsByItsCases(new JALREZO_BuildLine().RotateInstance);

        [Fact]
        public void ZalridorRotateInstanceTurnsByItsCases() => RotateInstanceTurnsByItsCases(new ZALRIDOR_BuildLine().RotateInstance);

        /// <summary>Each case of RotateInstance, on an instance placed at p: each angle turns negated about a
        /// line through p, rotx about X, roty about Z, rotz about Y.</summary>
        void RotateInstanceTurnsByItsCases(Rotate rotate)
        {
            var p = new XYZ(1, 2, 3);
            var symbol = Add(() => Symbol("C:\\ZALRIDOR\\REVIT\\templates\\Z_GEN_acc.rfa"));
            var cases = new[]
            {
                (x: 90, y: 0, z: 0, hand: new XYZ(1, 0, 0), facing: new XYZ(0, 0, -1)),   // about X
                (x: 0, y: 90, z: 90, hand: new XYZ(0, 0, 1), facing: new XYZ(1, 0, 0)),   // about Y, then about Z
                (x: 90, y: 0, z: 90, hand: new XYZ(0, 1, 0), facing: new XYZ(0, 0, -1)),  // about Y, then about X
                (x: 90, y: 90, z: 90, hand: new XYZ(0, 0, 1), facing: new XYZ(0, -1, 0)),  // about X, then about Y, then about Z
            };
            foreach (var c in cases)
            {
                var fi = Add(() =>
                {
                    var i = doc.Create.NewFamilyInstance(p, symbol, StructuralType.NonStructural);
                    rotate(doc, i, p.X, p.Y, p.Z, c.x, c.y, c.z);
                    return i;
                });
                Assert.True(fi.HandOrientation.IsAlmostEqualTo(c.hand, 1e-9), c + ": hand " + fi.HandOrientation);
                Assert.True(fi.FacingOrientation.IsAlmostEqualTo(c.facing, 1e-9), c + ": facing " + fi.FacingOrientation);
                Assert.True(((LocationPoint)fi.Location).Point.IsAlmostEqualTo(p, 1e-9));
            }
        }
    }
}
