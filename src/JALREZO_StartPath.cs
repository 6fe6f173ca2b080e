namespace LorroRel {
  using Autodesk.Revit.Attributes;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Structure;
  using Autodesk.Revit.UI;
  using Autodesk.Revit.UI.Selection;

  /// <summary>
  /// Add Start (Point): a START component of the selected series at the picked point.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class JALREZO_PreciseStart : IExternalCommand {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
      UIApplication uiapp = commandData.Application;
      UIDocument uidoc = uiapp.ActiveUIDocument;
      Document doc = uidoc.Document;

      JALREZO_Util.JALREZO_Initialize(uiapp.Application, doc);

      XYZ pt = uidoc.Selection.PickPoint(JALREZO_Util.GetMessage("ID_PROMPT_SELECTPOINT"));
      JALREZO_Util.JALREZO_PlaceStart(doc, fs => doc.Create.NewFamilyInstance(pt, fs, StructuralType.NonStructural));
      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Add Start (Face): a START component of the selected series on the picked face, its connector
  /// pointing out of the face.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class JALREZO_StartPath : IExternalCommand {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
      UIApplication uiapp = commandData.Application;
      UIDocument uidoc = uiapp.ActiveUIDocument;
      Document doc = uidoc.Document;

      JALREZO_Util.JALREZO_Initialize(uiapp.Application, doc);

      Reference r = uidoc.Selection.PickObject(ObjectType.Face, JALREZO_Util.GetMessage("ID_PROMPT_SELECTFACE"));
      PlanarFace face = doc.GetElement(r).GetGeometryObjectFromReference(r) as PlanarFace;
      // The family's X axis must lie in the face: across the normal, or along X on a level face.
      XYZ dir = face.FaceNormal.CrossProduct(XYZ.BasisZ);
      if (dir.IsZeroLength()) dir = XYZ.BasisX;
      JALREZO_Util.JALREZO_PlaceStart(doc, fs => doc.Create.NewFamilyInstance(r, r.GlobalPoint, dir, fs));
      return Result.Succeeded;
    }
  }
}
