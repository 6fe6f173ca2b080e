/*
 * Lets the user pick a placed family instance. If exactly one of its two connectors is joined to
 * another element, the command deletes the instance and moves the joined end connector of that
 * neighbour to the point where the instance stood. Every path returns Succeeded, and refusals show
 * an error code through JALREZO_Util instead.
 */
namespace LorroRel {
  using System;
  using System.Windows;
  using System.Windows.Interop;
  using Autodesk.Revit;
  using Autodesk.Revit.Attributes;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Electrical;
  using Autodesk.Revit.ApplicationServices;
  using Autodesk.Revit.UI;
  using Autodesk.Revit.UI.Selection;
  using System.Windows.Threading;

  [Transaction(TransactionMode.Manual)]
  public class JALREZO_ForgePath : IExternalCommand {

    public const int CASE_CANCEL = 0;
    public const int CASE_UP = 1;
    public const int CASE_NORM = 2;
    public const int CASE_RIGHT = 3;

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
      // initialize
      UIApplication uiapp = commandData.Application;
      UIDocument uidoc = uiapp.ActiveUIDocument;
      Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
      Document doc = uidoc.Document;
      JALREZO_Util.JALREZO_Initialize(app, doc);
      Selection sel = uidoc.Selection;
      Element selectedEl = null;
      Reference r = sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element,
                                    JALREZO_Util.GetMessage("ID_PROMPT_SELECTELBOW"));
      if (r != null) {
        selectedEl = doc.GetElement(r);
        string ty = selectedEl.GetType().Name;
        // The exact runtime type name is compared, so only FamilyInstance itself is handled. Any
        // other picked element falls through and nothing changes.
        switch (ty) {
          case "FamilyInstance":
            FamilyInstance fi = selectedEl as FamilyInstance;
            // A family with no MEP model, such as furniture, has no connectors.
            ConnectorSet cons = fi.MEPModel?.ConnectorManager?.Connectors ?? new ConnectorSet();
            // Exactly two connectors are required. For example, a family with three connectors
            // raises E07 and nothing is deleted.
            if (cons.Size != 2) {
              JALREZO_Util.ShowError("E07", "");
              return (Autodesk.Revit.UI.Result.Succeeded);
            }
            Connector cn = null;
            // Finds the single connected connector. A second connected one ends the command with
            // E08, and none at all ends it without a message.
            foreach (Connector c in cons) {
              if (c.IsConnected) {
                if (cn != null) {
                  // both connectors of the family instance are connected
                  JALREZO_Util.ShowError("E08", "");
                  return (Autodesk.Revit.UI.Result.Succeeded);
                }
                cn = c;
              }
            }
            if (cn == null) {
              return (Autodesk.Revit.UI.Result.Succeeded);
            }

            Connector fc = null;
            // Among the connectors joined to cn, keeps an End connector that belongs to another
            // element. If several match, the last one in the set wins; if none does, nothing is
            // deleted.
            foreach (Connector c1 in cn.AllRefs) {
              if (c1.ConnectorType != ConnectorType.End
                    || c1.Owner.Id.IntegerValue.Equals(cn.Owner.Id.IntegerValue)) {
                continue;
              }
              fc = c1;
            }
            if (fc != null) {
              LocationPoint lp = fi.Location as LocationPoint;
              // The location is copied before the delete, because the instance can no longer be
              // read once it is removed.
              XYZ pt = new XYZ(lp.Point.X, lp.Point.Y, lp.Point.Z);
              Transaction t = new Transaction(doc);
              t.Start("delete elbow");
              doc.Delete(fi.Id);
              // Setting Origin moves the neighbour's end to the old instance point. This happens
              // inside the same transaction as the delete, so both changes commit together.
              fc.Origin = pt;
              t.Commit();
            }
            break;
        }
      }
      return (Autodesk.Revit.UI.Result.Succeeded);

    }

  }
}
