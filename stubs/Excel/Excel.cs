// Stand-in for Excel's automation objects (see README): Application, Workbooks, Workbook, Worksheet and the
// save enums are plain classes that read and write real .xlsx files through ClosedXML. Its cells and sheets
// implement the add-in's embedded Range and Sheets interfaces (src/Microsoft/Office/Interop/Excel).
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Collections;
    using System.Linq;
    using ClosedXML.Excel;

    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
    public enum XlSaveConflictResolution { xlUserResolution = 1, xlLocalSessionChanges = 2, xlOtherSessionChanges = 3 }

    public class Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; } = true;
        public Workbooks Workbooks { get; } = new Workbooks();
        public Workbook ActiveWorkbook => Workbooks.Active;
        public void Quit() => Workbooks.CloseAll();
    }

    public class Workbooks
    {
        readonly System.Collections.Generic.List<Workbook> open = new System.Collections.Generic.List<Workbook>();
        internal Workbook Active => open.LastOrDefault();
        public Workbook Open(string Filename) => Keep(new Workbook(new XLWorkbook(Filename), this));
        /// <summary>
        /// Template is ignored here and the new workbook always holds one sheet, Sheet1, whereas
        /// Excel bases the workbook on the template it is given.
        /// </summary>
        public Workbook Add(object Template)
        {
            var wb = new XLWorkbook();
            wb.AddWorksheet("Sheet1");
            return Keep(new Workbook(wb, this));
        }
        Workbook Keep(Workbook w) { open.Add(w); return w; }
        internal void Closed(Workbook w) => open.Remove(w);
        internal void CloseAll() { foreach (var w in open.ToList()) w.Close(); }
    }

    public class Workbook
    {
        readonly XLWorkbook book;
        readonly Workbooks owner;
        internal Workbook(XLWorkbook b, Workbooks o) { book = b; owner = o; }
        public Sheets Worksheets => new SheetList(book);
        public Sheets Sheets => Worksheets;
        /// <summary>
        /// Only Filename is used, and ClosedXML writes it as .xlsx. FileFormat, the passwords and
        /// AccessMode have no effect here, unlike in Excel.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local) => book.SaveAs((string)Filename);
        /// <summary>
        /// SaveChanges and Filename are ignored and nothing is written, whereas Excel saves the
        /// workbook on Close when SaveChanges is true.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            owner.Closed(this);
            book.Dispose();
        }
    }

    public class Worksheet
    {
        readonly IXLWorksheet sheet;
        internal Worksheet(IXLWorksheet s) { sheet = s; }
        public string Name { get => sheet.Name; set => sheet.Name = value; }
        /// <summary>From A1 to the last used cell.</summary>
        public Range UsedRange
        {
            get
            {
                var last = sheet.LastCellUsed();
                return new CellRange(sheet, 1, 1, last?.Address.RowNumber ?? 1, last == null ? 1 : sheet.LastColumnUsed().ColumnNumber());
            }
        }
        public Range Cells => new CellRange(sheet, 1, 1, 1048576, 16384);
    }

    /// <summary>A sheet's workbook sheets, by position (from 1) or by name.</summary>
    public class SheetList : Sheets
    {
        readonly XLWorkbook book;
        internal SheetList(XLWorkbook b) { book = b; }
        public object this[object Index] => new Worksheet(Index is string n ? book.Worksheet(n) : book.Worksheet(Convert.ToInt32(Index)));
        public IEnumerator GetEnumerator() => book.Worksheets.Select(w => new Worksheet(w)).GetEnumerator();
    }

    /// <summary>A block of cells; indexing is relative to its first cell, Value reads or writes its first cell.</summary>
    public class CellRange : Range
    {
        readonly IXLWorksheet sheet;
        readonly int row, column, rows, columns;
        internal CellRange(IXLWorksheet s, int r, int c, int nr, int nc) { sheet = s; row = r; column = c; rows = nr; columns = nc; }
        /// <summary>Its rows: Count gives the number of rows.</summary>
        public Range Rows => new CellRange(sheet, row, column, rows, 1);
        public Range Cells => this;
        public int Count => rows * columns;
        public dynamic this[object RowIndex, object ColumnIndex]
        {
            get => new CellRange(sheet, row + Convert.ToInt32(RowIndex) - 1, column + Convert.ToInt32(ColumnIndex) - 1, 1, 1);
            set => ((CellRange)this[RowIndex, ColumnIndex]).Value = value;
        }
        public dynamic Value
        {
            get
            {
                XLCellValue v = sheet.Cell(row, column).Value;
                if (v.IsBlank) return null;
                if (v.IsNumber) return v.GetNumber();
                return v.ToString();
            }
            set
            {
                var cell = sheet.Cell(row, column);
                if (value == null) cell.Value = Blank.Value;
                else if (value is string s) cell.Value = s;
                else cell.Value = Convert.ToDouble(value);
            }
        }
    }
}
