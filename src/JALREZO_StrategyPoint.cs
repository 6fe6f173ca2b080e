/*
 * Holds a point and its dir, norm and right frame, defaulting to the origin with Z, Y and X.
 */
namespace LorroRel {
  using Autodesk.Revit.DB;

  class JALREZO_StrategyPoint {
    public XYZ point = new XYZ(0.0, 0.0, 0.0);
    public XYZ dir = XYZ.BasisZ;
    public XYZ norm = XYZ.BasisY;
    public XYZ right = XYZ.BasisX;
  }
}
