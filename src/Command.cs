/*
 * Collects every wall instance in the active document and prints each wall's name to the debug
 * output. It then opens and commits one transaction with no model changes and reports success.
 */
namespace LorroRel {
	using System.Diagnostics;
	using Autodesk.Revit.Attributes;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI;
	using Autodesk.Revit.UI.Selection;
	using Application = Autodesk.Revit.ApplicationServices.Application;
	
	/// <summary>
	/// Manual mode means Revit opens no transaction for this command, so any model edit must happen
	/// inside one started here.
	/// </summary>
	[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class Command : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Application app = uiapp.Application;
            Document doc = uidoc.Document;

            Selection selection = uidoc.Selection;

            // The filters keep only placed walls: element types are excluded, and only the walls
            // category and the Wall class pass.
            FilteredElementCollector collector1 = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Walls)
                .OfClass(typeof(Wall));

            foreach (Element q in collector1) {
                Debug.Print(q.Name);
            }

            // The using block disposes the transaction even if Start or Commit throws.
            using (Transaction tra = new Transaction(doc)) {
                tra.Start("Transaction Name");
                //  commands that modify the Revit database…
                tra.Commit();
            }

            return Result.Succeeded;
        }
    }
}
