namespace LorroRel {
  using Autodesk.Revit.Attributes;

  /// <summary>
  /// Create txt file for JALREZO: the same walk and records as ZALRIDOR_SyncPath, written to the
  /// JALREZO link's exchange folder, beside the one its Import Line reads.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class JALREZO_SyncPath : ZALRIDOR_SyncPath {
    public JALREZO_SyncPath() {
      filename = @"C:\JALREZO_Brightline\RevitM\xchangeM.txt";
      partner = "JALREZO";
    }
  }
}
