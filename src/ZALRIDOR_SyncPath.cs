/*
 * Exports a connected electrical run as a list of points. The user picks a starting family
 * instance, and a semicolon-separated text file receives a SERIES line and a START line. SyncNext
 * then walks the connected elements depth-first and adds an FI line per family instance and a CT
 * line per cable-tray-to-cable-tray joint, all in whole millimetres. The writer sw, the row count
 * and the visited set are shared across the recursion: OpenXfile must run first and CloseXfile
 * last, and the closing message reports the count. The Excel methods write the same kind of rows
 * to a worksheet and save it as an xlsx file.
 */
namespace LorroRel {
  using System;
  using System.IO;
  using System.Windows;
  using System.Windows.Interop;
  using System.Windows.Threading;
  using Autodesk.Revit.Attributes;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Electrical;
  using Autodesk.Revit.DB.Mechanical;
  using Autodesk.Revit.UI;
  using Autodesk.Revit.UI.Selection;
  using Autodesk.Revit.ApplicationServices;

  using Excel = Microsoft.Office.Interop.Excel;
  using Microsoft.Win32;
  using System.Windows.Forms;

  /// <summary>
  /// Create txt file forZALRIDOR
  /// </summary>
  ///

  [Transaction(TransactionMode.Manual)]
  public class ZALRIDOR_SyncPath : IExternalCommand {

    /// <summary>
    /// Stays null until OpenXfile. Until then both text writers skip writing.
    /// </summary>
    StreamWriter sw;

    Excel.Application excelApp = null;
    Excel.Workbook excelWb = null;
    Excel.Worksheet excelWs = null;

    /// <summary>
    /// Starts at 2, so row − 2 counts the rows written. For example, START plus three FI lines
    /// leave row at 6 and the message reports 4.
    /// </summary>
    int row = 2;

    public bool OpenXfile() {
      // Overwrites any earlier export at the fixed path held in the filename field.
      sw = new StreamWriter(filename);
      // Resets the count, so the closing message reports only this export's points.
      row = 2;
      return (true);
    }

    /// <summary>
    /// Writes one line as type;X;Y;Z;nX;nY;nZ, with 0;0;0 when no normal is given. Example: "FI" at
    /// (1000,2000,0) gives FI;1000;2000;0;0;0;0.
    /// </summary>
    public void WriteXfile(string ty, XYZ pt, XYZ norm = null) {
      if (sw != null) {
        string sep = ";";
        sw.Write(ty);
        sw.Write(sep);
        sw.Write(pt.X.ToString());
        sw.Write(sep);
        sw.Write(pt.Y.ToString());
        sw.Write(sep);
        sw.Write(pt.Z.ToString());
        sw.Write(sep);
        if (norm != null) {
          sw.Write(norm.X.ToString());
          sw.Write(sep);
          sw.Write(norm.Y.ToString());
          sw.Write(sep);
          sw.Write(norm.Z.ToString());
        } else {
          sw.Write("0;0;0");
        }
        sw.Write(sw.NewLine);
        row++;
      }
    } // writeXfile

    /// <summary>
    /// Writes a bare line, such as the SERIES header. It does not advance row, so it is not counted
    /// as a point.
    /// </summary>
    public void WriteXline(string ty) {
      if (sw != null) {
        sw.Write(ty);
        sw.Write(sw.NewLine);
      }
    } // writeXline

    /// <summary>
    /// Closing flushes the buffered lines to disk before the count is shown.
    /// </summary>
    public void CloseXfile() {
      if (sw != null) {
        sw.Close();
        TaskDialog.Show("Calberix PathPlus", "Points exported to " + partner + ": " + (row - 2).ToString());
      }
    } // closeXfile

    /// <summary>
    /// Creates the COM object for the class id and casts it to Excel.Application, hidden and with
    /// alerts off. It reuses the active workbook or adds one, then renames the first sheet.
    /// </summary>
    public bool OpenXchange() {
      excelApp = (Excel.Application)Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
      if (excelApp != null) {
        excelApp.Visible = false;
        excelApp.DisplayAlerts = false;
        excelWb = excelApp.ActiveWorkbook;
        if (excelWb == null) {
          excelWb = excelApp.Workbooks.Add(System.Reflection.Missing.Value);
        }
        excelWs = (Excel.Worksheet)(excelWb.Sheets[1]);
        excelWs.Name = "ZALRIDOR_xchangeM";
        return (true);
      } else {
        return (false);
      }
    } // open exchange

