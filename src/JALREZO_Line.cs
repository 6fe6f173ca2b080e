/*
 * Builds a cable-tray run in a Revit document from an ordered list of typed points: a START
 * terminal, then "PT" and "CT" markers, then an end terminal. Add fills a fixed array that Rebuild
 * later walks in order. The START branch draws the first tray from the start family's free
 * connector. Each "PT" or "CT" adds a tray and an elbow from the previous tray's free end, and the
 * last point places and orients an end-terminal family. Destroy deletes the elements whose ids
 * were stored with the points, and every model change runs inside its own Transaction.
 */
using System;
using System.Windows;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Electrical;

namespace LorroRel
{
    /// <summary>
    /// Holds one run's points and turns them into trays, elbows and terminals. The tray just
    /// created is handed on through a local variable in Rebuild, so each new segment starts from
    /// the open end of the one before it.
    /// </summary>
    class JALREZO_Line
    {
        #region // class members
        private int nCount = 0;                   // Number of active points 
        /// <summary>
        /// Rebuild picks one of these values by testing which of the connector's axes leads to the
        /// next point. CASE_CANCEL is never assigned by those tests, so a segment that matches no
        /// axis keeps the previous segment's mode.
        /// </summary>
        public const int CASE_CANCEL = 0;    // Points mode
        public const int CASE_UP = 1;    // Points mode
        public const int CASE_NORM = 2;    // Points mode
        public const int CASE_RIGHT = 3;    // Points mode
        /// <summary>
        /// Capacity is fixed at 200, so a 201st Add throws IndexOutOfRangeException. Only the first
        /// nCount entries count as live.
        /// </summary>
        public JALREZO_Pt[] pt = new JALREZO_Pt[200];      // Array of points

        /// <summary>
        /// Appends at index nCount. Callers must add points in route order, because Rebuild treats
        /// that order as the path of the run.
        /// </summary>
        public void Add(string ty, Autodesk.Revit.DB.XYZ pos , Autodesk.Revit.DB.ElementId ei)
        {
            pt[nCount] = new JALREZO_Pt();
            pt[nCount].type   = ty;
            pt[nCount].pos    = pos;
            pt[nCount].elId   = ei;

            nCount++;
        }
        /// <summary>
        /// Only rewinds the counter, so old entries stay in the array and are overwritten by later
        /// Add calls.
        /// </summary>
        public void Reset()
        {
            nCount = 0;
        }
        /// <summary>
        /// Deletes every stored element id in one transaction and leaves the point list intact.
        /// Null ids are skipped, and a Delete that throws is ignored so the remaining ids are still
        /// tried and the transaction still commits.
        /// </summary>
        public void Destroy( Document doc)
        {
            // Start modification group 
            Transaction trans = new Transaction(doc);
            trans.Start("destroy line");
            for (int i = 0; i < nCount; i++)
            {
                Autodesk.Revit.DB.ElementId ei = pt[i].elId;

                //////// delete it
                if (ei != null)
                {
                    try
                    {
                        doc.Delete(ei);
                    }
                    catch
                    {
                    }
                }


            }
            trans.Commit();
        }

