namespace LorroRel {
  using Autodesk.Revit.DB;

  /// <summary>
  /// Failures preprocessor for the import transactions: deletes every warning so the transaction
  /// goes on without a dialog. Errors are left to Revit.
  /// </summary>
  public class WarningSwallower : IFailuresPreprocessor {
    public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) {
      foreach (FailureMessageAccessor f in failuresAccessor.GetFailureMessages()) {
        if (f.GetSeverity() == FailureSeverity.Warning) {
          failuresAccessor.DeleteWarning(f);
        }
      }
      return FailureProcessingResult.Continue;
    }
  }
}
