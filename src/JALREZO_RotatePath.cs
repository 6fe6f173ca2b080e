/*
 * Lets the user pick a starting family instance and traces the cable tray run attached to it,
 * collecting points into the shared guide line App.Globals.guLine. The guide line is then
 * destroyed and rebuilt from that instance. Execute resets the guide line, records a START entry
 * for each connector of the start, and follows every End-type partner into ReadNext. ReadNext
 * recurses through fittings and trays, adding PT entries for fitting locations and tray connector
 * points and a CT entry for each tray it enters. The visited set keeps any element from being
 * walked twice.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace LorroRel
{
    /// <summary>
    /// In manual mode Revit opens no transaction around the command, so any model change must open
    /// its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class JALREZO_RotatePath : IExternalCommand
    {
        public const int CASE_CANCEL = 0;
        public const int CASE_UP = 1;
        public const int CASE_NORM = 2;
        public const int CASE_RIGHT = 3;
        // Elements the walk has reached.
        System.Collections.Generic.HashSet<int> visited = new System.Collections.Generic.HashSet<int>();
        /// <summary>
        /// Walks the run recursively from element e, entered through in_conn, and appends points to
        /// the guide line in traversal order. prevType is the type name of the element the walk
        /// came from. The walk stops where a connector is unconnected or has no End-type partner,
        /// and at an element it has already reached, so a loop in the run ends there.
        /// </summary>
        public void ReadNext(Document doc, Element e, Connector in_conn, string prevType)
        {
            // HashSet.Add returns false for an id that is already present, so this one call both
            // tests and marks the element.
            if (!visited.Add(e.Id.IntegerValue)) { return; }
            string typename = e.GetType().Name;
            if (typename == "FamilyInstance")
            {
                FamilyInstance fi = e as FamilyInstance;
                LocationPoint lp = fi.Location as LocationPoint;
                XYZ pt = lp.Point;
                // in_conn belongs to e, so the point is tagged with e's own id.
                App.Globals.guLine.Add("PT", pt, in_conn.Owner.Id);
                ConnectorSet nextConnectorSet = fi.MEPModel.ConnectorManager.Connectors;
                if (nextConnectorSet.Size > 0)
                {
                    foreach (Connector next_conn in nextConnectorSet)
                    {
                        // The connector the walk came in through is skipped, so the walk does not
                        // turn back toward the previous element.
                        if (next_conn.Id.Equals(in_conn.Id)) { continue; }
                        if (next_conn.IsConnected)
                        {
                            foreach (Connector next_other_conn in next_conn.AllRefs)
                            {
                                // AllRefs can list references that are not End connections, such
                                // as logical links, and connectors owned by the same element. Only
                                // End connectors on another element continue the walk.
                                if (next_other_conn.ConnectorType != ConnectorType.End || next_other_conn.Owner.Id.IntegerValue.Equals(next_conn.Owner.Id.IntegerValue))
                                { continue; }
                                Element nextElement = doc.GetElement(next_other_conn.Owner.Id);
                                // typename is passed as prevType, so the next element sees
                                // "FamilyInstance" and knows it was reached from a fitting.
                                ReadNext(doc, nextElement, next_other_conn, typename);
                            }
                        }
                    }
                }
            }
            else if (typename == "CableTray")
            {
                CableTray ct = e as CableTray;
                ConnectorSet nextConnectorSet = ct.ConnectorManager.Connectors;
                // The CT entry carries a zero point and the tray's id, and marks where this tray's
                // points begin in the list.
                App.Globals.guLine.Add("CT", new XYZ(0, 0, 0), in_conn.Owner.Id);
                if (nextConnectorSet.Size > 0)
                {
                    foreach (Connector next_conn in nextConnectorSet)
                    {
                        if (next_conn.Id.Equals(in_conn.Id))
                        {
                            // A fitting has already added its location point, so only a joint from
                            // tray to tray needs the entry connector's origin recorded as a point.
                            if (prevType == "CableTray")
                            {
                                XYZ ct_pt = next_conn.Origin;
                                App.Globals.guLine.Add("PT", ct_pt, in_conn.Owner.Id);
                            }
                        }
                        else
                        {
                            if (next_conn.IsConnected)
                            {
                                foreach (Connector next_other_conn in next_conn.AllRefs)
                                {
                                    if (next_other_conn.ConnectorType != ConnectorType.End || next_other_conn.Owner.Id.IntegerValue.Equals(next_conn.Owner.Id.IntegerValue))
                                    { continue; }
                                    Element nextElement = doc.GetElement(next_other_conn.Owner.Id);
                                    ReadNext(doc, nextElement, next_other_conn, typename);
                                }
                            }
                            else
                            {
                                // An unconnected far end closes the run at that side, and its
                                // origin becomes the last point of that branch.
                                XYZ ct_pt = next_conn.Origin;
                                App.Globals.guLine.Add("PT", ct_pt, in_conn.Owner.Id);
                            }
                        }
                    }
                }
            }
            else
            {
                // Any other element type is shown by name and ends that branch without adding a
                // point.
                TaskDialog.Show("Sync", typename);
            }
        }
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Application app = uiapp.Application;
            Document doc = uidoc.Document;

            // Runs before the message lookup and the guide line use below.
            JALREZO_Util.JALREZO_Initialize(app, doc);

            Reference r = uidoc.Selection.PickObject(ObjectType.Element, JALREZO_Util.GetMessage("ID_PROMPT_SELECTSTART"));
            Element e_start = null;
            if (r != null)
            {
                e_start = doc.GetElement(r);
                // Only a FamilyInstance start is walked; any other picked element ends the command
                // with success and no walk.
                string typename = e_start.GetType().Name;
                // Cleared so that entries from an earlier run are not mixed with this one.
                App.Globals.guLine.Reset();
                if (typename == "FamilyInstance")
                {
                    FamilyInstance fi_start = e_start as FamilyInstance;
                    // The walk begins at the START, so a loop back to it ends there.
                    visited.Add(fi_start.Id.IntegerValue);
                    LocationPoint lp = fi_start.Location as LocationPoint;
                    // A family with no "Series" parameter gives no series and cannot begin a line.
                    string series = fi_start.LookupParameter("Series")?.AsString();
                    // The command shows error E21 and still reports success.
                    if (series == null) { JALREZO_Util.ShowError("E21", ""); return Result.Succeeded; }
                    ConnectorSet connectorSet = fi_start.MEPModel.ConnectorManager.Connectors;
                    if (connectorSet.Size > 0)
                    {
                        foreach (Connector conn in connectorSet)
                        {
                            XYZ z = conn.CoordinateSystem.BasisZ;
                            XYZ y = conn.CoordinateSystem.BasisY;
                            XYZ x = conn.CoordinateSystem.BasisX;
                            XYZ pt = lp.Point;
                            // START is added once per connector, always at the start's location
                            // point. Example: a tee with three connectors gives three START
                            // entries, each followed by the points of the branch behind that
                            // connector.
                            App.Globals.guLine.Add("START", pt, null);
                            if (conn.IsConnected)
                            {
                                foreach (Connector next_conn in conn.AllRefs)
                                {
                                    // Same filter as in ReadNext: End type, and a different owner
                                    // from the start.
                                    if (next_conn.ConnectorType != ConnectorType.End || next_conn.Owner.Id.IntegerValue.Equals(conn.Owner.Id.IntegerValue))
                                    { continue; }
                                    Element nextElement = doc.GetElement(next_conn.Owner.Id);
                                    // typename here is "FamilyInstance", so a tray entered
                                    // directly from the start does not add its entry connector
                                    // origin.
                                    ReadNext(doc, nextElement, next_conn, typename);
                                }
                            }
                        }
                        // Runs only after the branch of every connector has been walked, so
                        // Rebuild gets the complete list, and Destroy comes before it.
                        App.Globals.guLine.Destroy(doc);
                        App.Globals.guLine.Rebuild(doc, fi_start);
                    } //connectorSet.Size
                    else
                    {
                        // A start without connectors cannot begin a line, so the command shows E19
                        // and returns success.
                        JALREZO_Util.ShowError("E19", "");
                        return Result.Succeeded;
                    }
                }
            }   // r != null

            return Result.Succeeded;
        }
    }
}
