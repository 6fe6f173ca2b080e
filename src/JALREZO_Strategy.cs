/*
 * Builds a sequence of moves that carries an oriented point step by step, recording each step's
 * start and end. Each move runs along the point's dir, norm or right vector, and which vector is
 * used depends on the move code and on currAxis, a 1 to 3 choice of which axis counts as up.
 * dirDistance uses the same currAxis choice on the stored basis vectors to measure how far one
 * point lies from another along a chosen axis. Steps go into a fixed array that reset empties by
 * count alone.
 */
namespace LorroRel {
  using Autodesk.Revit.DB;
  using System;

  /// <summary>
  /// Holds the basis, the current up-axis choice and the recorded steps shared by dirDistance and
  /// add.
  /// </summary>
  class JALREZO_Strategy {

    public int STRAT_DIRZ_ALIGNED = 1001;
    public int STRAT_DIRZ_NOTALIGNED = 1002;

    public int STRAT_END_ALIGNED = 1101;
    public int STRAT_END_NOTALIGNED = 1102;

    public int CATEGORY_DIR = 2001;
    public int CATEGORY_DIRNEG = 2002;
    public int CATEGORY_ORTHO_NORM = 2003;
    public int CATEGORY_ORTHO_NORMNEG = 2004;
    public int CATEGORY_ORTHO_RIGHT = 2005;
    public int CATEGORY_ORTHO_RIGHTNEG = 2006;

    public string OPERATION_Z = "Z";
    public string OPERATION_X = "X";
    public string OPERATION_Y = "Y";
    /// <summary>
    /// The three move codes match the literal strings that add switches on: MD, MR and MN.
    /// </summary>
    public string OPERATION_MOVE_DIR = "MD";
    public string OPERATION_MOVE_RIGHT = "MR";
    public string OPERATION_MOVE_NORM = "MN";

    /// <summary>
    /// These values are the dirAxis argument of dirDistance and are the same 1 to 3 range as
    /// currAxis.
    /// </summary>
    public int AXIS_DIR = 1;
    public int AXIS_NORM = 2;
    public int AXIS_RIGHT = 3;

    public XYZ BasisDir = XYZ.BasisZ;
    public XYZ BasisNorm = XYZ.BasisY;
    public XYZ BasisRight = XYZ.BasisX;

    public int type = 0;
    public int category = 0;

    /// <summary>
    /// Selects the case in both switches: 1, 2 or 3. Any other value leaves dirDistance measuring
    /// along world Z and add moving no point.
    /// </summary>
    public int currAxis = 1; /* X,Y,Z */
    public int nSteps = 0;

    /// <summary>
    /// Holds at most ten steps between resets. An eleventh add without reset throws
    /// IndexOutOfRangeException.
    /// </summary>
    public JALREZO_StrategyStep[] steps = new JALREZO_StrategyStep[10];

    /// <summary>
    /// Each default is a millimetre figure divided by 25.4. For example, 50 / 25.4 ≈ 1.969 and 100
    /// / 25.4 ≈ 3.937.
    /// </summary>
    public double DEFAULT_DELTA_DIR = 50.0 / 25.4; // cavo fuori pozzetto
    public double DEFAULT_DELTA_DIST = 100.0 / 25.4; // distanza tra dirette affiancate
    public double DEFAULT_DELTA_Z = 50 / 25.4; // lunghezza c.t. sotto fondo
    public double DEFAULT_DELTA_L = 100 / 25.4; // distanza tra curve vicine
    public double DEFAULT_DELTA_SAFE = 50 / 25.4; // aggira, raggiungi 100 mm

    /// <summary>
    /// Only the count is cleared. The step objects stay in the array and add overwrites them in
    /// place.
    /// </summary>
    public void reset() {
      this.nSteps = 0;
    }

