namespace LorroRel {
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Electrical;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using Application = Autodesk.Revit.ApplicationServices.Application;

		/// <summary>
		/// Manual mode means the command opens its own transactions; each placement and rotation
		/// pass below commits separately.
		/// </summary>
		[Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
        public class JALREZO_EndPath : IExternalCommand {

            public const int CASE_CANCEL = 0;
            public const int CASE_UP = 1;
            public const int CASE_NORM = 2;
            public const int CASE_RIGHT = 3;
            /// <summary>
            /// For each free end of a picked cable tray, places the series' end-cap family, turns
            /// it in three passes, flips it if needed, and connects it. Only an unknown series, or
            /// one whose family is not loaded, returns Cancelled, and caps already committed at
            /// earlier ends stay in the model.
            /// </summary>
            public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
                /*
                 * SETUP SOME FIELDS AND VARS ---------------------------
                 */
                UIApplication uiapp = commandData.Application;

                UIDocument RevitUIDocument = uiapp.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
                Document doc = RevitUIDocument.Document;

                //InitialConfig Load
                JALREZO_Util.JALREZO_Initialize(app, doc);

                /**
                 * Create a Selection Reference for UI selection
                 * Access the element we needs
                 */
                Selection selection = RevitUIDocument.Selection;
                Reference picked_terminal = selection.PickObject(ObjectType.Element, JALREZO_Util.GetMessage("ID_PROMPT_SELECTEND"));
                Element element = null;
                if (picked_terminal!=null) {
                    element = doc.GetElement(picked_terminal);
                    string type = element.GetType().Name;
                    // Compares the exact runtime type name, so only CableTray itself matches, not
                    // a subclass.
                    if (type == "CableTray") {

                        
                        CableTray currentCableTray = element as CableTray;

                        ConnectorSet connectors = currentCableTray.ConnectorManager.Connectors;
                        // Depth and width are in Revit internal units. They are only compared with
                        // each other, so the unit does not matter.
                        double tray_depth = element.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble();
                        double tray_width = element.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble();

                        /*
                         * CABLE TRAY PLACEMENT
                         */
                        if (connectors.Size > 0) {
                            foreach (Connector conn in connectors) {


                                XYZ basisZ = conn.CoordinateSystem.BasisZ;
                                XYZ basisY = conn.CoordinateSystem.BasisY;
                                XYZ basisX = conn.CoordinateSystem.BasisX;


                                XYZ org = conn.Origin;
                                // Points 10 ft along each tray connector axis. Line.CreateBound
                                // needs two distinct endpoints, and nod is used again in the final
                                // facing check.
                                XYZ nod = org.Add(basisZ.Multiply(10));

                                // Ends that already have a connection get no cap.
                                if (!conn.IsConnected) {

                                    /**
                                     * TRANSACTION -- PLACE THE NEW TERMINAL CAP
                                     */
                                    Transaction ta = new Transaction(doc);
                                    ta.Start("place END terminal");
                                    // Stays 0, so the closing move leaves the cap at the tray
                                    // connector origin.
                                    double distance = 0;

                                    FilteredElementCollector col = new FilteredElementCollector(doc)
                                        .OfClass(typeof(Family));
                                    Family currentFam = null;
                                    string famName = App.Globals.series.GetRFA(element.Name);
                                    // Rolling back drops only this end's open transaction. Caps
                                    // committed for earlier ends remain.
                                    if (famName == null) { ta.RollBack(); return Result.Cancelled; }
                                    // If several families share the name, the last one found is
                                    // used.
                                    foreach (Element e in col) {
                                        if (e.Name == famName) {
                                            currentFam = e as Family;
                                        }
                                    }
                                    // A family not loaded in the project places no cap.
                                    if (currentFam == null) { ta.RollBack(); JALREZO_Util.ShowError("E20", ""); return Result.Cancelled; }

                                    //Once You have a Family to work with[currentFam], get its details...
                                    FamilySymbol familySymbol = null;
                                    // Every symbol is activated so it can be placed. The one
                                    // placed is the last one iterated.
                                    foreach (ElementId symbolId in currentFam.GetFamilySymbolIds()) {
                                        familySymbol = doc.GetElement(symbolId) as FamilySymbol;
                                        familySymbol.Activate();
                                    }

                                    // Inserted at the tray connector origin, before any rotation.
                                    FamilyInstance newbie = doc.Create.NewFamilyInstance(org, familySymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                                    // The family must define both parameters. "Series" stores the
                                    // tray type name.
                                    newbie.LookupParameter("JALREZO_LABEL").Set("JALREZO_LINE_L1");
                                    newbie.LookupParameter("Series").Set(element.Name);

                                    // Committed before reading the cap's connectors, so each later
                                    // pass sees the geometry left by the one before.
                                    ta.Commit();

                                    ConnectorSet newbieConnectors = newbie.MEPModel.ConnectorManager.Connectors;

                                  

                                    /*
                                     * CABLE TRAY CONNECTOR PLACEMENT
                                     */
                                    if (newbieConnectors.Size > 0) {
                                        // Rotations act on the whole instance, so a cap with
                                        // several connectors is turned once per connector.
                                        foreach (Connector newconn in newbieConnectors) {

                                            XYZ basisZ2 = newconn.CoordinateSystem.BasisZ;
                                            XYZ basisY2 = newconn.CoordinateSystem.BasisY;
                                            XYZ basisX2 = newconn.CoordinateSystem.BasisX;

                                            // Rotation axes pass through the tray connector
                                            // origin, not the cap connector origin.
                                            XYZ nod3 = org.Add(basisZ2.Multiply(10));
                                            XYZ nod5 = org.Add(basisX2.Multiply(10));

                                            Transaction t = new Transaction(doc);
                                            // Start a new transaction so Revit knows we are trying to change the model
                                            t.Start("rotate END terminal");

                                            //  Calculate the angle between the two coordinate systems
                                            double angle = basisX2.AngleTo(basisX);
                                            double normAngle = basisX2.AngleTo(basisY);

                                            // AngleTo returns an unsigned angle from 0 to π. The
                                            // sign is flipped only when the cap's X is at a right
                                            // angle to the tray's Y, up to rounding.
                                            if (Math.Abs(normAngle - Math.PI / 2) < JALREZO_Util._eps) angle = -angle;

                                            // Create a line through the location basepoint with z axis as the direction
                                            Line axis = Line.CreateBound(org, nod3);
                                            // Rotate the element using the axis and computed angle
                                            ElementTransformUtils.RotateElement(doc, newbie.Id, axis, angle);
                                            t.Commit();


                                            

                                            // The same transaction object is restarted for each
                                            // pass.
                                            t.Start("rotate0");

                                            //Update basises after first pass of rotation -- before the compare DOT check.

                                            basisZ2 = newconn.CoordinateSystem.BasisZ;
                                            basisY2 = newconn.CoordinateSystem.BasisY;
                                            basisX2 = newconn.CoordinateSystem.BasisX;
                                            nod3 = org.Add(basisZ2.Multiply(10));
                                            nod5 = org.Add(basisX2.Multiply(10));

                                            // Second pass: turns about the cap X axis so the cap Z
                                            // lines up with the tray Z.
                                            double angle1 = basisZ2.AngleTo(basisZ);

                                            Line axis1 = Line.CreateBound(org, nod5);
                                            ElementTransformUtils.RotateElement(doc, newbie.Id, axis1, angle1);

                                            t.Commit();


                                            t.Start("rotate1");

                                            //Update basises after first pass of rotation -- before the compare DOT check.

                                            basisZ2 = newconn.CoordinateSystem.BasisZ;
                                            basisY2 = newconn.CoordinateSystem.BasisY;
                                            basisX2 = newconn.CoordinateSystem.BasisX;
                                            nod3 = org.Add(basisZ2.Multiply(10));

                                            // Third pass: turns about the cap Z axis to line up
                                            // the Y axes.
                                            double angle2 = basisY2.AngleTo(basisY);

                                            Line axis2 = Line.CreateBound(org, nod3);

                                            // MR and MS series measure from the cap's X axis
                                            // instead of its Y axis.
                                            if( element.Name.Substring(0, 2) == "MR" ||
                                                element.Name.Substring(0, 2) == "MS") {
                                                angle2 = basisX2.AngleTo(basisY);
                                            }

                                            double modAng = 0;

                                            // For a tray deeper than wide, e.g. 0.5 ft by 0.3 ft,
                                            // a quarter turn is taken off so the cap follows the
                                            // taller side.
                                            if (tray_depth > tray_width) modAng = Math.PI / 2;

                                            ElementTransformUtils.RotateElement(doc, newbie.Id, axis2, angle2 - modAng);

                                            t.Commit();

                                            t.Start("rotate2");

                                            //Update basises after first pass of rotation -- before the compare DOT check.

                                            basisZ2 = newconn.CoordinateSystem.BasisZ;
                                            nod3 = org.Add(basisZ2.Multiply(10));
                                            // If the cap Z still points the same way as the tray
                                            // Z, the cap is given a half turn so the two
                                            // connectors face each other. axis1 holds the cap X
                                            // direction from before the second pass.
                                            if(nod3.IsAlmostEqualTo(nod, 0.001)) {
                                                ElementTransformUtils.RotateElement(doc, newbie.Id, axis1, Math.PI);
                                            }
                                            ElementTransformUtils.MoveElement(doc, newbie.Id, basisZ.Multiply(distance));
                                            // Connected inside the open transaction so the link is
                                            // committed with the last rotation.
                                            newconn.ConnectTo(conn);
                                            
                                            t.Commit();

                                        }
                                    }
                                }
                            }
                        }
                    }
                }



                // Also returned when the pick is not a cable tray or the tray has no free end.
                return Result.Succeeded;
            }
        }
}
