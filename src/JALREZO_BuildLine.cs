/*
 * Runs as a Revit external command that reads rows from the Xchange worksheet of an Excel workbook
 * and places family instances in the active document. Each row fills parallel arrays of parameter
 * names and formula values, chosen by the prefix of its code in column 1. Rows whose code starts
 * with GEN place copies of a prebuilt .rfa. Other rows either build an .rfa from a template and a
 * junction DWG through CreateFamily, or copy the type of an instance already in the model, then
 * rotate it with RotateInstance and label it. One Transaction object is started and committed
 * around each change, and Excel is closed after the last row.
 */
#region Namespaces
using System;
using System.IO;
using System.Collections.Generic;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

using Excel = Microsoft.Office.Interop.Excel;

using WinForms = System.Windows.Forms;

#endregion

namespace LorroRel
{
    public partial class JALREZO_BuildLine : IExternalCommand
    {
        /// <summary>
        /// JALREZO_Initialize receives the application and document before any row is read. The
        /// method returns Succeeded whenever the loop completes. Rows that find no type place
        /// nothing and give no message, and a missing junction DWG is reported in a dialog.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Application app = uiapp.Application;
            Document doc = uidoc.Document;

            JALREZO_Util.JALREZO_Initialize(app, doc);

            // Excel is driven through COM interop; the workbook opened below stays open for the
            // whole loop and is closed, with the application quit, at the end.
            Excel.Application xlApp = null;
            Excel.Workbook xlWorkBook = null;
            Excel.Worksheet xlSheet = null;
            
            // masterpath holds the generated .rfa files and junctionPath the .dwg drawings, both
            // named by the value in column 47.
            string masterpath = "C:\\JALREZO_Brightline\\REVIT\\families\\";
            string junctionPath = "C:\\JALREZO_Brightline\\REVIT\\blocks\\";
            string templatepath = "";
            string busbarKind;

            xlApp = new Excel.Application();
            xlWorkBook = xlApp.Workbooks.Open("c:\\JALREZO_Brightline\\REVIT\\xchange.xlsx");

            xlSheet = (Excel.Worksheet)xlWorkBook.Worksheets["Xchange"];
            Excel.Range range = xlSheet.UsedRange;

            bool firstTime = false;
            bool exist = false;

            // Both arrays are used from index 1 upward, matching the loop in CreateFamily.
            // Resizing to 40 leaves room beyond the largest count, 31. Entries left over from an
            // earlier row stay in place but are ignored, because paramCount limits how many are
            // used.
            string[] paramNames = {""};
            string[] parameters = {""};

            Array.Resize(ref paramNames, 40);
            Array.Resize(ref parameters, 40);

            double dimX =0, dimY =0, dimZ =0;
            int rotX = 0, rotY = 0, rotZ = 0, paramCount = 0;
            string modulCode ="", templateName ="", familyFile ="", junctionFile ="", busbarComplete ="";
            FamilySymbol revitType = null;
            // One Transaction object serves every row; each Start is matched by a Commit before
            // the next Start.
            Transaction tr = new Transaction(doc);