        /// <summary>
        /// Walks the points in order, keeping the last tray created in startCable and the resolved
        /// level in levelId across iterations. A branch that builds a segment moves i to the point
        /// it ended on. The for loop's i++ then steps past that point, so the next iteration starts
        /// after the segment's end.
        /// </summary>
        public void Rebuild(Document doc, FamilyInstance famStart)
        {
            Autodesk.Revit.DB.Electrical.CableTray startCable = null;

            ElementId levelId = null;

            // This value is set only by the direction tests in the point branch and is never reset
            // between segments.
            int nMode = 0;
            // famStart must carry a parameter named "Series". LookupParameter returns null when
            // the name is absent, and the AsString call would then throw.
            string seriesName = famStart.LookupParameter("Series").AsString();

            for (int i = 0; i < nCount; i++)
            {
                // determine type and position
                Autodesk.Revit.DB.XYZ pp = pt[i].pos;
                // The type string picks the branch: "START", "PT" or "CT". The last index also
                // triggers end-terminal placement, whatever its type.
                string ss1 = pt[i].type;

                // This is the default target when no later "PT" is found, and the START branch
                // also uses it as its resume index.
                int next = i + 1;


                //############################################################
                // Build Elbows and Vertical
                #region //rebuild elbow

                if (ss1 == "START")
                {
                    
                    // Find startCable
                    Autodesk.Revit.DB.ConnectorSet mpcons = famStart.MEPModel.ConnectorManager.Connectors;
                    // Only connectors not yet connected get a tray, so calling Rebuild again on an
                    // already wired start family adds nothing there.
                    if (mpcons.Size > 0)
                    {
                        foreach (Connector con in mpcons)
                        {
                            Autodesk.Revit.DB.XYZ zz1 = con.CoordinateSystem.BasisZ;
                            Autodesk.Revit.DB.XYZ yy1 = con.CoordinateSystem.BasisY;
                            Autodesk.Revit.DB.XYZ xx1 = con.CoordinateSystem.BasisX;

                            Autodesk.Revit.DB.XYZ pp1 = con.Origin;

                            // This point lies 100 units out along the connector's Z axis, and the
                            // rotation axis below is built from it.
                            Autodesk.Revit.DB.XYZ pp1a = pp1.Add(zz1.Multiply(100));

                            if (!con.IsConnected)
                            {

                                // AngleTo is unsigned, between 0 and π. The sign is set from the
                                // connector Y axis's angle to global X. For example, yy1 = (1,0,0)
                                // gives angle = π/2 and angle2 = 0, which is below π/2, so angle
                                // becomes -π/2.
                                double  angle = yy1.AngleTo(XYZ.BasisY);
                                double angle2 = yy1.AngleTo(XYZ.BasisX);

                                if (angle2 < (Math.PI / 2.0))
                                {
                                    angle = -angle;
                                }

                                // Start modification group 
                                Transaction trans = new Transaction(doc);
                                trans.Start("rebuild start");

                                // Runs inside this transaction, before the tray type id is looked
                                // up by the same series name.
                                JALREZO_Util.JALREZO_CableTrayType(doc, seriesName);

                                Autodesk.Revit.DB.ElementId eleTypeId2 =
                                    JALREZO_Util.FindCableTrayTypeId(doc, seriesName);

                                // Finds the nearset level to current height, biased towards below, not mid-way
                                var levels = JALREZO_Util.GetSortedLevels(doc);
                                // The level is chosen from pp.Z while pp still holds the START
                                // point's own position, because pp is reassigned to the next "PT"
                                // a few lines later.
                                string levelName = JALREZO_Util.GetLevelName(famStart, pp.Z, levels);
                                levelId = JALREZO_Util.FindLevelId(doc, levelName);

                                // look for next point in array
                                for (int j = i + 1 ; j < nCount ; j ++)
                                {
                                    // If no later "PT" exists, pp stays at the START point and
                                    // next stays i + 1.
                                    if (pt[j].type == "PT")
                                    {
                                        pp = pt[j].pos;
                                        next = j;
                                        break;
                                    }
                                }

                                // The tray runs from the terminal connector's origin to the target
                                // point, so its connector at pp1 is the one matched and joined
                                // below.
                                Autodesk.Revit.DB.Electrical.CableTray cm = CableTray.Create(doc, eleTypeId2, pp1, pp, levelId);

                                // Multiplying by 304.8 turns feet into millimetres. The Set calls
                                // below divide by 304.8 again, so the tray receives the family's L
                                // and H values in their original internal units.
                                double width = 304.8 * famStart.LookupParameter("L").AsDouble();
                                double height = 304.8 * famStart.LookupParameter("H").AsDouble();

                                cm.LookupParameter("JALREZO_LABEL").Set("JALREZO_LINE_L1");
                                famStart.LookupParameter("JALREZO_LABEL").Set("JALREZO_LINE_L1");

                                bool rot90 = false;

                                // rotate 90 degrees about terminal connector
                                if (Math.Abs(pp1.Z - pp.Z) > 0.001)
                                {
                                    cm.Location.Rotate(Line.CreateBound(pp1, pp1a), angle);
                                }
                                else
                                {
                                    double angleYZ = yy1.AngleTo(XYZ.BasisZ);

                                    // This is an exact floating-point comparison, so any Y axis
                                    // not exactly (0,0,1) sets rot90.
                                    if (angleYZ != 0)
                                    {
                                        rot90 = true;
                                    }
                                }

                                // With rot90 set, H goes to tray height and L to tray width;
                                // otherwise the two are swapped.
                                if(rot90)
                                {
                                    cm.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(height / 304.8);
                                    cm.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(width / 304.8);
                                }
                                else
                                {
                                    cm.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(width / 304.8);
                                    cm.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(height / 304.8);
                                }

                                // Then connect terminal and CableTray
                                foreach (Connector con2 in cm.ConnectorManager.Connectors)
                                {
                                    // Only the tray end lying within 0.001 of the terminal
                                    // connector is joined, so the far end stays free for the next
                                    // segment.
                                    if (pp1.IsAlmostEqualTo(con2.Origin, 0.001))
                                    {
                                        con.ConnectTo(con2);
                                    }
                                }

                                // This tray becomes the source for the next "PT"/"CT" segment and
                                // for end-terminal placement.
                                startCable = cm;

                                trans.Commit();

                                // For example, with points START, PT, PT, next is 1, so i becomes
                                // 1 and the loop resumes at index 2.
                                i = next;
                            }
                        }
                    }
                }
                #endregion

                #region // create point
                // Build Elbows and Vertical
                if (ss1 == "PT" || ss1 == "CT")
                {

                    // Find startCable
                    Autodesk.Revit.DB.ConnectorSet mpcons = startCable.ConnectorManager.Connectors;
                    // startCable must already exist from a START point processed earlier;
                    // otherwise this branch dereferences null.
                    if (mpcons.Size > 0)
                    {
                        foreach (Connector con in mpcons)
                        {
                            Autodesk.Revit.DB.XYZ zz1 = con.CoordinateSystem.BasisZ;
                            Autodesk.Revit.DB.XYZ yy1 = con.CoordinateSystem.BasisY;
                            Autodesk.Revit.DB.XYZ xx1 = con.CoordinateSystem.BasisX;

                            double angleX = zz1.AngleTo(XYZ.BasisX);
                            double angleY = zz1.AngleTo(XYZ.BasisY);

                            Autodesk.Revit.DB.XYZ pp1 = con.Origin;

                            // The free connector is the far end of the previous tray, because its
                            // start end was joined when that tray was built.
                            if (!con.IsConnected)
                            {
                                // Start modification group
                                Transaction trans = new Transaction(doc);
                                trans.Start("rebuild point");

                                Autodesk.Revit.DB.ElementId eleTypeId = startCable.GetTypeId();
                                // Falls back to a level named "Level 1" when no START branch has
                                // resolved a level.
                                if (levelId == null) levelId = JALREZO_Util.FindLevelId(doc, "Level 1");

                                Autodesk.Revit.DB.XYZ topTerminalPosition = pp1;

                                // The local names are crossed: width holds the tray's height
                                // parameter and height holds its width parameter. The restore step
                                // below writes them back the same way, so the tray ends up
                                // unchanged.
                                double width = startCable.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble();
                                double height = startCable.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble();
                                // A straight continuation (CASE_UP) or an unmatched direction
                                // keeps this fixed section, because only the two turn cases
                                // replace it.
                                double width2 = 0.24;

                                // look for next point in array: a "PT" is its own target, a "CT"
                                // marker takes the next "PT"
                                for (int j = i; j < nCount; j++)
                                {
                                    if (pt[j].type == "PT")
                                    {
                                        pp = pt[j].pos;
                                        next = j;
                                        break;
                                    }
                                }
                                // Six candidate points are built, each at the target's distance
                                // along ± one connector axis. Whichever candidate lands on the
                                // target gives the mode, with later tests winning. For example,
                                // pp1 = (0,0,0), yy1 = (0,1,0) and target (0,5,0) give distance 5,
                                // pp4 = (0,5,0) matches, and the mode is CASE_NORM. A zero
                                // distance matches all six, which leaves CASE_RIGHT.
                                double distance = pp1.DistanceTo(pp);
                                Autodesk.Revit.DB.XYZ pp3 = pp1.Add(zz1.Multiply(distance));
                                Autodesk.Revit.DB.XYZ pp3n = pp1.Add(zz1.Multiply(-1 * distance));
                                Autodesk.Revit.DB.XYZ pp4 = pp1.Add(yy1.Multiply(distance));
                                Autodesk.Revit.DB.XYZ pp4n = pp1.Add(yy1.Multiply(-1 * distance));
                                Autodesk.Revit.DB.XYZ pp5 = pp1.Add(xx1.Multiply(distance));
                                Autodesk.Revit.DB.XYZ pp5n = pp1.Add(xx1.Multiply(-1 * distance));

                                if (pp3.IsAlmostEqualTo(pp, 0.001)) nMode = CASE_UP;
                                if (pp3n.IsAlmostEqualTo(pp, 0.001)) nMode = CASE_UP;
                                if (pp4.IsAlmostEqualTo(pp, 0.001)) nMode = CASE_NORM;
                                if (pp4n.IsAlmostEqualTo(pp, 0.001)) nMode = CASE_NORM;
                                if (pp5.IsAlmostEqualTo(pp, 0.001)) nMode = CASE_RIGHT;
                                if (pp5n.IsAlmostEqualTo(pp, 0.001)) nMode = CASE_RIGHT;

                                // For a turn, the old connector is pulled back half the tray size
                                // and the new tray starts half a size sideways, towards the next
                                // point, leaving room for the elbow.
                                if(nMode == CASE_RIGHT)
                                {
                                    width2 = width;
                                    // For example, width = 0.5 with the target on -xx1 puts the
                                    // new tray's start 0.25 to the negative X side. The old
                                    // connector is then pulled 0.25 back along its own Z axis.
                                    topTerminalPosition = pp1.Add(xx1.Multiply((pp5n.IsAlmostEqualTo(pp, 0.001) ? -width2 : width2) / 2));
                                    con.Origin = con.Origin.Add(zz1.Multiply(-width2 / 2));
                                }
                                if (nMode == CASE_NORM)
                                {
                                    width2 = height;
                                    topTerminalPosition = pp1.Add(yy1.Multiply((pp4n.IsAlmostEqualTo(pp, 0.001) ? -width2 : width2) / 2));
                                    con.Origin = con.Origin.Add(zz1.Multiply(-width2 / 2));
                                }

                                // This tray starts at the offset point and ends at the target
                                // "PT".
                                Autodesk.Revit.DB.Electrical.CableTray cm2 = CableTray.Create(
                                    doc, eleTypeId, topTerminalPosition, pp, levelId);

                                // Both trays briefly get the same square width2 × width2 section
                                // while they are connected and the elbow is made. The swapped
                                // dimensions are restored right afterwards.
                                cm2.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(width2);
                                cm2.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(width2);
                                cm2.LookupParameter("JALREZO_LABEL").Set("JALREZO_LINE_L1");

                                startCable.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(width2);
                                startCable.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(width2);
                                
                                // Then create Elbow Fitting between CableTrays
                                foreach (Connector con2 in cm2.ConnectorManager.Connectors)
                                {
                                    if (topTerminalPosition.IsAlmostEqualTo(con2.Origin, 0.001))
                                    {
                                        // Only the new tray's connector at the offset start point
                                        // is joined to the old tray's free end.
                                        con.ConnectTo(con2);

                                        // A straight continuation gets no elbow fitting; the two
                                        // trays are simply connected.
                                        if (nMode != CASE_UP)
                                        {
                                            FamilyInstance newFitting = doc.Create.NewElbowFitting(con, con2);
                                            newFitting.LookupParameter("JALREZO_LABEL").Set("JALREZO_LINE_L1");

                                            // The fitting's parameters are matched by name. A turn
                                            // along the connector's Y axis gets the two values
                                            // crossed relative to a turn along its X axis.
                                            if (nMode == CASE_NORM)
                                            {
                                                foreach (Parameter param in newFitting.Parameters)
                                                {
                                                    if (param.Definition.Name == "Width") { param.Set(height); };
                                                    if (param.Definition.Name == "Height") { param.Set(width); };
                                                }
                                            }
                                            else
                                            {
                                                foreach (Parameter param in newFitting.Parameters)
                                                {
                                                    if (param.Definition.Name == "Width") { param.Set(width); };
                                                    if (param.Definition.Name == "Height") { param.Set(height); };
                                                }
                                            }
                                        }
                                    }
                                }

                                // caan change order of dimesions after connect
                                startCable.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(width);
                                // This puts back the dimensions that were read before the
                                // temporary square section, and gives the new tray the same
                                // section.
                                startCable.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(height);
                                cm2.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(width);
                                cm2.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(height);

                                // rotate 90 degrees about terminal connector
                                if (nMode == CASE_NORM)
                                {
                                    // The rotation happens only when the connector's Z and Y axes
                                    // give different heights at the same distance. Inside that, it
                                    // also needs the turn direction (yy1) to have a vertical
                                    // component, so that pp4 differs in Z from pp1.
                                    if (Math.Abs(pp3.Z - pp4.Z) > 0.001)
                                    {
                                        cm2.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(width);
                                        cm2.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(height);

                                        if (Math.Abs(pp1.Z - pp4.Z) > 0.001)
                                        {
                                            // The rotation axis runs along the new tray, from pp1
                                            // towards pp4. The angle's sign depends on how the
                                            // previous tray's axis, zz1, lies against global X and
                                            // Y.
                                            if (width > height)
                                            {
                                                cm2.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(height);
                                                cm2.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(width);

                                                if (angleY < (Math.PI / 2.0))
                                                {
                                                    cm2.Location.Rotate(Line.CreateBound(pp1, pp4), -angleX);
                                                }
                                                else
                                                {
                                                    cm2.Location.Rotate(Line.CreateBound(pp1, pp4), angleX);
                                                }
                                            }
                                            else
                                            {
                                                if (angleY < (Math.PI / 2.0))
                                                {
                                                    if (angleX < (Math.PI / 2.0))
                                                    {
                                                        cm2.Location.Rotate(Line.CreateBound(pp1, pp4), angleY);
                                                    }
                                                    else
                                                    {
                                                        cm2.Location.Rotate(Line.CreateBound(pp1, pp4), -angleY);
                                                    }
                                                }
                                                else
                                                {
                                                    if (angleX < (Math.PI / 2.0))
                                                    {
                                                        cm2.Location.Rotate(Line.CreateBound(pp1, pp4), angleY);
                                                    }
                                                    else
                                                    {
                                                        cm2.Location.Rotate(Line.CreateBound(pp1, pp4), -angleY);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // rotate 90 degrees about terminal connector
                                if (nMode == CASE_RIGHT)
                                {
                                    // A sideways turn whose Z and X directions lie at different
                                    // heights only gets its section swapped; it is not rotated.
                                    if (Math.Abs(pp3.Z - pp5.Z) > 0.001)
                                    {
                                        cm2.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(height);
                                        cm2.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(width);
                                    }
                                }

                                // The next segment, or the end terminal, now grows from this
                                // tray's free end.
                                startCable = cm2;

                                trans.Commit();

                                i = next;
                            }
                        }
                    }
                }
                #endregion

                #region // rebuild vertical
                // This runs when a branch has just moved i to the last point, or when the loop
                // itself reaches it. For example, with START, PT and PT, the last "PT" at index 2
                // builds its tray, leaves i at 2, and the end terminal is placed in the same
                // iteration.
                if (i == (nCount - 1))
                {


                    // Find endCable
                    Autodesk.Revit.DB.ConnectorSet mpcons = startCable.ConnectorManager.Connectors;

                    // As in the point branch, width is read from the height parameter and height
                    // from the width parameter.
                    double width = startCable.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble();
                    double height = startCable.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble();

                    if (mpcons.Size > 0)
                    {
                        foreach (Connector con in mpcons)
                        {
                            Autodesk.Revit.DB.XYZ zz1 = con.CoordinateSystem.BasisZ;
                            Autodesk.Revit.DB.XYZ yy1 = con.CoordinateSystem.BasisY;
                            Autodesk.Revit.DB.XYZ xx1 = con.CoordinateSystem.BasisX;
                            Autodesk.Revit.DB.XYZ pp1 = con.Origin;
                            // This is the point 10 units out along the tray connector's Z axis.
                            // After the rotations it is compared with the terminal's own axis to
                            // decide on a final flip.
                            Autodesk.Revit.DB.XYZ pp2 = pp1.Add(zz1.Multiply(10));

                            if (!con.IsConnected)
                            {
                                // Start modification group 
                                Transaction trans = new Transaction(doc);

                                trans.Start("place END terminal");

                                double heightShift = 0;

                                FilteredElementCollector collector = new FilteredElementCollector(doc)
                                    .OfClass(typeof(Family));

                                Autodesk.Revit.DB.Family fam = null;

                                // The family name is resolved from the tray's Name. A null result
                                // commits the empty transaction and moves on to the next
                                // connector, with no terminal placed.
                                string fileName = App.Globals.series.GetRFA(startCable.Name);

                                if (fileName == null)
                                {
                                    trans.Commit();
                                    continue;
                                }

                                // If several families share the name, the last one wins; if none
                                // does, the family is not loaded and no terminal is placed.
                                foreach (Element e in collector)
                                {
                                    if (e.Name == fileName)
                                    {
                                        fam = e as Family;
                                    }
                                }

                                // Error code E20 is shown and this connector is skipped. The
                                // transaction is committed first, so it is not left open.
                                if (fam == null)
                                {
                                    trans.Commit();
                                    JALREZO_Util.ShowError("E20", "");
                                    continue;
                                }

                                FamilySymbol symbol = null;

                                // Every symbol of the family is activated, and the last one in the
                                // id list is placed. A family with no symbols leaves symbol null.
                                foreach (ElementId symbolId in fam.GetFamilySymbolIds())
                                {
                                    symbol = doc.GetElement(symbolId) as FamilySymbol;

                                    // make sure symbol is activated
                                    symbol.Activate();
                                }

                                // The terminal is placed unrotated at the tray's free end, and the
                                // separate transactions below then turn it to match the tray.
                                FamilyInstance fi =   doc.Create.NewFamilyInstance(pp1, symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);


                                fi.LookupParameter("JALREZO_LABEL").Set("JALREZO_LINE_L1");

                                fi.LookupParameter("Series").Set(startCable.Name);

                                // The placement is committed before the connectors are read. Each
                                // of the four rotation steps then reuses this Transaction object
                                // with its own Start and Commit.
                                trans.Commit();

                                // transaction to connect and rotate terminal 
                                ConnectorSet mpcons2 = fi.MEPModel.ConnectorManager.Connectors;
                                if (mpcons2.Size > 0)
                                {
                                    foreach (Connector con2 in mpcons2)
                                    {
                                        Autodesk.Revit.DB.XYZ zz2 = con2.CoordinateSystem.BasisZ;
                                        Autodesk.Revit.DB.XYZ yy2 = con2.CoordinateSystem.BasisY;
                                        Autodesk.Revit.DB.XYZ xx2 = con2.CoordinateSystem.BasisX;

                                        Autodesk.Revit.DB.XYZ pp21 = pp1.Add(zz2.Multiply(10));
                                        Autodesk.Revit.DB.XYZ pp41 = pp1.Add(xx2.Multiply(10));


                                        trans.Start("rotate END terminal");

                                        // The first step aligns the terminal connector's X axis
                                        // with the tray connector's X axis. It rotates about the
                                        // terminal's own Z axis through pp1.
                                        double angleX = xx2.AngleTo(xx1);
                                        double angleY = xx2.AngleTo(yy1);

                                        // fix weird angle sign change at right angle, up to rounding
                                        if (Math.Abs(angleY - Math.PI / 2.0) < JALREZO_Util._eps)
                                        {
                                            // The sign of angleX is flipped when the terminal's X
                                            // axis is within JALREZO_Util._eps of perpendicular to
                                            // the tray's Y axis.
                                            angleX = -angleX;
                                        }


                                        // rotate about End cable connector
                                        Autodesk.Revit.DB.Line axis = Autodesk.Revit.DB.
                                            Line.CreateBound(pp1, pp21);

                                        ElementTransformUtils.RotateElement(doc, fi.Id, axis, angleX);
                                        trans.Commit();

                                        // rotate TOP
                                        trans.Start("rotate0");
                                        // The basis vectors are re-read after every rotation
                                        // because RotateElement changes the connector's coordinate
                                        // system. Each step works on the terminal's current
                                        // orientation.
                                        zz2 = con2.CoordinateSystem.BasisZ;
                                        yy2 = con2.CoordinateSystem.BasisY;
                                        xx2 = con2.CoordinateSystem.BasisX;
                                        

                                        pp21 = pp1.Add(zz2.Multiply(10));
                                        pp41 = pp1.Add(xx2.Multiply(10));

                                        // The second step tilts the terminal about its X axis by
                                        // the unsigned angle between its Z axis and the tray's Z
                                        // axis.
                                        double angleC = zz2.AngleTo(zz1);
                                        // rotate about End cable connector
                                        Autodesk.Revit.DB.Line axis41 = Autodesk.Revit.DB.
                                            Line.CreateBound(pp1, pp41);

                                        ElementTransformUtils.RotateElement(doc, fi.Id, axis41, angleC);

                                        trans.Commit();



                                        // rotate TOP
                                        trans.Start("rotate1");
                                        zz2 = con2.CoordinateSystem.BasisZ;
                                        yy2 = con2.CoordinateSystem.BasisY;
                                        xx2 = con2.CoordinateSystem.BasisX;

                                        pp21 = pp1.Add(zz2.Multiply(10));
                                        // rotate about End cable connector
                                        Autodesk.Revit.DB.Line axis2 = Autodesk.Revit.DB.
                                            Line.CreateBound(pp1, pp21);

                                        angleY = yy2.AngleTo(yy1);
                                        // Tray names starting with "MR" or "MS" measure the roll
                                        // from the terminal's X axis instead of its Y axis. Such
                                        // names must have at least two characters.
                                        if (startCable.Name.Substring(0, 2) == "MR" || startCable.Name.Substring(0, 2) == "MS")
                                        {
                                            angleY = xx2.AngleTo(yy1);
                                        }
                                        double angleYz = 0;

                                        // For a tray wider than it is tall, the roll is reduced by
                                        // 90°. For example, width 0.3 and height 0.1 rotate by
                                        // angleY − π/2.
                                        if (width > height)
                                        {
                                            angleYz = 90.0 * (Math.PI / 180.0);
                                        }

                                        // The third step rolls the terminal about its current Z
                                        // axis through pp1.
                                        ElementTransformUtils.RotateElement(doc, fi.Id, axis2, angleY - angleYz);
                                        trans.Commit();

                                        // align z-direction all the way around
                                        trans.Start("rotate2");
                                        zz2 = con2.CoordinateSystem.BasisZ;

                                        pp21 = pp1.Add(zz2.Multiply(10));

                                        // If the terminal's Z axis now points the same way as the
                                        // tray connector's, the terminal is turned half a turn.
                                        // The axis used is the one built from the X axis read in
                                        // the second step, which leaves the two facing opposite
                                        // ways.
                                        if (pp21.IsAlmostEqualTo(pp2, 0.001))
                                        {
                                            ElementTransformUtils.RotateElement(doc,
                                                fi.Id, axis41, Math.PI);
                                        }

                                        // The terminal is moved along the tray axis by
                                        // heightShift, which is set to zero earlier.
                                        ElementTransformUtils.MoveElement(doc, fi.Id, zz1.Multiply(heightShift));
                                        // The terminal is connected to the tray's free end only
                                        // after all rotations, inside the last transaction.
                                        con2.ConnectTo(con);
                                        
                                        trans.Commit();
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
        }
        #endregion
    }
}
