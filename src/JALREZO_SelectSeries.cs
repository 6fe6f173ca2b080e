namespace LorroRel {
  using Autodesk.Revit.Attributes;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.UI;
  using Autodesk.Revit.UI.Selection;

  /// <summary>
  /// Series button: the rating and series chosen in frm_Series become the selected series, and its
  /// tag the button's caption. A key with no series at that rating changes nothing.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class JALREZO_SelectSeries : IExternalCommand {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
      frm_Series form_Series = new frm_Series();
      form_Series.ShowDialog();
      if (form_Series.key != null) {
        string tag = App.Globals.series.ComposeTag(form_Series.key, form_Series.rating);
        App.Globals.series.SelectPos(App.Globals.series.SearchTag(tag));
      }
      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Set Format START: the picked START component takes the selected series, and that series'
  /// terminal family is brought in, so that Adjust Line Format lays its run again in its tray
  /// type and end family.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class JALREZO_SetFormatPath : IExternalCommand {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
      UIApplication uiapp = commandData.Application;
      UIDocument uidoc = uiapp.ActiveUIDocument;
      Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
      Document doc = uidoc.Document;

      JALREZO_Util.JALREZO_Initialize(app, doc);

      Reference r = uidoc.Selection.PickObject(ObjectType.Element, JALREZO_Util.GetMessage("ID_PROMPT_SELECTSTART"));
      FamilyInstance fi = doc.GetElement(r) as FamilyInstance;
      Parameter p = (fi == null) ? null : fi.LookupParameter("Series");
      if (p == null) {
        JALREZO_Util.ShowError("E04", "");
        return Result.Succeeded;
      }
      Transaction t = new Transaction(doc, "set format START");
      t.Start();
      p.Set(App.Globals.series.SelectedSeries.tag);
      JALREZO_Util.JALREZO_LoadTerminal(doc);
      t.Commit();
      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Info button: the add-in's version and date.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class JALREZO_Info : IExternalCommand {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
      TaskDialog.Show("Calberix PathPlus", JALREZO_Util.GetMessage("ID_INFO_VERSION") + " " + App.Globals.PATHPLUS_VERSION + " - " + App.Globals.PATHPLUS_DATE);
      return Result.Succeeded;
    }
  }
}