            // Row 1 holds the headers, so data starts at row 2. Column 1 must have at least seven
            // characters for the prefix checks; a row with it empty is skipped.
            for (int xRow = 2; xRow <= range.Rows.Count; xRow++)
            {
                modulCode = (string)(range.Cells[xRow,1] as Excel.Range).Value;
                if (modulCode == null) continue;
                // Rows whose code starts with JALREZO get 31 parameters. Values meant as text are
                // wrapped in double quotes because CreateFamily writes them as formulas, where
                // text has to be a quoted literal. Dimensions and current go unquoted as numeric
                // formulas.
                if (modulCode.Substring(0,7) == "JALREZO")
                {
                    paramNames[1] = "Reference";
                    parameters[1] = "\"" + Convert.ToString((range.Cells[xRow,2] as Excel.Range).Value) + "\"";
                    paramNames[2] = "Material";
                    parameters[2] = "\"" + Convert.ToString((range.Cells[xRow,14] as Excel.Range).Value) + "\"";
                    paramNames[3] = "A";
                    parameters[3] = Convert.ToString((range.Cells[xRow,5] as Excel.Range).Value);
                    paramNames[4] = "B";
                    parameters[4] = Convert.ToString((range.Cells[xRow,6] as Excel.Range).Value);
                    paramNames[5] = "C";
                    parameters[5] = Convert.ToString((range.Cells[xRow,7] as Excel.Range).Value);
                    paramNames[6] = "U";
                    parameters[6] = Convert.ToString((range.Cells[xRow,8] as Excel.Range).Value);
                    paramNames[7] = "Total Length";
                    parameters[7] = Convert.ToString((range.Cells[xRow,9] as Excel.Range).Value);
                    paramNames[8] = "Nominal Current";
                    parameters[8] = Convert.ToString((range.Cells[xRow,13] as Excel.Range).Value);
                    paramNames[9] = "Product Description";
                    parameters[9] = "\"" + Convert.ToString((range.Cells[xRow,4] as Excel.Range).Value) + "\"";
                    paramNames[10] = "Product name";
                    parameters[10] = "\"" + Convert.ToString((range.Cells[xRow,10] as Excel.Range).Value) + "\"";
                    paramNames[11] = "Version";
                    parameters[11] = "\"" + Convert.ToString((range.Cells[xRow,11] as Excel.Range).Value) + "\"";
                    paramNames[12] = "Device Application";
                    parameters[12] = "\"" + Convert.ToString((range.Cells[xRow,12] as Excel.Range).Value) + "\"";
                    paramNames[13] = "Weight";
                    // Weight and the voltage-drop and loss values after it are formatted with four
                    // decimals and any comma is replaced by a dot, so a comma-decimal culture
                    // still yields a formula number, e.g. 12.5 becomes 12,5000 there and ends as
                    // 12.5000. The cell has to hold a number for this format call.
                    parameters[13] = (range.Cells[xRow,17] as Excel.Range).Value.ToString("0.0000").Replace(",", ".");
                    paramNames[14] = "Voltage Drop (k cosphi 1.0)";
                    parameters[14] = (range.Cells[xRow,18] as Excel.Range).Value.ToString("0.0000").Replace(",", ".");
                    paramNames[15] = "Voltage Drop (k cosphi 0.9)";
                    parameters[15] = (range.Cells[xRow,19] as Excel.Range).Value.ToString("0.0000").Replace(",", ".");
                    paramNames[16] = "Voltage Drop (k cosphi 0.8)";
                    parameters[16] = (range.Cells[xRow,20] as Excel.Range).Value.ToString("0.0000").Replace(",", ".");
                    paramNames[17] = "Voltage Drop (k cosphi 0.7)";
                    parameters[17] = (range.Cells[xRow,21] as Excel.Range).Value.ToString("0.0000").Replace(",", ".");
                    paramNames[18] = "Losses";
                    parameters[18] = (range.Cells[xRow,22] as Excel.Range).Value.ToString("0.0000").Replace(",", ".");
                    paramNames[19] = "Standards";
                    parameters[19] = "\"" + Convert.ToString((range.Cells[xRow,24] as Excel.Range).Value) + "\"";
                    paramNames[20] = "Overall Busbar Dimension";
                    parameters[20] = "\"" + Convert.ToString((range.Cells[xRow,15] as Excel.Range).Value) + "\"";
                    paramNames[21] = "Overall Junction Dimension";
                    parameters[21] = "\"" + Convert.ToString((range.Cells[xRow,16] as Excel.Range).Value) + "\"";
                    paramNames[22] = "Mounting Mode";
                    parameters[22] = "\"" + Convert.ToString((range.Cells[xRow,27] as Excel.Range).Value) + "\"";
                    paramNames[23] = "Color";
                    parameters[23] = "\"" + Convert.ToString((range.Cells[xRow,28] as Excel.Range).Value) + "\"";
                    paramNames[24] = "Rated Operational Voltage";
                    parameters[24] = "\"" + Convert.ToString((range.Cells[xRow,30] as Excel.Range).Value) + "\"";
                    paramNames[25] = "Rated Insulation Voltage";
                    parameters[25] = "\"" + Convert.ToString((range.Cells[xRow,31] as Excel.Range).Value) + "\"";
                    paramNames[26] = "Frequency";
                    parameters[26] = "\"" + Convert.ToString((range.Cells[xRow,23] as Excel.Range).Value) + "\"";
                    paramNames[27] = "Rated Impulse Withstand Voltage";
                    parameters[27] = "\"" + Convert.ToString((range.Cells[xRow,32] as Excel.Range).Value) + "\"";
                    paramNames[28] = "Rated Short-time Withstand Current";
                    parameters[28] = "\"" + Convert.ToString((range.Cells[xRow,33] as Excel.Range).Value) + "\"";
                    paramNames[29] = "Rated Peak Withstand Current";
                    parameters[29] = "\"" + Convert.ToString((range.Cells[xRow,34] as Excel.Range).Value) + "\"";
                    paramNames[30] = "IP degree of protection";
                    parameters[30] = "\"" + Convert.ToString((range.Cells[xRow,25] as Excel.Range).Value) + "\"";
                    paramNames[31] = "IK degree of protection";
                    parameters[31] = "\"" + Convert.ToString((range.Cells[xRow,26] as Excel.Range).Value) + "\"";
                    // CreateFamily turns Z_generic into the .rft template path.
                    templateName = "Z_generic";
                    paramCount = 31;
                }
                else
                {
                    // Other rows carry only Reference, Quantity and Product Description; for GEN
                    // rows, Quantity at index 2 is also the number of instances placed.
                    paramNames[1] = "Reference";
                    parameters[1] = "\"" + Convert.ToString((range.Cells[xRow,2] as Excel.Range).Value) + "\"";
                    paramNames[2] = "Quantity";
                    parameters[2] = Convert.ToString((range.Cells[xRow,3] as Excel.Range).Value);
                    paramNames[3] = "Product Description";
                    parameters[3] = "\"" + Convert.ToString((range.Cells[xRow,4] as Excel.Range).Value) + "\"";

                    // Codes starting with ACC use Z_generic_acc and all others use Z_GEN_acc; for
                    // GEN rows this name is also what the lookup of placed instances compares
                    // against.
                    if ((modulCode.Substring(0,3) == "ACC"))
                    {  templateName = "Z_generic_acc";  }
                    else
                    {  templateName = "Z_GEN_acc";  }
                    paramCount = 3;
                }
                
                bool generated = false;
                // GEN rows place copies of the prebuilt Z_GEN_acc family instead of generating
                // one, and skip the rotation, DWG and label steps further down.
                if (modulCode.Substring(0,3) == "GEN")
                {
                    templatepath = "C:\\JALREZO_Brightline\\REVIT\\templates\\Z_GEN_acc.rfa";
                    tr.Start("new generic");
                    // WarningSwallower becomes the failures preprocessor of tr for this
                    // transaction, and failures are cleared after a rollback.
                    WarningSwallower warnSwallow = new WarningSwallower();
                    FailureHandlingOptions options = tr.GetFailureHandlingOptions();
                    options.SetClearAfterRollback(true);
                    options.SetFailuresPreprocessor(warnSwallow);
                    tr.SetFailureHandlingOptions(options);

                    bool loaded = false;
                    // Columns 40, 42 and 41 give X, Y and Z in millimetres; dividing by 304.8
                    // converts them to feet, Revit's internal length unit, e.g. 1524 mm becomes 5
                    // ft. Note that column 42 feeds Y and column 41 feeds Z.
                    dimX = (double)(range.Cells[xRow,40] as Excel.Range).Value / 304.8;
                    dimY = (double)(range.Cells[xRow,42] as Excel.Range).Value / 304.8;
                    dimZ = (double)(range.Cells[xRow,41] as Excel.Range).Value / 304.8;

                    // firstTime stays false until a LoadFamily call returns no family. Until then
                    // every GEN row tries the load again; after that, rows go straight to the
                    // lookup of placed instances.
                    if (!firstTime)
                    {
                        Family family;
                        doc.LoadFamily(templatepath, out family);
                        if (family != null)
                        {
                            // Each type of the loaded family is activated so it can be placed;
                            // revitType ends up holding the last one, and every instance uses it.
                            foreach (ElementId sid in family.GetFamilySymbolIds())
                            {
                                revitType = doc.GetElement(sid) as FamilySymbol;
                                revitType.Activate();
                            }
                            XYZ origin = new XYZ (dimX, dimY, dimZ);
                            // parameters[2] is the Quantity text from column 3, so int.Parse needs
                            // an integer string there, e.g. 3 places three instances at the same
                            // origin and 0 places none.
                            for (int jRow = 1; jRow <= int.Parse(parameters[2]); jRow++)
                            {
                                var busbarInst = doc.Create.NewFamilyInstance(origin, revitType, StructuralType.NonStructural);
                                // Reference and Product Description are set from the raw cell text
                                // in columns 2 and 4, not from the quoted strings built for
                                // formulas.
                                Parameter mkpar = busbarInst.LookupParameter(paramNames[1]); mkpar.Set((string)(range.Cells[xRow,2] as Excel.Range).Value);
                                Parameter dcpar = busbarInst.LookupParameter(paramNames[3]); dcpar.Set((string)(range.Cells[xRow,4] as Excel.Range).Value);
                            }

                            loaded = true;
                        }
                        else
                        { firstTime = true; }
                    }

                    // Runs whenever this row did not load the family itself. The type is taken
                    // from the first placed FamilyInstance whose Name equals templateName, and if
                    // there is none, nothing is placed for the row.
                    if (!loaded || firstTime)
                    {
                        FilteredElementCollector collector = new FilteredElementCollector(doc);
                        ICollection<Element> collection = collector.OfClass(typeof(FamilyInstance)).ToElements();
                        foreach (Element e in collection)
                        {
                            if (e.Name == templateName)
                            {
                                revitType = ((FamilyInstance)e).Symbol;
                                XYZ origin = new XYZ (dimX, dimY, dimZ);
                                for (int jRow = 1; jRow <= int.Parse(parameters[2]); jRow++)
                                {
                                    var busbarInst = doc.Create.NewFamilyInstance(origin, revitType, StructuralType.NonStructural);
                                    Parameter mkpar = busbarInst.LookupParameter(paramNames[1]); mkpar.Set((string)(range.Cells[xRow,2] as Excel.Range).Value);
                                    Parameter dcpar = busbarInst.LookupParameter(paramNames[3]); dcpar.Set((string)(range.Cells[xRow,4] as Excel.Range).Value);
                                }
                                break;
                            }
                        }
                    }
                    // The commit covers the load and all placements of this GEN row; setting
                    // generated keeps the row out of the path below.
                    tr.Commit();
                    generated = true;
                }

                if (!generated)
                {
                    // Rotations in columns 43 to 45 are whole degrees passed to RotateInstance.
                    // Column 46 chooses between generating the family (0) and copying an existing
                    // instance (any other value).
                    dimX = (double)(range.Cells[xRow,40] as Excel.Range).Value / 304.8;
                    dimY = (double)(range.Cells[xRow,42] as Excel.Range).Value / 304.8;
                    dimZ = (double)(range.Cells[xRow,41] as Excel.Range).Value / 304.8;
                    rotX = (int)(range.Cells[xRow,43] as Excel.Range).Value;
                    rotY = (int)(range.Cells[xRow,44] as Excel.Range).Value;
                    rotZ = (int)(range.Cells[xRow,45] as Excel.Range).Value;
                    if ((int)(range.Cells[xRow,46] as Excel.Range).Value == 0) { exist = false;}
                    else { exist = true;}

                    // Column 47 names both the family file and the junction drawing, and column 48
                    // is the text written into JALREZO_LABEL.
                    busbarKind = (string)(range.Cells[xRow,47] as Excel.Range).Value;
                    busbarComplete = (string)(range.Cells[xRow,48] as Excel.Range).Value;

                    // A column 47 value K gives K.rfa under masterpath and K.dwg under
                    // junctionPath.
                    familyFile = masterpath + busbarKind + ".rfa";
                    junctionFile = junctionPath + busbarKind + ".dwg";

                    // Both the generate and the copy paths require the junction DWG to exist,
                    // though only the generate path imports it.
                    if (System.IO.File.Exists(junctionFile))
                    {
                        if (!exist)
                        {
                            // JALREZO_PurgeFamily is called with busbarKind before a file of that
                            // name is rebuilt and loaded.
                            JALREZO_Util.JALREZO_PurgeFamily(doc, busbarKind);
                            // CreateFamily writes the .rfa from the template and receives only the
                            // first paramCount entries of paramNames and parameters. It runs
                            // outside a transaction because it works on its own family document.
                            CreateFamily(app, doc, familyFile, templateName, junctionFile, paramNames, parameters, paramCount);

                            // Loading, placement, rotation and labelling share one transaction; if
                            // LoadFamily gives no family, the transaction commits with no instance
                            // placed.
                            tr.Start("new instance");
                            Family family;
                            doc.LoadFamily(familyFile, out family);
                            if (family != null)
                            {
                                foreach (ElementId sid in family.GetFamilySymbolIds())
                                {
                                    revitType = doc.GetElement(sid) as FamilySymbol;
                                    revitType.Activate();
                                }
                                XYZ origin = new XYZ (dimX, dimY, dimZ);
                                var familyInstance = doc.Create.NewFamilyInstance(origin, revitType, StructuralType.NonStructural);
                                // The instance is rotated about axes through its own insertion
                                // point, using the same coordinates it was placed at.
                                RotateInstance(doc, familyInstance, dimX, dimY, dimZ, rotX, rotY, rotZ);
                                // LookupParameter returns null when no parameter has that name, so
                                // the family needs a JALREZO_LABEL parameter; it receives the
                                // column 48 text.
                                Parameter r_lbl = familyInstance.LookupParameter("JALREZO_LABEL"); r_lbl.Set(busbarComplete);
                            }
                            tr.Commit();
                        }
                        else
                        {
                            // For rows marked as existing, the type comes from the first placed
                            // FamilyInstance whose Name equals busbarKind; without a match the row
                            // places nothing and shows no message.
                            FilteredElementCollector collector = new FilteredElementCollector(doc);
                            ICollection<Element> collection = collector.OfClass(typeof(FamilyInstance)).ToElements();
                            foreach (Element e in collection)
                            {
                                if (e.Name == busbarKind)
                                {
                                    revitType = ((FamilyInstance)e).Symbol;

                                    // The transaction starts only once a match is found, so no
                                    // transaction is opened when nothing matches.
                                    tr.Start("dupli instance");
                                    XYZ origin = new XYZ (dimX, dimY, dimZ);
                                    var familyInstance = doc.Create.NewFamilyInstance(origin, revitType, StructuralType.NonStructural);
                                    RotateInstance(doc, familyInstance, dimX, dimY, dimZ, rotX, rotY, rotZ);

                                    Parameter r_lbl = familyInstance.LookupParameter("JALREZO_LABEL"); r_lbl.Set(busbarComplete);

                                    tr.Commit();
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The dialog title comes from the ID_ERR_E05 message and its body is the
                        // missing DWG path; the loop then moves to the next row.
                        TaskDialog.Show (JALREZO_Util.GetMessage("ID_ERR_E05"), junctionFile);
                    }
                }
            }

            // Passing Type.Missing for every argument leaves Close to its defaults; Quit then
            // closes the Excel application opened above.
            xlWorkBook.Close(Type.Missing, Type.Missing, Type.Missing);
            xlApp.Quit();

            return Result.Succeeded;
        }               //end of command
    }                   //end of class
}