    public void setAxis(XYZ dir, XYZ norm, XYZ right) {
      this.BasisDir = dir;
      this.BasisNorm = norm;
      this.BasisRight = right;
    }
    /// <summary>
    /// Picks an axis from currAxis and dirAxis, normalizes it, and projects p2 − p1 onto it.
    /// Example: currAxis 3, dirAxis 3 and BasisDir = Z give −Z, so with p1 (0,0,0) and p2 (0,0,5)
    /// the result is −5.
    /// </summary>
    public double dirDistance(XYZ p1, XYZ p2, int dirAxis) {
      XYZ dir = XYZ.BasisZ;

      switch (this.currAxis) {
        /* X backwards when DIRZ up ned RIGHT up coming out */

        case 1: /* X up */
          switch (dirAxis) {
            case 1:
              dir = this.BasisDir;
              break;
            case 2:
              dir = this.BasisNorm;
              break;
            case 3:
              dir = this.BasisRight;
              break;
          }
          break;
        case 2: /* Y up */
          switch (dirAxis) {
            case 1:
              dir = this.BasisNorm;
              break;
            case 2:
              dir = this.BasisDir.Multiply(- 1.0);
              break;
            case 3:
              dir = this.BasisRight;
              break;
          }
          break;
        case 3: /* Z up */
          switch (dirAxis) {
            case 1:
              dir = this.BasisRight;
              break;
            case 2:
              dir = this.BasisNorm;
              break;
            case 3:
              dir = this.BasisDir.Multiply(-1.0);
              break;
          }
          break;
      }
      XYZ diff = p2.Subtract(p1);
      XYZ dirNorm = dir.Normalize();
      double dirDist = diff.DotProduct(dirNorm);
      // Values within 0.001 of zero become exactly 0.0, so near-aligned points compare as aligned.
      if (Math.Abs(dirDist) < 0.001) {
        dirDist = 0.0;
      }
      return (dirDist);
    } // dirDistance

    /// <summary>
    /// Records one step starting at pStart and returns the resulting point, which callers can pass
    /// as the next pStart to chain steps. The new point keeps pStart's orientation vectors.
    /// </summary>
    public JALREZO_StrategyPoint add(string op, double val1, double val2, JALREZO_StrategyPoint pStart) {

      if (this.steps[this.nSteps] == null) {
        this.steps[this.nSteps] = new JALREZO_StrategyStep();
      }
      this.steps[this.nSteps].operation = op;
      this.steps[this.nSteps].value1 = val1;
      this.steps[this.nSteps].value2 = val2;
      this.steps[this.nSteps].p1 = pStart.point;
      this.steps[this.nSteps].pStart = pStart;

      JALREZO_StrategyPoint localStart = new JALREZO_StrategyPoint();
      localStart.dir = pStart.dir;
      localStart.norm = pStart.norm;
      localStart.right = pStart.right;
      // The vector moved along depends on the code and currAxis. Example: MR with currAxis 3 moves
      // by −val1 along dir, so from (0,0,0) with dir Z and val1 2 it goes to (0,0,−2).
      switch (op) {
        case "MD":
          switch (this.currAxis) {
            case 1:
              localStart.point = pStart.point.Add(pStart.dir.Multiply(val1));
              break;
            case 2:
              localStart.point = pStart.point.Add(pStart.norm.Multiply(val1));
              break;
            case 3:
              localStart.point = pStart.point.Add(pStart.right.Multiply(val1));
              break;
          }
          break;
        case "MR":
          switch (this.currAxis) {
            case 1:
              localStart.point = pStart.point.Add(pStart.right.Multiply(val1));
              break;
            case 2:
              localStart.point = pStart.point.Add(pStart.right.Multiply(val1));
              break;
            case 3:
              localStart.point = pStart.point.Add(pStart.dir.Multiply(-val1));
              break;
          }
          break;
        case "MN":
          switch (this.currAxis) {
            case 1:
              localStart.point = pStart.point.Add(pStart.norm.Multiply(val1));
              break;
            case 2:
              localStart.point = pStart.point.Add(pStart.dir.Multiply(-val1));
              break;
            case 3:
              localStart.point = pStart.point.Add(pStart.norm.Multiply(val1));
              break;
          }
          break;
      }
      // Any coordinate that changed by less than 0.001 is reset to the start's exact value. This
      // keeps axis-aligned moves from drifting in the other two coordinates.
      if (Math.Abs(localStart.point.X - pStart.point.X) < 0.001) {
        localStart.point = new XYZ(pStart.point.X, localStart.point.Y, localStart.point.Z);
      }
      if (Math.Abs(localStart.point.Y - pStart.point.Y) < 0.001) {
        localStart.point = new XYZ(localStart.point.X, pStart.point.Y, localStart.point.Z);
      }
      if (Math.Abs(localStart.point.Z - pStart.point.Z) < 0.001) {
        localStart.point = new XYZ(localStart.point.X, localStart.point.Y, pStart.point.Z);
      }
      this.steps[this.nSteps].p2 = localStart.point;
      this.steps[this.nSteps].pEnd = localStart;
      this.nSteps++;
      return (localStart);
    } // add

  }
}
