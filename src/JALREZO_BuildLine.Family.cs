/*
 * Builds and places content for the command. CreateFamily opens an .rft template as a new family
 * document and finds its first floor plan view through GetView. It imports a DWG into that view,
 * writes formulas for named family parameters, then saves the result as an .rfa file and closes
 * it. RotateInstance turns a placed family instance about axes through a given point, taking
 * whole-degree angles for each axis. CreateFamily runs its own transaction on the family document,
 * while RotateInstance changes the project document and so is called inside a transaction that is
 * already open there.
 */
namespace LorroRel
{
    using System;
    using System.IO;

    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.Attributes;

    using System.Windows.Forms;

#pragma warning disable CS1591

    [Transaction(TransactionMode.Manual)]
    public partial class JALREZO_BuildLine : IExternalCommand
    {

        /// <summary>
        /// Returns the first view of type FloorPlan in collector order, or null when the document
        /// has none; CreateFamily passes it as the view the DWG is imported into.
        /// </summary>
        public Autodesk.Revit.DB.View GetView(Autodesk.Revit.DB.Document doc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(Autodesk.Revit.DB.View));
            Autodesk.Revit.DB.View myView = null;
            foreach (Autodesk.Revit.DB.View v in collector)
            {
                if (v.ViewType == ViewType.FloorPlan)
                {
                    myView = v;
                    break;
                }

            }
            return myView;
        }

        /// <summary>
        /// sParam and sFormula are read from index 1 through nCount inclusive, so they need at
        /// least nCount + 1 entries and index 0 is ignored. Each name is looked up among the
        /// template's family parameters. Returns true once the family has been saved and closed;
        /// failures in the API calls surface as exceptions instead.
        /// </summary>
        public bool CreateFamily(
        Autodesk.Revit.ApplicationServices.Application app, Document doc, string fileNameToSave,
        string templateName, string DWGFullname,
        string[] sParam, string[] sFormula, int nCount)
        {
            // Any file already at the target path is deleted first, so SaveAs below writes to a
            // path with no file on it.
            if (File.Exists(fileNameToSave))
            {
                File.Delete(fileNameToSave);
            }
            // Create the path to the template file
            string sTemplateFile
            = @"C:\JALREZO_Zucchini\REVIT\templates\";

            // The template is the given name plus .rft inside the fixed templates folder, e.g.
            // templateName Z_generic becomes Z_generic.rft there.
            string strTemplateDrafting
            = Path.Combine(sTemplateFile, templateName + ".rft");

            DWGImportOptions import = new DWGImportOptions();
            //create new preview generic model family document
            Document famDoc = app.NewFamilyDocument(strTemplateDrafting);
            FamilyParameter fp = null;

            // The view comes from the new family document, not from the project document doc,
            // because the import goes into the family.
            var drafting_view = GetView(famDoc);
            using (Transaction transaction = new Transaction(famDoc))
            {
                transaction.Start("temp family");

                //Create an instance of the predefined error handling class
                WarningSwallower warningHandler = new WarningSwallower();
                // The options are changed on the object returned here and only take effect once
                // written back with SetFailureHandlingOptions.
                FailureHandlingOptions failureOptions = transaction.GetFailureHandlingOptions();
                failureOptions.SetClearAfterRollback(true);
                failureOptions.SetFailuresPreprocessor(warningHandler);
                transaction.SetFailureHandlingOptions(failureOptions);

                // import file into family and get import instance
                import.Unit = ImportUnit.Meter;

                // lId receives the id of the created import instance; nothing here reads it
                // afterwards.
                ElementId lId = null;
                // scale wants to be meters
                famDoc.Import(DWGFullname, import, drafting_view, out lId);

                //set family and type parameters
                for (int i = 1; i <= nCount; i++)
                {
                    // Each parameter takes its value from formula text, so text values arrive
                    // already wrapped in quotes and numbers arrive bare, e.g. Reference with "ABC"
                    // or A with 250.
                    fp = famDoc.FamilyManager.get_Parameter(sParam[i]);
                    famDoc.FamilyManager.SetFormula(fp, sFormula[i]);
                }

                // Committing before SaveAs keeps the import and the formulas in the saved file;
                // this transaction belongs to famDoc and does not touch the project document.
                transaction.Commit();
            }

            famDoc.SaveAs(fileNameToSave);
            // After closing, the saved .rfa is the only result; the caller loads it into the
            // project by its path.
            famDoc.Close();
            return true;
        }

