/*
 * Records one strategy operation: its code, two values, and the start and end as bare coordinates
 * and as oriented points.
 */
namespace LorroRel {
  using Autodesk.Revit.DB;


  class JALREZO_StrategyStep {
    public double value1 = 0.0;
    public double value2 = 0.0;
    public string operation = "";
    public XYZ p1 = new XYZ(0.0, 0.0, 0.0);
    public XYZ p2 = new XYZ(0.0, 0.0, 0.0);
    public JALREZO_StrategyPoint pStart = new JALREZO_StrategyPoint();
    public JALREZO_StrategyPoint pEnd = new JALREZO_StrategyPoint();
  }
}
