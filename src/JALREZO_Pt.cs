namespace LorroRel {
  using Autodesk.Revit.DB;

  /// <summary>
  /// One point of a JALREZO_Line: its type ("START", "PT" or "CT"), its position and the element
  /// it was read from (null for points that have none).
  /// </summary>
  class JALREZO_Pt {
    public string type = "";
    public XYZ pos = new XYZ(0.0, 0.0, 0.0);
    public ElementId elId = null;
  }
}
