namespace LorroRel {
  using System;
  using Autodesk.Revit.Attributes;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.UI;
  using Autodesk.Revit.UI.Selection;

  /// <summary>
  /// What the drawing commands share: the picked START component's first free connector gives the
  /// frame (dir = BasisZ, norm = BasisY, right = BasisX), each command adds its moves to the
  /// strategy, and the guide line (START, then a PT at each move's end) is rebuilt into trays,
  /// elbows and the END terminal.
  /// </summary>
  public abstract class JALREZO_PathCommand : IExternalCommand {
    public const int CASE_CANCEL = 0;
    public const int CASE_UP = 1;
    public const int CASE_NORM = 2;
    public const int CASE_RIGHT = 3;

    protected UIDocument uidoc;
    private protected JALREZO_Strategy strategy = new JALREZO_Strategy();

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
      UIApplication uiapp = commandData.Application;
      uidoc = uiapp.ActiveUIDocument;
      Document doc = uidoc.Document;

      JALREZO_Util.JALREZO_Initialize(uiapp.Application, doc);

      Reference r = uidoc.Selection.PickObject(ObjectType.Element, JALREZO_Util.GetMessage("ID_PROMPT_SELECTSTART"));
      FamilyInstance fi_start = doc.GetElement(r) as FamilyInstance;
      if (fi_start == null) {
        JALREZO_Util.ShowError("E04", "");
        return Result.Succeeded;
      }
      JALREZO_StrategyPoint p = null;
      foreach (Connector conn in fi_start.MEPModel?.ConnectorManager?.Connectors ?? new ConnectorSet()) {
        if (p == null && !conn.IsConnected) {
          p = new JALREZO_StrategyPoint();
          p.point = conn.Origin;
          p.dir = JALREZO_Util.dirPurge(conn.CoordinateSystem.BasisZ);
          p.norm = JALREZO_Util.dirPurge(conn.CoordinateSystem.BasisY);
          p.right = JALREZO_Util.dirPurge(conn.CoordinateSystem.BasisX);
        }
      }
      if (p == null) {
        JALREZO_Util.ShowError("E19", "");
        return Result.Succeeded;
      }
      strategy.setAxis(p.dir, p.norm, p.right);
      strategy.reset();

      AddMoves(doc, p);

      // No move: nothing is built.
      if (strategy.nSteps == 0) {
        return Result.Succeeded;
      }
      App.Globals.guLine.Reset();
      App.Globals.guLine.Add("START", (fi_start.Location as LocationPoint).Point, null);
      for (int i = 0; i < strategy.nSteps; i++) {
        App.Globals.guLine.Add("PT", strategy.steps[i].p2, null);
      }
      App.Globals.guLine.Rebuild(doc, fi_start);
      return Result.Succeeded;
    }

    /// <summary>
    /// Adds the command's moves from p, each along one axis of the frame.
    /// </summary>
    private protected abstract void AddMoves(Document doc, JALREZO_StrategyPoint p);

    /// <summary>
    /// One move of length (feet) along the axis chosen by a CASE_ value; a zero move is left out.
    /// </summary>
    private protected JALREZO_StrategyPoint Move(int axis, double length, JALREZO_StrategyPoint p) {
      if (length == 0.0) {
        return p;
      }
      string op = (axis == CASE_UP) ? strategy.OPERATION_MOVE_DIR : (axis == CASE_NORM) ? strategy.OPERATION_MOVE_NORM : strategy.OPERATION_MOVE_RIGHT;
      return strategy.add(op, length, 0.0, p);
    }

    /// <summary>
    /// Reaches target with a move along dir, then norm, then right: at most two elbows.
    /// </summary>
    private protected void MoveTo(XYZ target, JALREZO_StrategyPoint p) {
      XYZ from = p.point;
      p = Move(CASE_UP, strategy.dirDistance(from, target, strategy.AXIS_DIR), p);
      p = Move(CASE_NORM, strategy.dirDistance(from, target, strategy.AXIS_NORM), p);
      Move(CASE_RIGHT, strategy.dirDistance(from, target, strategy.AXIS_RIGHT), p);
    }
  }

  /// <summary>
  /// Draw Line: each picked point gives one move along the frame axis on which it lies farthest
  /// from the last point; cancelling the pick ends the line.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class JALREZO_DrawPath : JALREZO_PathCommand {
    private protected override void AddMoves(Document doc, JALREZO_StrategyPoint p) {
      while (true) {
        XYZ pt;
        try {
          pt = uidoc.Selection.PickPoint(JALREZO_Util.GetMessage("ID_PROMPT_SELECTPOINT"));
        } catch (Autodesk.Revit.Exceptions.OperationCanceledException) {
          return;
        }
        int axis = CASE_UP;
        double d = strategy.dirDistance(p.point, pt, strategy.AXIS_DIR);
        for (int a = CASE_NORM; a <= CASE_RIGHT; a++) {
          double da = strategy.dirDistance(p.point, pt, a);
          if (Math.Abs(da) > Math.Abs(d)) {
            axis = a;
            d = da;
          }
        }
        p = Move(axis, d, p);
      }
    }
  }

  /// <summary>
  /// Draw with Measures: asks again and again for an axis and a length in millimetres (a negative
  /// one goes back) until the dialog is closed.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class JALREZO_MeasurePath : JALREZO_PathCommand {
    private protected override void AddMoves(Document doc, JALREZO_StrategyPoint p) {
      while (true) {
        frm_Measure form_Measure = new frm_Measure();
        form_Measure.ShowDialog();
        if (form_Measure.axis == CASE_CANCEL) {
          return;
        }
        double mm;
        if (!double.TryParse(form_Measure.length, out mm)) {
          JALREZO_Util.ShowWarning("W01");
          continue;
        }
        p = Move(form_Measure.axis, mm / 304.8, p);
      }
    }
  }

  /// <summary>
  /// Draw with Target Point: the run reaches the picked point.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class JALREZO_MagnetPath : JALREZO_PathCommand {
    private protected override void AddMoves(Document doc, JALREZO_StrategyPoint p) {
      MoveTo(uidoc.Selection.PickPoint(JALREZO_Util.GetMessage("ID_PROMPT_SELECTPOINT")), p);
    }
  }

  /// <summary>
  /// Auto Resolve: the run reaches the location of the picked target component, such as a
  /// transformer or cabinet.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class JALREZO_AutoPath : JALREZO_PathCommand {
    private protected override void AddMoves(Document doc, JALREZO_StrategyPoint p) {
      Reference r = uidoc.Selection.PickObject(ObjectType.Element, JALREZO_Util.GetMessage("ID_PROMPT_SELECTTARGET"));
      LocationPoint lp = doc.GetElement(r).Location as LocationPoint;
      if (lp == null) {
        JALREZO_Util.ShowError("E04", "");
        return;
      }
      MoveTo(lp.Point, p);
    }
  }
}