        /// <summary>
        /// Angles are whole degrees, converted to radians and applied negated, e.g. rotx = 90 gives
        /// x = 90 * π / 180 ≈ 1.5708 and a rotation of -1.5708. rotx turns about a line parallel to
        /// X, rotz about one parallel to Y, and roty about the vertical Z direction, each through
        /// (px, py, pz). Each case below applies only the nonzero angles, and flag stops later
        /// cases from running once one has been handled.
        /// </summary>
        public void RotateInstance(Document doc, FamilyInstance famInst,
        double px, double py, double pz, int rotx, int roty, int rotz)
        {
            double x = 0, y = 0, z = 0;
            bool flag = false;

            x = rotx * Math.PI / 180;
            y = roty * Math.PI / 180;
            z = rotz * Math.PI / 180;

            // Case rotz == 0: the X rotation comes first, then the vertical one; when all three
            // angles are zero nothing is rotated.
            if (rotz == 0)
            {
                if (rotx != 0)
                {
                    Autodesk.Revit.DB.XYZ origin1 =
                        new Autodesk.Revit.DB.XYZ(px, py, pz);
                    Autodesk.Revit.DB.XYZ x1 =
                        new Autodesk.Revit.DB.XYZ(px + 100, py, pz);
                    // The axis runs 100 units along +X from the given point; RotateElement uses
                    // only its position and direction, not its length.
                    Line line1 = Line.CreateBound(origin1, x1);
                    ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -x);
                }
                if (roty != 0)
                {
                    Autodesk.Revit.DB.XYZ origin1 =
                        new Autodesk.Revit.DB.XYZ(px, py, pz);
                    Autodesk.Revit.DB.XYZ z1 =
                        new Autodesk.Revit.DB.XYZ(px, py, pz + 100);
                    Line line1 = Line.CreateBound(origin1, z1);
                    ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -y);
                }
                flag = true;
            }

            // Case rotz nonzero and rotx == 0: the Y-direction rotation for rotz comes first, then
            // the vertical rotation for roty if it is set.
            if (!flag)
            {
                if (rotx == 0)
                {
                    if (roty == 0)
                    {
                        Autodesk.Revit.DB.XYZ origin1 =
                            new Autodesk.Revit.DB.XYZ(px, py, pz);
                        Autodesk.Revit.DB.XYZ y1 =
                            new Autodesk.Revit.DB.XYZ(px, py + 100, pz);
                        Line line1 = Line.CreateBound(origin1, y1);
                        ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -z);
                    }
                    else
                    {
                        if (rotz != 0)
                        {
                            Autodesk.Revit.DB.XYZ origin1 =
                                new Autodesk.Revit.DB.XYZ(px, py, pz);
                            Autodesk.Revit.DB.XYZ y1 =
                                new Autodesk.Revit.DB.XYZ(px, py + 100, pz);
                            Line line1 = Line.CreateBound(origin1, y1);
                            ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -z);
                        }
                        if (roty != 0)
                        {
                            Autodesk.Revit.DB.XYZ origin1 =
                                new Autodesk.Revit.DB.XYZ(px, py, pz);
                            Autodesk.Revit.DB.XYZ z1 =
                                new Autodesk.Revit.DB.XYZ(px, py, pz + 100);
                            Line line1 = Line.CreateBound(origin1, z1);
                            ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -y);
                        }
                    }
                    flag = true;
                }
            }

            // Case rotz and rotx nonzero with roty == 0: rotz is applied before rotx, the reverse
            // of the order used when all three are set, and rotations about different axes give
            // different results in different orders.
            if (!flag)
            {
                if (roty == 0)
                {
                    if (rotz != 0)
                    {
                        Autodesk.Revit.DB.XYZ origin1 =
                            new Autodesk.Revit.DB.XYZ(px, py, pz);
                        Autodesk.Revit.DB.XYZ y1 =
                            new Autodesk.Revit.DB.XYZ(px, py + 100, pz);
                        Line line1 = Line.CreateBound(origin1, y1);
                        ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -z);
                        flag = true;
                    }
                    if (rotx != 0)
                    {
                        Autodesk.Revit.DB.XYZ origin1 =
                            new Autodesk.Revit.DB.XYZ(px, py, pz);
                        Autodesk.Revit.DB.XYZ x1 =
                            new Autodesk.Revit.DB.XYZ(px + 100, py, pz);
                        Line line1 = Line.CreateBound(origin1, x1);
                        ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -x);
                        flag = true;
                    }

                }
            }

            // Only reached when all three angles are nonzero. x is applied first, then z about the Y
            // direction and y about the vertical axis, as in the branches above.
            if (!flag)
            {
                {
                    Autodesk.Revit.DB.XYZ origin1 =
                        new Autodesk.Revit.DB.XYZ(px, py, pz);
                    Autodesk.Revit.DB.XYZ x1 =
                        new Autodesk.Revit.DB.XYZ(px + 100, py, pz);
                    Line line1 = Line.CreateBound(origin1, x1);
                    ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -x);
                    Autodesk.Revit.DB.XYZ y1 =
                        new Autodesk.Revit.DB.XYZ(px, py + 100, pz);
                    ElementTransformUtils.RotateElement(doc, famInst.Id, Line.CreateBound(origin1, y1), -z);
                    Autodesk.Revit.DB.XYZ origin2 =
                        new Autodesk.Revit.DB.XYZ(px, py, pz);
                    Autodesk.Revit.DB.XYZ z1 =
                        new Autodesk.Revit.DB.XYZ(px, py, pz + 100);
                    Line line2 = Line.CreateBound(origin2, z1);
                    ElementTransformUtils.RotateElement(doc, famInst.Id, line2, -y);
                }
            }

        }
    }
}