    /// <summary>
    /// Fills columns 1 to 7 of the current row. When no normal is given, columns 5 to 7 are left
    /// empty rather than zero.
    /// </summary>
    public void WriteXchange(string ty, XYZ pt, XYZ norm = null) {
      if (excelWs != null) {
        excelWs.Cells[row, 1] = ty;
        excelWs.Cells[row, 2] = pt.X;
        excelWs.Cells[row, 3] = pt.Y;
        excelWs.Cells[row, 4] = pt.Z;
        if (norm != null) {
          excelWs.Cells[row, 5] = norm.X;
          excelWs.Cells[row, 6] = norm.Y;
          excelWs.Cells[row, 7] = norm.Z;
        }
        row++;
      }
    } // write xchange

    /// <summary>
    /// With DisplayAlerts off, SaveAs replaces an existing file without asking. The workbook is
    /// then closed without saving again and Excel is quit.
    /// </summary>
    public void CloseXchange() {
      if (excelApp != null) {
        string filename = @"C:\ZALRIDOR\RevitM\xchangeM.xlsx";
        if (excelWb != null) {
          excelApp.DisplayAlerts = false;
          excelWb.SaveAs(filename,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Excel.XlSaveAsAccessMode.xlNoChange,
                            Excel.XlSaveConflictResolution.xlLocalSessionChanges,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing);
          excelWb.Close(false, Type.Missing, Type.Missing);
          excelApp.Quit();
          TaskDialog.Show("Calberix PathPlus", "Points exported to ZALRIDOR: " + (row - 2).ToString());
        }
      }
    } // close exchange

    // The export file and the partner named in the message; JALREZO_SyncPath sets its own.
    protected string filename = @"C:\ZALRIDOR\RevitM\xchangeM.txt";
    protected string partner = "ZALRIDOR";

