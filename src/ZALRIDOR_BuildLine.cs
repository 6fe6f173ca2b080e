/*
 * Runs a Revit command that reads rows from an Excel workbook and places family instances in the
 * active document, one row at a time, starting at the second row of the used range. Each row's
 * family name selects a parameter set and a template. Rows whose name starts with GEN load a fixed
 * generic family and place a given quantity of copies. Other rows either create a family from a
 * matching DWG block through CreateFamily or copy an existing instance, and then position and turn
 * the new instance with RotateInstance. One transaction object is started and committed around
 * each row's changes, and the symbol and the error flag carry over from row to row. Excel is
 * closed and quit after the last row.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;


namespace LorroRel
{
    public partial class ZALRIDOR_BuildLine : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(
          ExternalCommandData commandData,
          ref string message,
          Autodesk.Revit.DB.ElementSet elements)
        {
            //get the context
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Autodesk.Revit.DB.Document doc = uidoc.Document;

            //variables
            JALREZO_Util.JALREZO_Initialize(app, doc);

            // Excel is driven through COM interop; the workbook, sheet name and folders below are
            // fixed, so the command depends on that layout being present on the machine.
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            Microsoft.Office.Interop.Excel.Workbook xlBook = null;
            Microsoft.Office.Interop.Excel.Worksheet xlSheet = null;

            //paths definition
            string workfolder = "C:\\ZALRIDOR\\REVIT\\families\\";
            string blockfolder = "C:\\ZALRIDOR\\REVIT\\blocks\\";
            string templatefamily = "";

            //get data from Excel sheet
            xlApp = new Microsoft.Office.Interop.Excel.Application();
            xlBook = xlApp.Workbooks.Open("c:\\ZALRIDOR\\REVIT\\xchange.xlsx");
            xlSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlBook.Worksheets["Xchange"];
            Microsoft.Office.Interop.Excel.Range rng = xlSheet.UsedRange;

            bool ErrorBlock = false;
            bool exist = false;
            // Both arrays are grown to 40 entries and filled from index 1, so slot 0 stays unused
            // to match CreateFamily's 1-based loop. They are reused across rows, so entries above
            // the current ParamCount can keep values from an earlier row, but only slots
            // 1..ParamCount are passed on.
            string[] paramNames = { "" };
            string[] parameters = { "" };
            Array.Resize(ref paramNames, 40);
            Array.Resize(ref parameters, 40);

            double X = 0; double Y = 0; double Z = 0;
            int RotX = 0; int RotY = 0; int RotZ = 0; int ParamCount = 0;

            string FamilyName = "";
            string TemplateName = "";
            string ProductType = "";
            string nameblock = "";
            string instancename = "";

            // Holds the last symbol activated or found, and keeps its value into later rows; the
            // GEN fallback and the duplicate path overwrite it from the matched instance.
            Autodesk.Revit.DB.FamilySymbol symbol = null;


            // One Transaction object is reused: each branch starts it, makes its changes and
            // commits before the next row. It is not open during CreateFamily, which edits a
            // separate family document.
            Autodesk.Revit.DB.Transaction tg = new Autodesk.Revit.DB.Transaction(doc);
            //Step1: create line per line if any family set to be recalled by script.
            for (int i = 2; i <= rng.Rows.Count; i++)
            {
                FamilyName = (string)rng.Cells[i, 1].Value;
                // The first seven characters of column 1 choose the setup, so every family name
                // must be at least seven characters long; a row with none names no product.
                if (FamilyName == null) continue;
                // JALREZO rows map 31 parameters to fixed worksheet columns. Text values are
                // wrapped in double quotes because they become Revit formulas, where text must be
                // quoted, while dimension columns go in unquoted.
                if (FamilyName.Substring(0, 7) == "JALREZO")
                {
                    paramNames[1] = "Reference";
                    parameters[1] = "\"" + Convert.ToString(rng.Cells[i, 2].Value) + "\"";
                    paramNames[2] = "Material";
                    parameters[2] = "\"" + Convert.ToString(rng.Cells[i, 14].Value) + "\"";
                    paramNames[3] = "A";
                    parameters[3] = Convert.ToString(rng.Cells[i, 5].Value);
                    paramNames[4] = "B";
                    parameters[4] = Convert.ToString(rng.Cells[i, 6].Value);
                    paramNames[5] = "C";
                    parameters[5] = Convert.ToString(rng.Cells[i, 7].Value);
                    paramNames[6] = "U";
                    parameters[6] = Convert.ToString(rng.Cells[i, 8].Value);
                    paramNames[7] = "Total Length";
                    parameters[7] = Convert.ToString(rng.Cells[i, 9].Value);
                    paramNames[8] = "Nominal Current";
                    parameters[8] = Convert.ToString(rng.Cells[i, 13].Value);
                    paramNames[9] = "Product Description";
                    parameters[9] = "\"" + Convert.ToString(rng.Cells[i, 4].Value) + "\"";
                    paramNames[10] = "Product name";
                    parameters[10] = "\"" + Convert.ToString(rng.Cells[i, 10].Value) + "\"";
                    paramNames[11] = "Version";
                    parameters[11] = "\"" + Convert.ToString(rng.Cells[i, 11].Value) + "\"";
                    paramNames[12] = "Device Application";
                    parameters[12] = "\"" + Convert.ToString(rng.Cells[i, 12].Value) + "\"";
                    paramNames[13] = "Weight";
                    // Numeric columns are formatted to four decimals and any comma is replaced
                    // with a dot, so the formula still parses under a decimal-comma culture; e.g.
                    // 12.5 gives "12,5000" there and becomes "12.5000".
                    parameters[13] = rng.Cells[i, 17].Value.ToString("0.0000").Replace(",", ".");
                    paramNames[14] = "Voltage Drop (k cosphi 1.0)";
                    parameters[14] = rng.Cells[i, 18].Value.ToString("0.0000").Replace(",", ".");
                    paramNames[15] = "Voltage Drop (k cosphi 0.9)";
                    parameters[15] = rng.Cells[i, 19].Value.ToString("0.0000").Replace(",", ".");
                    paramNames[16] = "Voltage Drop (k cosphi 0.8)";
                    parameters[16] = rng.Cells[i, 20].Value.ToString("0.0000").Replace(",", ".");
                    paramNames[17] = "Voltage Drop (k cosphi 0.7)";
                    parameters[17] = rng.Cells[i, 21].Value.ToString("0.0000").Replace(",", ".");
                    paramNames[18] = "Losses";
                    parameters[18] = rng.Cells[i, 22].Value.ToString("0.0000").Replace(",", ".");
                    paramNames[19] = "Standards";
                    parameters[19] = "\"" + Convert.ToString(rng.Cells[i, 24].Value) + "\"";
                    paramNames[20] = "Overall Busbar Dimension";
                    parameters[20] = "\"" + Convert.ToString(rng.Cells[i, 15].Value) + "\"";
                    paramNames[21] = "Overall Junction Dimension";
                    parameters[21] = "\"" + Convert.ToString(rng.Cells[i, 16].Value) + "\"";
                    paramNames[22] = "Mounting Mode";
                    parameters[22] = "\"" + Convert.ToString(rng.Cells[i, 27].Value) + "\"";
                    paramNames[23] = "Color";
                    parameters[23] = "\"" + Convert.ToString(rng.Cells[i, 28].Value) + "\"";
                    paramNames[24] = "Rated Operational Voltage";
                    parameters[24] = "\"" + Convert.ToString(rng.Cells[i, 30].Value) + "\"";
                    paramNames[25] = "Rated Insulation Voltage";
                    parameters[25] = "\"" + Convert.ToString(rng.Cells[i, 31].Value) + "\"";
                    paramNames[26] = "Frequency";
                    parameters[26] = "\"" + Convert.ToString(rng.Cells[i, 23].Value) + "\"";
                    paramNames[27] = "Rated Impulse Withstand Voltage";
                    parameters[27] = "\"" + Convert.ToString(rng.Cells[i, 32].Value) + "\"";
                    paramNames[28] = "Rated Short-time Withstand Current";
                    parameters[28] = "\"" + Convert.ToString(rng.Cells[i, 33].Value) + "\"";
                    paramNames[29] = "Rated Peak Withstand Current";
                    parameters[29] = "\"" + Convert.ToString(rng.Cells[i, 34].Value) + "\"";
                    paramNames[30] = "IP degree of protection";
                    parameters[30] = "\"" + Convert.ToString(rng.Cells[i, 25].Value) + "\"";
                    paramNames[31] = "IK degree of protection";
                    parameters[31] = "\"" + Convert.ToString(rng.Cells[i, 26].Value) + "\"";

                    // Every JALREZO row uses the Z_generic template for the family that
                    // CreateFamily builds.
                    TemplateName = "Z_generic";
                    ParamCount = 31;


                }
                else
                {
                    paramNames[1] = "Reference";
                    parameters[1] = "\"" + Convert.ToString(rng.Cells[i, 2].Value) + "\"";
                    paramNames[2] = "Quantity";
                    // For non-JALREZO rows, slot 2 holds the quantity, which the GEN branch parses as
                    // an integer to decide how many copies to place.
                    parameters[2] = Convert.ToString(rng.Cells[i, 3].Value);
                    paramNames[3] = "Product Description";
                    parameters[3] = "\"" + Convert.ToString(rng.Cells[i, 4].Value) + "\"";

                    // Names starting with ACC use Z_generic_acc. Every other non-JALREZO name, GEN
                    // ones included, uses Z_GEN_acc, which is also the name the GEN fallback
                    // searches for.
                    if (FamilyName.Substring(0, 3) == "ACC")
                    { TemplateName = "Z_generic_acc"; }
                    else
                    { TemplateName = "Z_GEN_acc";  }

                    ParamCount = 3;


                }

                //create families (doing apart for generic, as different setup, gen loading /creation)
                bool isDone = false;

                // GEN rows skip the DWG step: they load a fixed family file and place copies
                // directly, and isDone keeps them out of the block path below.
                if (FamilyName.Substring(0, 3) == "GEN")
                {
                    templatefamily = "C:\\ZALRIDOR\\REVIT\\templates\\Z_GEN_acc.rfa";
                    tg.Start("new generic");

                    //set management of name warning if exist 
                    WarningSwallower swallower = new WarningSwallower();
                    Autodesk.Revit.DB.FailureHandlingOptions failOptions = tg.GetFailureHandlingOptions();
                    failOptions.SetClearAfterRollback(true);
                    failOptions.SetFailuresPreprocessor(swallower);
                    tg.SetFailureHandlingOptions(failOptions);


                    bool newgeneric = false;
                    // Coordinates come from columns 40, 42 and 41 for X, Y and Z, and are divided
                    // by 304.8, the millimetres in a foot, to get Revit's internal feet; e.g. 3048
                    // gives 10.
                    X = (double)rng.Cells[i, 40].Value / 304.8;
                    Y = (double)rng.Cells[i, 42].Value / 304.8;
                    Z = (double)rng.Cells[i, 41].Value / 304.8;
                   
                    // Once a load has failed, ErrorBlock stays true for all later rows, so later
                    // GEN rows go straight to copying an existing instance.
                    if (!ErrorBlock)
                    {
                        Autodesk.Revit.DB.Family BlockFamily = null;
                        // BlockFamily comes back null when nothing is loaded, for example when a
                        // family of that name is already in the document, which sends this row to
                        // the fallback below.
                        doc.LoadFamily((templatefamily), out BlockFamily);

                        if (BlockFamily != null)
                        {
                            // Each type of the loaded family is activated so it can be placed;
                            // symbol ends as the last one listed.
                            foreach (Autodesk.Revit.DB.ElementId id in BlockFamily.GetFamilySymbolIds())
                            {
                                symbol = doc.GetElement(id) as Autodesk.Revit.DB.FamilySymbol;
                                symbol.Activate();


                            }
                            Autodesk.Revit.DB.XYZ xyz = new Autodesk.Revit.DB.XYZ(X, Y, Z);
                            // The quantity text from column 3 is parsed as an integer, and a
                            // quantity of 0 places nothing. Reference and Product Description are
                            // set from the raw cell text, not from the quoted formula strings.
                            for (int qty = 1; qty <= int.Parse(parameters[2]); qty++)
                            {

                                Autodesk.Revit.DB.FamilyInstance fi = doc.Create.NewFamilyInstance(xyz, symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                                Autodesk.Revit.DB.Parameter parameter1 = fi.LookupParameter(paramNames[1]);
                                parameter1.Set((string)rng.Cells[i, 2].Value);

                                Autodesk.Revit.DB.Parameter parameter2 = fi.LookupParameter(paramNames[3]);
                                parameter2.Set((string)rng.Cells[i, 4].Value);


                            }

                            newgeneric = true;
                        }
                        else
                        {
                            ErrorBlock = true;
                        }


                    }

                    // Fallback when no family was loaded: the first instance whose Name equals
                    // TemplateName lends its type and the same quantity is placed. If none
                    // matches, the row places nothing.
                    if (!(newgeneric) | ErrorBlock)
                    {

                        foreach (Autodesk.Revit.DB.FamilyInstance fi in new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.FamilyInstance)))
                        {
                            if (fi.Name == TemplateName)
                            {
                                symbol = fi.Symbol;

                                Autodesk.Revit.DB.XYZ xyz = new Autodesk.Revit.DB.XYZ(X, Y, Z);
                                for (int qty = 1; qty <= int.Parse(parameters[2]); qty++)
                                {

                                    Autodesk.Revit.DB.FamilyInstance fi2 = doc.Create.NewFamilyInstance(xyz, symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                                    Autodesk.Revit.DB.Parameter parameter1 = fi2.LookupParameter(paramNames[1]);
                                    parameter1.Set((string)rng.Cells[i, 2].Value);
                                    Autodesk.Revit.DB.Parameter parameter2 = fi2.LookupParameter(paramNames[3]);
                                    parameter2.Set((string)rng.Cells[i, 4].Value);


                                }

                                break;
                            }
                        }

                    }
                    // Committed whichever path ran, even when no instance was created.
                    tg.Commit();
                    isDone = true;

                }

                if (!isDone)
                {
                    // Non-GEN rows also read whole-degree rotations from columns 43 to 45, an
                    // existence flag from 46 (0 means build the family anew), the product type
                    // from 47 and the instance label from 48.
                    X = (double)rng.Cells[i, 40].Value / 304.8;
                    Y = (double)rng.Cells[i, 42].Value / 304.8;
                    Z = (double)rng.Cells[i, 41].Value / 304.8;
                    RotX = (int)rng.Cells[i, 43].Value;
                    RotY = (int)rng.Cells[i, 44].Value;
                    RotZ = (int)rng.Cells[i, 45].Value;
                    if ((int)rng.Cells[i, 46].Value == 0)
                    { exist = false; }
                    else
                    { exist = true; }

                    ProductType = (string)rng.Cells[i, 47].Value;
                    instancename = (string)rng.Cells[i, 48].Value;

                    // The product type names both the DWG block to import and the .rfa file that
                    // CreateFamily writes; e.g. type ABC pairs ABC.dwg in the blocks folder with
                    // ABC.rfa in the families folder.
                    templatefamily = workfolder + ProductType + ".rfa";
                    nameblock = blockfolder + ProductType + ".dwg";
                    if (System.IO.File.Exists(nameblock) == true)
                    {
                        if (exist == false)
                        {
                            // JALREZO_Util.JALREZO_PurgeFamily is called with the product type
                            // before the family is rebuilt and loaded again from the same path.
                            JALREZO_Util.JALREZO_PurgeFamily(doc, ProductType);
                            // CreateFamily runs outside tg because it works in its own family
                            // document, which it saves and closes; only the load and the placement
                            // below need the project transaction.
                            CreateFamily(app, doc, templatefamily, TemplateName, nameblock, paramNames, parameters, ParamCount);

                            tg.Start("new instance");

                            Autodesk.Revit.DB.Family BlockFamily = null;
                            doc.LoadFamily((templatefamily), out BlockFamily);

                            if (BlockFamily != null)
                            {
                                foreach (Autodesk.Revit.DB.ElementId id in BlockFamily.GetFamilySymbolIds())
                                {
                                    symbol = doc.GetElement(id) as Autodesk.Revit.DB.FamilySymbol;
                                    symbol.Activate();


                                }
                                Autodesk.Revit.DB.XYZ xyz = new Autodesk.Revit.DB.XYZ(X, Y, Z);
                                Autodesk.Revit.DB.FamilyInstance fi = doc.Create.NewFamilyInstance(xyz, symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                                // The instance is placed at the same point the rotations pivot on,
                                // so it turns in place.
                                RotateInstance(doc, fi, X, Y, Z, RotX, RotY, RotZ);

                                // The family must provide a JALREZO_LABEL parameter, which
                                // receives the label from column 48.
                                fi.LookupParameter("JALREZO_LABEL").Set(instancename);
                            }



                            tg.Commit();

                        }
                        else
                        {
                            // When the exist flag is set, the first instance whose Name equals the
                            // product type supplies the type. One copy is placed, turned and
                            // labelled in its own transaction, and then the loop stops; with no
                            // match, nothing is placed and no transaction is started.
                            foreach (Autodesk.Revit.DB.FamilyInstance fi in new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.FamilyInstance)))

                            {
                                if (fi.Name == ProductType)
                                {
                                    symbol = fi.Symbol;
                                    tg.Start("dupli instance");

                                    Autodesk.Revit.DB.XYZ xyz = new Autodesk.Revit.DB.XYZ(X, Y, Z);
                                    Autodesk.Revit.DB.FamilyInstance fi2 = doc.Create.NewFamilyInstance(xyz, symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                                    RotateInstance(doc, fi2, X, Y, Z, RotX, RotY, RotZ);

                                    fi2.LookupParameter("JALREZO_LABEL").Set(instancename);

                                    tg.Commit();

                                    break;
                                }
                            }

                        }
                    }
                    else
                    {
                        // A missing DWG only shows a dialog with its path; the row places nothing
                        // and the loop moves on.
                        Autodesk.Revit.UI.TaskDialog.Show(JALREZO_Util.GetMessage("ID_ERR_E05"), nameblock);
                    }

                }


            }
            // The command reports success whatever happened in the rows.
            xlBook.Close();
            xlApp.Quit();
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }    
}
