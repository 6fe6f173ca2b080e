/*
 * Drives the add-in's path commands on runs laid as a user would lay them. LineTest starts the
 * add-in, prepares the project, and offers helpers for the routines: placing a START terminal,
 * laying a run through the shared App.Globals.guLine, building a closed loop of trays, writing
 * test families from text, and counting messages in the output. RunTests passes a picked element
 * id to JALREZO_RotatePath, JALREZO_EndPath and JALREZO_ForgePath. It then checks the rebuilt
 * point list, the tray types and labels, where the elbows and END terminals stand, how connectors
 * are joined, and which Error codes are reported.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Xunit;

namespace LorroRel.Tests
{
    /// <summary>Runs as a user makes them: a START of a series family, and a run laid from it by the add-in's line.</summary>
    public abstract class LineTest : AddinTest
    {
        /// <summary>
        /// Each test begins with the add-in started and the project prepared, so the series tables,
        /// the tray type and the JALREZO parameters exist before any run is laid.
        /// </summary>
        protected LineTest()
        {
            Start();
            JALREZO_Util.JALREZO_Initialize(app, doc);
        }

        /// <summary>
        /// Places a terminal from the routing folder at the origin and sets its Series, which the
        /// path commands read to choose the tray type and the END family.
        /// </summary>
        protected FamilyInstance PlaceStart(string family = "JALREZO_TERMINAL_XCP-HP", string tag = "XCP-HP 2500A AL") => Add(() =>
        {
            var fi = doc.Create.NewFamilyInstance(XYZ.Zero, Symbol("c:\\JALREZO_Zucchini\\REVITM\\families\\routing\\" + family + ".rfa"), StructuralType.NonStructural);
            fi.LookupParameter("Series").Set(tag);
            return fi;
        });

        /// <summary>
        /// guLine is shared global state, so it is reset before the new points are added. Otherwise
        /// points from an earlier run or command would stay in front of these.
        /// </summary>
        protected void Lay(FamilyInstance start, params XYZ[] points)
        {
            var line = App.Globals.guLine;
            line.Reset();
            // The START point is taken from the terminal's own location, then each given point is
            // added as a PT, and Rebuild lays the trays and elbows in order from the start.
            line.Add("START", ((LocationPoint)start.Location).Point, null);
            foreach (var p in points) line.Add("PT", p, null);
            line.Rebuild(doc, start);
        }

        protected T[] All<T>() where T : Element => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToArray();
        protected FamilyInstance[] Fittings() => All<FamilyInstance>().Where(f => f.Symbol.Family.Name.StartsWith("JALREZO_CT_elbow")).ToArray();
        /// <summary>
        /// Uses Single, so it throws unless exactly one terminal other than the START is in the
        /// project; tests that expect no END must not call it.
        /// </summary>
        protected FamilyInstance End(FamilyInstance start) => All<FamilyInstance>().Single(f => f != start && f.Symbol.Family.Name.StartsWith("JALREZO_TERMINAL"));
        protected static Connector Only(ConnectorSet set) => set.Cast<Connector>().Single();
        /// <summary>
        /// Expects exactly one unconnected connector, meaning a tray joined at one end only.
        /// </summary>
        protected static Connector Free(CableTray t) => t.ConnectorManager.Connectors.Cast<Connector>().Single(c => !c.IsConnected);
        protected static Connector[] Partners(Connector c) => c.AllRefs.Cast<Connector>().ToArray();

        /// <summary>A family of the given file text, written to the routing folder, placed at the origin.</summary>
        protected FamilyInstance Place(string name, string text)
        {
            // The text written into the family file uses semicolon-separated lines (category,
            // parameter, connector with origin and two directions), which the test host reads when
            // Symbol loads the path.
            string path = "c:\\JALREZO_Zucchini\\REVITM\\families\\routing\\" + name + ".rfa";
            File.WriteAllText(path, text);
            return Add(() => doc.Create.NewFamilyInstance(XYZ.Zero, Symbol(path), StructuralType.NonStructural));
        }

        protected FamilyInstance Furniture() => Place("DESK", "category;OST_Furniture\n");

        /// <summary>A loop: trays up 3 ft from both connectors of a component (its file text then two connectors),
        /// and one across between their tops.</summary>
        protected FamilyInstance Ring(string text)
        {
            // The two connectors sit at (0,0,0) and (1,0,0), both facing +Z, so trays can rise
            // from each of them.
            var fi = Place("RING", text + "connector;0,0,0;0,0,1;1,0,0\nconnector;1,0,0;0,0,1;1,0,0\n");
            return Add(() =>
            {
                var type = JALREZO_Util.FindCableTrayTypeId(doc, "Cable Tray with Fittings");
                // Tray one runs a→d up from the first connector, tray two runs d→c across the top,
                // and tray three runs c→b down to the second connector, closing the loop.
                XYZ a = XYZ.Zero, b = XYZ.BasisX, c = new XYZ(1, 0, 3), d = new XYZ(0, 0, 3);
                var ends = fi.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Concat(new[] { a, d, c }.Zip(new[] { d, c, b },
                    (from, to) => CableTray.Create(doc, type, from, to, ElementId.InvalidElementId)).SelectMany(t => t.ConnectorManager.Connectors.Cast<Connector>())).ToList();
                // At each of the four corners exactly two connector origins coincide. At a and b
                // it is a component connector and a tray end; at c and d it is two tray ends. Each
                // pair is connected, so every connector in the loop is joined.
                foreach (var p in new[] { a, b, c, d })
                {
                    var two = ends.Where(x => x.Origin.IsAlmostEqualTo(p, 1e-9)).ToArray();
                    two[0].ConnectTo(two[1]);
                }
                return fi;
            });
        }

        /// <summary>
        /// Counts occurrences rather than testing for presence, so a test can check that a message
        /// was added once more. Regex.Escape makes the text match literally.
        /// </summary>
        protected int Shown(string text) => System.Text.RegularExpressions.Regex.Matches(output.ToString(), System.Text.RegularExpressions.Regex.Escape(text)).Count;

        /// <summary>A run up 3 ft then 4 ft along X: terminal, tray, elbow, tray, END.</summary>
        protected FamilyInstance UpThenRight()
        {
            var start = PlaceStart();
            Lay(start, new XYZ(0, 0, 3), new XYZ(4, 0, 3));
            return start;
        }
    }

    public class RunTests : LineTest
    {
        [Fact]
        public void AdjustLineFormatLaysTheRunAgainInItsSeries()
        {
            var start = UpThenRight();
            int before = All<Element>().Length;
            // The START id is passed as the pick. The command rebuilds the run and leaves the new
            // point list in guLine.
            Assert.Equal(Result.Succeeded, Run<JALREZO_RotatePath>(start.Id.ToString()));

            var pts = App.Globals.guLine.pt;
            // The trace is START, CT for the first tray, PT at the corner (0,0,3), CT for the
            // second tray, then PT at the end (4,0,3).
            Assert.Equal(new[] { "START", "CT", "PT", "CT", "PT" }, pts.Take(5).Select(p => p.type));
            Assert.True(pts[2].pos.IsAlmostEqualTo(new XYZ(0, 0, 3), 1e-9) && pts[4].pos.IsAlmostEqualTo(new XYZ(4, 0, 3), 1e-9));
            // The list is closed by a null entry after the last point, which is why other tests
            // use TakeWhile on null.
            Assert.Null(pts[5]);

            // An unchanged element count means the run was rebuilt like for like: two trays, one
            // elbow and one END.
            Assert.Equal(before, All<Element>().Length);
            var trays = All<CableTray>();
            Assert.Equal(2, trays.Length);
            Assert.All(trays, t => Assert.Equal("XCP-HP 2500A AL", t.Name));
            Assert.All(trays, t => Assert.Equal("JALREZO_LINE_L1", t.LookupParameter("JALREZO_LABEL").AsString()));
            var elbow = Fittings().Single();
            Assert.Equal("JALREZO_CT_elbow_VERT", elbow.Name);
            Assert.Equal(2, elbow.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Count(c => c.IsConnected));
            var end = End(start);
            var endConnector = Only(end.MEPModel.ConnectorManager.Connectors);
            Assert.True(endConnector.Origin.IsAlmostEqualTo(new XYZ(4, 0, 3), 1e-9));
            // The END connector faces -X, back into the tray that arrives along +X.
            Assert.True(endConnector.CoordinateSystem.BasisZ.IsAlmostEqualTo(new XYZ(-1, 0, 0), 1e-9));
            Assert.Equal(trays[1], Partners(endConnector).Single().Owner);
            Assert.Equal("XCP-HP 2500A AL", end.LookupParameter("Series").AsString());
            // The first tray's height is 0.6 ft, taken from the START's series.
            Assert.Equal(0.6, trays[0].get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble(), 9);
        }

        [Fact]
        public void AdjustLineFormatNeedsAConnectorAndASeries()
        {
            // This terminal has a Series but no connector line, so the command reports E19. The
            // meter below has a connector but no Series parameter, so it reports E21. Both runs
            // still return Succeeded.
            var start = Place("JALREZO_TERMINAL_NONE", "category;-2008150\nparameter;Series;\"XCP-HP 2500A AL\"\n");
            Assert.Equal(Result.Succeeded, Run<JALREZO_RotatePath>(start.Id.ToString()));
            Assert.Contains("Error E19: ", output.ToString());
            var meter = Place("METER", "category;-2001040\nconnector;0,0,0;0,0,1;0,1,0\n");
            Assert.Equal(Result.Succeeded, Run<JALREZO_RotatePath>(meter.Id.ToString()));
            Assert.Contains("Error E21: ", output.ToString());
        }

        [Fact]
        public void AdjustLineFormatWalksALoopOnce()
        {
            // The START's L and H are given here, so the loop's trays get a size.
            var start = Ring("category;-2008150\nparameter;Series;\"XCP-HP 2500A AL\"\nparameter;L;0.3\nparameter;H;0.2\n");
            Assert.Equal(Result.Succeeded, Run<JALREZO_RotatePath>(start.Id.ToString()));
            // Up, across, then down the other side to the START, where the walk stops; the START's second branch finds its tray walked.
            Assert.Equal(new[] { "START", "CT", "CT", "PT", "CT", "PT", "START" }, App.Globals.guLine.pt.TakeWhile(p => p != null).Select(p => p.type));
            // The walk returns to the START and must not treat it as a second END, so the START is
            // still in the project.
            Assert.Contains(start, All<FamilyInstance>());
        }

        [Fact]
        public void AdjustLineFormatKeepsEveryPointOfAStraightJoint()
        {
            var start = PlaceStart();
            // (0,0,3) lies straight on the line from the origin to (0,0,6), so it gets no elbow.
            // The first two trays join directly there, and the only elbow stands at (0,0,6).
            Lay(start, new XYZ(0, 0, 3), new XYZ(0, 0, 6), new XYZ(4, 0, 6));
            var trays = All<CableTray>();
            Assert.Equal(3, trays.Length);
            Assert.Contains(Partners(trays[0].ConnectorManager.Connectors.Cast<Connector>().Single(c => c.Id == 1)), c => c.Owner == trays[1]);
            Assert.Single(Fittings());

            Assert.Equal(Result.Succeeded, Run<JALREZO_RotatePath>(start.Id.ToString()));
            // After the rebuild the point list still holds a PT for the straight joint as well as
            // for the corner, so the run keeps three trays.
            Assert.Equal(new[] { "START", "CT", "CT", "PT", "PT", "CT", "PT" }, App.Globals.guLine.pt.Take(7).Select(p => p.type));
            Assert.Equal(3, All<CableTray>().Length);
            Assert.True(((LocationPoint)Fittings().Single().Location).Point.IsAlmostEqualTo(new XYZ(0, 0, 6), 1e-9));
            Assert.True(Only(End(start).MEPModel.ConnectorManager.Connectors).Origin.IsAlmostEqualTo(new XYZ(4, 0, 6), 1e-9));
        }

        [Fact]
        public void TurnsAlongTheConnectorAxesOffsetTheNewTrayTowardsTheTurn()
        {
            // Along BasisY the new tray starts half the START's H (0.4 ft) sideways, along BasisX half its L (0.6 ft),
            // on the side of the next point; the old end is pulled back as much.
            Turn(new XYZ(0, 5, 3), new XYZ(0, 0, 2.8), new XYZ(0, 0.2, 3));
            Turn(new XYZ(0, -5, 3), new XYZ(0, 0, 2.8), new XYZ(0, -0.2, 3));
            Turn(new XYZ(-4, 0, 3), new XYZ(0, 0, 2.7), new XYZ(-0.3, 0, 3));
            // The first elbow, made by the turn along Y, takes the START's H (0.4) as its width.
            Assert.Equal(0.4, Fittings()[0].LookupParameter("Width").AsDouble(), 9);
        }

        void Turn(XYZ to, XYZ pulledBack, XYZ newStart)
        {
            // Several runs are laid in one project, so trays made before this call are skipped,
            // and Fittings().Last() is taken as this run's elbow.
            int before = All<CableTray>().Length;
            Lay(PlaceStart(), new XYZ(0, 0, 3), to);
            var trays = All<CableTray>().Skip(before).ToArray();
            Assert.True(((Line)((LocationCurve)trays[0].Location).Curve).GetEndPoint(1).IsAlmostEqualTo(pulledBack, 1e-9));
            Assert.True(((Line)((LocationCurve)trays[1].Location).Curve).GetEndPoint(0).IsAlmostEqualTo(newStart, 1e-9));
            var elbow = Fittings().Last();
            Assert.True(((LocationPoint)elbow.Location).Point.IsAlmostEqualTo(new XYZ(0, 0, 3), 1e-9));
            // The elbow's own connectors must lie on both cut-back tray ends, which shows it
            // bridges the gap the offsets leave.
            var ends = elbow.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(c => c.Origin).ToArray();
            Assert.Contains(ends, e => e.IsAlmostEqualTo(pulledBack, 1e-9));
            Assert.Contains(ends, e => e.IsAlmostEqualTo(newStart, 1e-9));
        }

        [Fact]
        public void CloseSegmentPlacesTheSeriesEndAtTheFreeEnd()
        {
            var start = UpThenRight();
            // Deleting the END leaves the second tray with a free end at (4,0,3), which EndPath
            // must find.
            Add(() => { doc.Delete(End(start).Id); return start; });
            var tray = All<CableTray>()[1];
            Assert.Equal(Result.Succeeded, Run<JALREZO_EndPath>(tray.Id.ToString()));
            var c = Only(End(start).MEPModel.ConnectorManager.Connectors);
            Assert.True(c.Origin.IsAlmostEqualTo(new XYZ(4, 0, 3), 1e-9));
            Assert.True(c.CoordinateSystem.BasisZ.IsAlmostEqualTo(new XYZ(-1, 0, 0), 1e-9));
            // BasisY points up, so the rebuilt END is turned as well as placed, not just placed at
            // the right point.
            Assert.True(c.CoordinateSystem.BasisY.IsAlmostEqualTo(new XYZ(0, 0, 1), 1e-9));
            Assert.Equal(tray, Partners(c).Single().Owner);
        }

        [Fact]
        public void CloseSegmentNeedsASeriesTrayPick()
        {
            var start = PlaceStart();
            // This tray has no JALREZO_LABEL and no series, so EndPath cancels on it. Picking the
            // START is accepted but adds nothing; the element count checks both.
            var tray = Add(() => CableTray.Create(doc, JALREZO_Util.FindCableTrayTypeId(doc, "Cable Tray with Fittings"), XYZ.Zero, XYZ.BasisX, ElementId.InvalidElementId));
            int count = All<Element>().Length;
            Assert.Equal(Result.Cancelled, Run<JALREZO_EndPath>(tray.Id.ToString()));
            Assert.Equal(Result.Succeeded, Run<JALREZO_EndPath>(start.Id.ToString()));
            Assert.Equal(count, All<Element>().Length);
        }

        [Fact]
        public void ARunOfASeriesWhoseTerminalIsNotLoadedGetsNoEnd()
        {
            // The START's Series set by hand to a series whose terminal family the project doesn't hold.
            var start = PlaceStart(tag: "MR 1000A AL");
            Lay(start, new XYZ(0, 0, 3));
            var tray = All<CableTray>().Single();
            Assert.Equal("MR 1000A AL", tray.Name);
            // The tray is still typed after the series, but its terminal cannot be placed. E20 is
            // shown once when the run is laid and once more when EndPath cancels, and no END
            // appears.
            Assert.Equal(1, Shown("Error E20: "));
            Assert.Equal(Result.Cancelled, Run<JALREZO_EndPath>(tray.Id.ToString()));
            Assert.Equal(2, Shown("Error E20: "));
            Assert.Equal(new[] { start }, All<FamilyInstance>());
        }

        [Fact]
        public void MergeElbowEndsTheRunWhereTheElbowStood()
        {
            var start = UpThenRight();
            var second = All<CableTray>()[1];
            // Leaves the elbow joined to the first tray only. ForgePath then removes the elbow and
            // extends that tray's free end to the corner (0,0,3).
            Add(() => { doc.Delete(End(start).Id); doc.Delete(second.Id); return start; });
            var elbow = Fittings().Single();
            Assert.Equal(Result.Succeeded, Run<JALREZO_ForgePath>(elbow.Id.ToString()));
            Assert.Empty(Fittings());
            Assert.True(Free(All<CableTray>().Single()).Origin.IsAlmostEqualTo(new XYZ(0, 0, 3), 1e-9));
        }

        [Fact]
        public void MergeElbowRefusesAJoinedElbowOrAnotherFitting()
        {
            var start = UpThenRight();
            // An elbow joined on both sides is refused with E08. The START and a furniture family,
            // which are not elbows, are each refused with E07, and the elbow stays in place.
            Assert.Equal(Result.Succeeded, Run<JALREZO_ForgePath>(Fittings().Single().Id.ToString()));
            Assert.Contains("Error E08: ", output.ToString());
            Assert.Equal(Result.Succeeded, Run<JALREZO_ForgePath>(start.Id.ToString()));
            Assert.Equal(1, Shown("Error E07: "));
            Assert.Equal(Result.Succeeded, Run<JALREZO_ForgePath>(Furniture().Id.ToString()));
            Assert.Equal(2, Shown("Error E07: "));
            Assert.Single(Fittings());
        }
    }
}