    // Elements the walk has reached.
    System.Collections.Generic.HashSet<int> visited = new System.Collections.Generic.HashSet<int>();
    /// <summary>
    /// Walks the connected chain depth-first from e, reaching it through in_conn, and writes FI and
    /// CT points in the order reached. The entry connector is skipped, and an element already
    /// reached is not walked again, so a loop in the run ends there.
    /// </summary>
    public void SyncNext(Document doc, Element e, Connector in_conn, string prevType) {
      // HashSet.Add returns false for an element already reached, which stops the recursion there.
      if (!visited.Add(e.Id.IntegerValue)) {
        return;
      }
      string ty = e.GetType().Name;
      switch (ty) {
        case "FamilyInstance":
          FamilyInstance fi = e as FamilyInstance;
          LocationPoint lp = fi.Location as LocationPoint;
          // Feet to millimetres: 1 ft × 304.8 = 304.8, which rounds to 305 below.
          double x1 = (lp.Point.X) * 304.8;
          double y1 = (lp.Point.Y) * 304.8;
          double z1 = (lp.Point.Z) * 304.8;
          XYZ pt1 = new XYZ((int)Math.Round(x1, 0), (int)Math.Round(y1, 0), (int)Math.Round(z1, 0));
          WriteXfile("FI", pt1);
          ConnectorSet cons = fi.MEPModel.ConnectorManager.Connectors;
          if (cons.Size > 0) {
            foreach (Connector c1 in cons) {
              // Skipping the entry connector keeps the walk from going straight back to the
              // element it came from.
              if (c1.Id.Equals(in_conn.Id)) {
                continue;
              }
              if (c1.IsConnected) {
                foreach (Connector u1 in c1.AllRefs) {
                  // Only End connectors on other elements count as neighbours.
                  if (u1.ConnectorType != ConnectorType.End || u1.Owner.Id.IntegerValue.Equals(c1.Owner.Id.IntegerValue)) {
                    continue;
                  }
                  Element ne1 = doc.GetElement(u1.Owner.Id);
                  SyncNext(doc, ne1, u1, ty);
                }
              }
            }
          }
          break;
        case "CableTray":
          CableTray cc = e as CableTray;
          ConnectorSet cons1 = cc.ConnectorManager.Connectors;
          if (cons1.Size > 0) {
            foreach (Connector c1 in cons1) {
              if (c1.Id.Equals(in_conn.Id)) {
                // The entry point is written only between two cable trays. A tray entered from a
                // family instance adds no CT line.
                if (prevType == "CableTray") {
                  XYZ pt = c1.Origin.Multiply(304.8);
                  XYZ ptRound = new XYZ((int)Math.Round(pt.X, 0), (int)Math.Round(pt.Y, 0), (int)Math.Round(pt.Z, 0));
                  WriteXfile("CT", ptRound);
                }
                continue;
              }
              if (c1.IsConnected) {
                foreach (Connector u1 in c1.AllRefs) {
                  if (u1.ConnectorType != ConnectorType.End || u1.Owner.Id.IntegerValue.Equals(c1.Owner.Id.IntegerValue)) {
                    continue;
                  }
                  Element ne1 = doc.GetElement(u1.Owner.Id);
                  SyncNext(doc, ne1, u1, ty);
                }
              }
            }
          }
          break;
        default:
          // Any other element type only shows its type name, and the walk stops on that branch.
          TaskDialog.Show("Sync", ty);
          break;
      }
    } // SyncNext

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
      UIApplication uiapp = commandData.Application;
      UIDocument uidoc = uiapp.ActiveUIDocument;
      Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
      Document doc = uidoc.Document;
      Selection sel = uidoc.Selection;
      Element selectedEl = null;
      Reference r = sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, JALREZO_Util.GetMessage("ID_PROMPT_SELECTSTART"));
      if (r != null) {
        selectedEl = doc.GetElement(r);
        string ty = selectedEl.GetType().Name;
        // The file is opened before the type check, so every branch below closes it.
        OpenXfile();
        switch (ty) {
          case "FamilyInstance":
            // single equipment as start (es. electric meter)
            FamilyInstance fi = selectedEl as FamilyInstance;
            // The walk begins here, so a loop back to it ends there.
            visited.Add(fi.Id.IntegerValue);
            LocationPoint lp = fi.Location as LocationPoint;
            double x = (lp.Point.X) * 304.8;
            double y = (lp.Point.Y) * 304.8;
            double z = (lp.Point.Z) * 304.8;
            // Rounded to whole millimetres like the points in SyncNext, so 1000.0 prints as 1000.
            XYZ pt = new XYZ(Math.Round(x, 0), Math.Round(y, 0), Math.Round(z, 0));
            // With no Series parameter, or no value in it, the series is null and prints as an
            // empty value.
            string series = fi.LookupParameter("Series")?.AsString();
            // A family with no MEP model, such as furniture, has no connectors.
            ConnectorSet cons = fi.MEPModel?.ConnectorManager?.Connectors ?? new ConnectorSet();
            XYZ norm = new XYZ(1.0, 0.0, 0.0);
            if (cons.Size > 0) {
              foreach (Connector c in cons) {
                // Keeps the BasisY of the last connector in the set. (1,0,0) remains only when
                // there are no connectors.
                norm = c.CoordinateSystem.BasisY;
              }
            }
            // SERIES and START are written before the connector check, so even the E16 branch
            // leaves them in the file.
            WriteXline("SERIES=" + series);
            WriteXfile("START", pt, norm);
            if (cons.Size > 0) {
              foreach (Connector c1 in cons) {
                if (c1.IsConnected) {
                  // Each connected connector starts its own depth-first branch, and visited stops
                  // branches that meet again.
                  foreach (Connector u1 in c1.AllRefs) {
                    if (u1.ConnectorType != ConnectorType.End || u1.Owner.Id.IntegerValue.Equals(c1.Owner.Id.IntegerValue)) {
                      continue;
                    }
                    Element ne1 = doc.GetElement(u1.Owner.Id);
                    SyncNext(doc, ne1, u1, ty);
                  }
                }
              }
            } else {
              // Here only the START line was counted, so the closing message reports 1.
              JALREZO_Util.ShowError("E16", "");
              CloseXfile();
              return Result.Succeeded;
            }
            break;
          default:
            // The file opened above is closed empty and the message reports 0.
            JALREZO_Util.ShowError("E04", "");
            CloseXfile();
            return Result.Succeeded;
        }
        CloseXfile();
      }
      return Result.Succeeded;
    }

  }
}
