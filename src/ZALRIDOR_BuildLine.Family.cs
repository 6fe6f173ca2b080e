/*
 * Builds a Revit family file from a DWG drawing, and turns a placed family instance by
 * whole-degree angles. CreateFamily opens a new family document from a named template and uses
 * GetView to pick a floor plan in it as the import view. Inside one transaction it imports the DWG
 * and writes one formula per parameter, then saves the family to the requested path and closes it.
 * RotateInstance works on the project document and applies up to three rotations about axes
 * through a given point, choosing which ones and in what order from the three angles.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.IO;
using Autodesk.Revit.DB.Structure;

namespace LorroRel
{
    [Transaction(TransactionMode.Manual)]
    public partial class ZALRIDOR_BuildLine : IExternalCommand
    {
        /// <summary>
        /// Returns the first floor plan the collector yields, or null when the document has none;
        /// CreateFamily uses it as the view for the DWG import.
        /// </summary>
        public View GetView(Document doc)
        {
            // find Elements of class, Autodesk.Revit.DB.View.
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(View));

            View view = null;

            // find appropriate view in loop.
            foreach (View v in collector)
            {
                if (v.ViewType == ViewType.FloorPlan)
                {
                    view = v; 
                    break;
                }
            }
            return view;
        }

        public bool CreateFamily(Autodesk.Revit.ApplicationServices.Application app, Document doc, string fileNameToSave, string templateName, string DWGFullname, string[] sParam, string[] sFormula, int nCount)
        {
            // Removes any earlier file at the output path, because the new family is later saved
            // there with SaveAs.
            if (File.Exists(fileNameToSave))
            {
                File.Delete(fileNameToSave);
            }

            string storage = @"c:\ZALRIDOR\REVIT\Templates\";
            // The template file is the template name plus the .rft extension in the fixed
            // templates folder; for example "Z_generic" gives Z_generic.rft there.
            string filePathToNewConceptFamilyTemplate = Path.Combine(storage, templateName + ".rft");

            // Source file
            DWGImportOptions dWGImportOptions = new DWGImportOptions();
            Document famDoc = app.NewFamilyDocument(filePathToNewConceptFamilyTemplate);
            FamilyParameter familyParameter = null;
            View openView = null;
            openView = GetView(famDoc);

            using (Transaction t = new Transaction(famDoc))
            {
                t.Start("temp family");

                // The preprocessor is attached before Import and the formula calls, so failures
                // they raise in this transaction go through it; failures are cleared if the
                // transaction rolls back.
                WarningSwallower warningSwallower = new WarningSwallower();
                FailureHandlingOptions failureOptions = t.GetFailureHandlingOptions();
                failureOptions.SetClearAfterRollback(true);
                failureOptions.SetFailuresPreprocessor(warningSwallower);
                t.SetFailureHandlingOptions(failureOptions);

                // The drawing is read with feet as its unit.
                dWGImportOptions.Unit = ImportUnit.Foot;
                ElementId mylayer = null;

                famDoc.Import(DWGFullname, dWGImportOptions, openView, out mylayer);
                // Parameter slots start at 1 and slot 0 is never read, so sParam and sFormula need
                // at least nCount + 1 entries; each name must already be a parameter of the
                // template family.
                for (int i = 1; i <= nCount; i++)
                { 
                familyParameter = famDoc.FamilyManager.get_Parameter(sParam[i]);
                famDoc.FamilyManager.SetFormula(familyParameter, sFormula[i]);
                }

                t.Commit();
            }

            // Saving happens after the commit and the family document is closed here, so callers
            // load the family from fileNameToSave; the method returns true whenever it gets this
            // far.
            famDoc.SaveAs(fileNameToSave);
            famDoc.Close();
            return true;
        }
        /// <summary>
        /// Angles arrive in whole degrees and are converted to radians, e.g. 90 becomes π/2 ≈
        /// 1.5708. Each turn uses the negated angle about a 100-unit line from (px, py, pz): along
        /// +X for rotx, +Z for roty and +Y for rotz. RotateElement changes the document, so the
        /// caller must have a transaction open.
        /// </summary>
        public void RotateInstance(Document doc, FamilyInstance famInst, double px, double py, double pz, int rotx, int roty, int rotz)
        {
            double dAx=0, dAy=0, dAz=0;
            bool bSkip = false;

            dAx = rotx* Math.PI/180;
            dAy = roty * Math.PI / 180;
            dAz = rotz * Math.PI / 180;

            // With rotz zero, only the X turn and the Z-axis turn can apply, in that order; bSkip
            // keeps the later blocks from turning the element again.
            if (rotz == 0)
            {
                if (rotx != 0)
                {
                    XYZ origin1 = new XYZ(px, py, pz);
                    XYZ x1 = new XYZ(px + 100, py, pz);
                    Line line1 = Line.CreateBound(origin1, x1);
                    ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -dAx);
                }

                if (roty != 0)
                {
                    XYZ origin1 = new XYZ(px, py, pz);
                    XYZ z1 = new XYZ(px, py, pz + 100);
                    Line line1 = Line.CreateBound(origin1, z1);
                    ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -dAy);
                }

                bSkip = true;
            }

            // Reached with rotz nonzero and rotx zero: the Y-axis turn by rotz comes first, then
            // the Z-axis turn by roty when roty is nonzero.
            if (!bSkip && rotx == 0)
            {
                if (roty == 0)
                {
                    XYZ origin1 = new XYZ(px, py, pz);
                    XYZ y1 = new XYZ(px, py + 100, pz);
                    Line line1 = Line.CreateBound(origin1, y1);
                    ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -dAz);
                }
                else
                {
                    if (rotz != 0)
                    {
                        XYZ origin1 = new XYZ(px, py, pz);
                        XYZ y1 = new XYZ(px, py + 100, pz);
                        Line line1 = Line.CreateBound(origin1, y1);
                        ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -dAz);
                    }

                    if (roty != 0)
                    {
                        XYZ origin1 = new XYZ(px, py, pz);
                        XYZ z1 = new XYZ(px, py, pz + 100);
                        Line line1 = Line.CreateBound(origin1, z1);
                        ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -dAy);
                    }
                }

                bSkip = true;
            }

            // Reached with rotz and rotx both nonzero and roty zero: the Y-axis turn comes first,
            // then the X turn. Example: rotx 90 and rotz 45 turn by -π/4 about +Y, then by -π/2
            // about +X.
            if (!bSkip && roty == 0)
            {
                if (rotz != 0)
                {
                    XYZ origin1 = new XYZ(px, py, pz);
                    XYZ y1 = new XYZ(px, py + 100, pz);
                    Line line1 = Line.CreateBound(origin1, y1);
                    ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -dAz);
                    bSkip = true;
                }

                if (rotx != 0)
                {
                    XYZ origin1 = new XYZ(px, py, pz);
                    XYZ x1 = new XYZ(px + 100, py, pz);
                    Line line1 = Line.CreateBound(origin1, x1);
                    ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -dAx);
                    bSkip = true;
                }
            }

            // Reached when no earlier block ran. The X turn comes first, then the Y-axis turn by
            // rotz and the Z-axis turn by roty, as in the blocks above.
            if (!bSkip)
            {
                XYZ origin1 = new XYZ(px, py, pz);
                XYZ x1 = new XYZ(px + 100, py, pz);
                Line line1 = Line.CreateBound(origin1, x1);
                ElementTransformUtils.RotateElement(doc, famInst.Id, line1, -dAx);

                XYZ y1 = new XYZ(px, py + 100, pz);
                ElementTransformUtils.RotateElement(doc, famInst.Id, Line.CreateBound(origin1, y1), -dAz);

                XYZ z1 = new XYZ(px, py, pz + 100);
                Line line2 = Line.CreateBound(origin1, z1);
                ElementTransformUtils.RotateElement(doc, famInst.Id, line2, -dAy);
            }
        }

    }
}
