/*
 * Two commands, one for cabinets and one for transformers, bring a family from the supplier
 * library folder into the model. Each shows its modal library dialog and then reads its filename.
 * A null filename (Cancel) does nothing, and "LOAD_FAMILY" hands over to Revit's own Place
 * Component command. Any other name goes to LoadFamily, which loads that .rfa file inside its own
 * transaction and places one instance at the model origin. When loading yields no Family,
 * LoadFamily instead looks for a family of the same name already in the document.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace LorroRel
{
    /// <summary>
    /// Manual mode: Revit opens no transaction for this command, so LoadFamily starts and commits,
    /// or rolls back, its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class JALREZO_SelectCabinet : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Application app = uiapp.Application;
            Document doc = uidoc.Document;

            JALREZO_Util.JALREZO_Initialize(app, doc);

            // The dialog lists the .rfa files of the same folder that LoadFamily puts in front of
            // the chosen name, so that name resolves to a file there.
            frm_Cabinets form_Cabinets = new frm_Cabinets();
            form_Cabinets.ShowDialog();
            string filename = form_Cabinets.filename;
            if (filename != null)
            {
                if (filename == "LOAD_FAMILY")
                {
                    // PlaceComponent command Alias: CM
                    RevitCommandId CommandId = RevitCommandId.LookupPostableCommandId(PostableCommand.PlaceAComponent);
                    // PostCommand only queues Place Component, which runs after Execute has
                    // returned, so the user places the component with Revit's own tool.
                    uiapp.PostCommand(CommandId);
                }
                else
                {
                    LoadFamily(doc, filename);
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Loads the file from the supplier folder and places one instance at (0,0,0), all in one
        /// transaction. The transaction is rolled back when no family can be found.
        /// </summary>
        private void LoadFamily(Document doc, string filename)
        {
            string dir = "C:\\JALREZO_Supplier\\REVITM\\trafo\\";
            string full_filename = dir + filename;
            FamilySymbol CabinetSymbol = null;
            Transaction transaction = new Transaction(doc, "INSERT_TRAFO");
            transaction.Start();

            Family family;
            // When the load yields no Family, family stays null and the else branch looks for a
            // family of that name already in the document.
            doc.LoadFamily(full_filename, out family);
            XYZ origin = new XYZ(0, 0, 0);

            if (family != null)
            {
                // Every type of the family is activated because an inactive FamilySymbol can't be
                // placed. The instance uses the last type the loop reaches.
                foreach (ElementId familySymbolId in family.GetFamilySymbolIds())
                {
                    CabinetSymbol = doc.GetElement(familySymbolId) as FamilySymbol;
                    CabinetSymbol.Activate();
                }
                FamilyInstance Cabinetfi = doc.Create.NewFamilyInstance(origin, CabinetSymbol, StructuralType.NonStructural);
            }
            else
            {
                FilteredElementCollector collector1 = new FilteredElementCollector(doc).OfClass(typeof(Family));
                Family family1 = null;
                // Drops the last four characters, the ".rfa" extension, so "abc.rfa" gives "abc".
                // This is compared with each Family's Name, and a later match replaces an earlier
                // one.
                string temp = filename.Substring(0, filename.Length - 4);

                foreach (Element e in collector1)
                {
                    if (e.Name == temp)
                        family1 = e as Family;
                }

                FamilySymbol CabinetSymbol1 = null;
                // With no match, the rollback leaves nothing changed, E20 is shown and no instance
                // is placed.
                if (family1 == null) { transaction.RollBack(); JALREZO_Util.ShowError("E20", ""); return; }
                foreach (ElementId symid in family1.GetFamilySymbolIds())
                {
                    CabinetSymbol1 = doc.GetElement(symid) as FamilySymbol;
                    CabinetSymbol1.Activate();
                }
                FamilyInstance fi = doc.Create.NewFamilyInstance(origin, CabinetSymbol1, StructuralType.NonStructural);
            }

            transaction.Commit();
        }
    }

    /// <summary>
    /// Same flow as JALREZO_SelectCabinet, with frm_Trafo as the dialog and its own copy of
    /// LoadFamily.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class JALREZO_SelectTrafo : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Application app = uiapp.Application;
            Document doc = uidoc.Document;

            JALREZO_Util.JALREZO_Initialize(app, doc);

            frm_Trafo form_Trafo = new frm_Trafo();
            form_Trafo.ShowDialog();
            string filename = form_Trafo.filename;
            if (filename != null)
            {
                if (filename == "LOAD_FAMILY")
                {
                    // PlaceComponent command Alias: CM
                    RevitCommandId CommandId = RevitCommandId.LookupPostableCommandId(PostableCommand.PlaceAComponent);
                    uiapp.PostCommand(CommandId);
                }
                else
                {
                    LoadFamily(doc, filename);
                }
            }

            return Result.Succeeded;
        }
        /// <summary>
        /// Matches the cabinet LoadFamily step for step: same folder, same transaction name and the
        /// same fallback lookup by name.
        /// </summary>
        private void LoadFamily(Document doc, string filename)
        {
            string dir = "C:\\JALREZO_Supplier\\REVITM\\trafo\\";
            string full_filename = dir + filename;
            FamilySymbol TrafoSymbol = null;
            Transaction transaction = new Transaction(doc, "INSERT_TRAFO");
            transaction.Start();

            Family family;
            doc.LoadFamily(full_filename, out family);
            XYZ origin = new XYZ(0, 0, 0);

            if (family != null)
            {
                foreach (ElementId familySymbolId in family.GetFamilySymbolIds())
                {
                    TrafoSymbol = doc.GetElement(familySymbolId) as FamilySymbol;
                    TrafoSymbol.Activate();
                }
                FamilyInstance fi = doc.Create.NewFamilyInstance(origin, TrafoSymbol, StructuralType.NonStructural);
            }
            else
            {
                FilteredElementCollector collector1 = new FilteredElementCollector(doc).OfClass(typeof(Family));
                Family family1 = null;
                string temp = filename.Substring(0, filename.Length - 4);

                foreach (Element e in collector1)
                {
                    if (e.Name == temp)
                        family1 = e as Family;
                }

                FamilySymbol TrafoSymbol1 = null;
                if (family1 == null) { transaction.RollBack(); JALREZO_Util.ShowError("E20", ""); return; }
                foreach (ElementId symid in family1.GetFamilySymbolIds())
                {
                    TrafoSymbol1 = doc.GetElement(symid) as FamilySymbol;
                    TrafoSymbol1.Activate();
                }
                FamilyInstance fi = doc.Create.NewFamilyInstance(origin, TrafoSymbol1, StructuralType.NonStructural);
            }

            transaction.Commit();
        }
    }
}
