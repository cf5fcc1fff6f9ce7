/*
 * Exposes Revit MEP connectors to Dynamo as nodes that read connector data, find connectors by
 * position, and join or separate elements. Most queries take a list of connectors and return one
 * result per input in the same order; several catch exceptions and return null or an empty string
 * instead. Connect chains Closest, which pairs coincident connectors of two elements, with
 * CheckDirection, which tests axis alignment, before calling ConnectTo inside a TransactionManager
 * transaction. Methods that take a Document fall back to DocumentManager's current document when
 * it is null.
 */
using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using System.Linq;
using Dynamo.Graph.Nodes;
using RevitServices.Transactions;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using System.Drawing.Design;
using Element = Revit.Elements.Element;
using Point = Autodesk.DesignScript.Geometry.Point;

namespace MEP
{
    public static class Connectors
    {
        /// <summary>
        /// GetFabricationConnectorName
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="ConnectorId"></param>
        /// <returns></returns>
        public static string GetFabricationConnectorName([DefaultArgument("null")] Document doc, int ConnectorId)
        {
            // A null doc, which is the default, selects the document that DocumentManager
            // currently holds.
            var doc_current = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var fabricationconfiguration = FabricationConfiguration.GetFabricationConfiguration(doc_current);
            // ConnectorId is passed through unchecked; the fabrication configuration resolves it
            // to a name.
            return fabricationconfiguration.GetFabricationConnectorName(ConnectorId);
        }

        /// <summary>
        /// Get Connectors from ConnectorManager
        /// </summary>
        /// <param name="ConnectorManager"></param>
        /// <returns></returns>
        public static IEnumerable<IEnumerable<Connector>> Connector(ConnectorManager ConnectorManager)
        {
            // The outer list always holds exactly one set, so callers get a nested sequence whose
            // single inner sequence is this manager's connectors.
            var connectorSets = new List<ConnectorSet>();

            connectorSets.Add(ConnectorManager.Connectors);

            // Cast is needed because ConnectorSet is non-generic; Select is lazy, so the cast runs
            // only when the result is enumerated.
            return connectorSets.Select(x => x.Cast<Connector>());
        }

        /// <summary>
        /// Connect two elements to each other, modifying the ends of connected Connectors.
        /// </summary>
        /// <param name="element1"></param>
        /// <param name="element2"></param>
        /// <returns></returns>

        [NodeCategory("Action")]
        [IsVisibleInDynamoLibrary(true)]
        public static string Connect(Element element1, Element element2)
        {
            // The transaction and regeneration below use element1's document.
            var doc1 = element1.InternalElement.Document;
            // Closest returns a flat list of pairs; index 0 is a connector of element2 and index 1
            // the coincident connector of element1.
            var closestConnectors = Closest(element1,element2);
            // Count > 1 guards the indexing; short-circuiting keeps CheckDirection from running
            // when no coincident pair exists, which would otherwise throw.
            var check = closestConnectors.Count > 1 && CheckDirection(closestConnectors[0], closestConnectors[1]);
            if(check)
            {
                // ConnectTo changes the model, so it must run inside an open transaction;
                // TransactionTaskDone ends this task before the document is regenerated.
                TransactionManager.Instance.EnsureInTransaction(doc1); 
                closestConnectors[0].ConnectTo(closestConnectors[1]);
                TransactionManager.Instance.TransactionTaskDone();
                // Regenerate refreshes the model after the connection is made.
                doc1.Regenerate();
                // The method reports its outcome with the literal strings "Execute" and "null",
                // not with a null reference.
                return "Execute";
            }
            return "null";
        }

        /// <summary>
        /// Get Connector closest to given Point
        /// </summary>
        /// <param name="connectors"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Connector GetConnectorClosestTo(List<Connector> connectors, Point point)
        {
            // Stays null for an empty list or when every connector throws.
            Connector closest = null;
            // Starting at double.MaxValue makes the first measurable connector win the first
            // comparison.
            var minDistance = double.MaxValue;
            foreach (Connector c in connectors)
            {
                try
                {
                    // Any connector whose Origin or distance throws is skipped silently by the
                    // catch below.
                    var dist = c.Origin.DistanceTo(point.ToXyz());
                    // Strict less-than keeps the earlier connector on ties, so list order decides
                    // equal distances.
                    if (dist < minDistance)
                    {
                        closest = c;
                        minDistance = dist;
                    }
                }
                catch { }
            }
            return closest;
        }

        /// <summary>
        /// IsConnected
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        public static List<bool> IsConnected(List<Connector> connector)
        {
            // One bool per connector, in input order.
            var connected = new List<bool>();
            foreach (var con in connector)
            {
                if(!con.IsConnected)
                {
                    connected.Add(false);
                    continue;
                }
                    connected.Add(true);
            }
            return connected;
        }

        /// <summary>
        /// Ids
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>
        public static List<int> Ids(List<Connector> connector)
        {
            // Collects each connector's Id in input order; a null list or null entry throws.
            var ids = new List<int>();
            foreach(var con in connector)
                ids.Add(con.Id);
            return ids;
        }

        /// <summary>
        ///  Angle in radians
        /// </summary>
        /// <param name="connectors"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        public static List<string> Angle(List<Connector> connectors)
        {
            // Angles are returned as strings rather than numbers, so a failure can be marked in
            // place.
            var angles = new List<string>();
            foreach (var con in connectors)
            {
                try
                {
                    // InvariantCulture fixes the decimal separator, so the text does not change
                    // with the machine's locale.
                    angles.Add(con.Angle.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
                }
                catch(Exception)
                {
                    // An empty string keeps the output aligned index by index with the input when
                    // reading Angle throws.
                    angles.Add(string.Empty);
                }
            }
            return angles;
        }

        /// <summary>
        /// Owner
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        public static List<Element> Owner(List<Connector> connector)
        {
            // Each owner is wrapped as a Dynamo element through ToDSType.
            var ownerList = new List<Element>();
            foreach (var con in connector)
                ownerList.Add(con.Owner.ToDSType(true));
            return ownerList;
        }

        /// <summary>
        /// Shape -> Connector Profile Type
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        [IsVisibleInDynamoLibrary(true)]
        public static IEnumerable<ConnectorProfileType> Sharp(List<Connector> connector)
        {
            // Lazy projection of each connector's profile type (round, rectangular, oval); nothing
            // is read until the result is enumerated.
            var n = connector.Select(c => c.Shape);
            return n;
        }

        /// <summary>
        /// Description
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        public static IEnumerable<string> Description(List<Connector> connector)
        {
            // Lazy projection of each connector's Description as text.
            var D = connector.Select(c => c.Description.ToString());
            return D;
        }

        /// <summary>
        /// Origin
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>
        public static IEnumerable<Point> Location(List<Connector> connector)
        {
            // Converts each connector origin from a Revit XYZ to a Dynamo Point.
            var L = connector.Select(c => c.Origin.ToPoint());
            return L;
        }


        /// <summary>
        /// Radius
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        public static IEnumerable<double> Radius(List<Connector> connector)
        {
            IEnumerable<double> R;
            try
            {
                 // ToList forces every Radius read inside the try, so one failing connector makes
                 // the whole result null instead of a partial list.
                 R = connector.Select(c => c.Radius).ToList();
            }
            catch (Exception)
            {
                R = null;
            }
            return R;
        }

        /// <summary>
        /// System if available
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        public static IEnumerable<Element> System(List<Connector> connector)
        {
            IEnumerable<Element> s;
            try
            {
                // Select is lazy, so the MEPSystem reads and ToDSType conversions run when the
                // caller enumerates the result.
                s = connector.Select(c => c.MEPSystem.ToDSType(true));
            }
            catch (Exception)
            {
                s = null;
            }
            return s;
        }

        /// <summary>
        /// ConnectorSystemType
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        public static object SystemType(Connector connector)
        {
            // Returns object because the underlying enum type depends on the connector's domain;
            // see ConnectorSystemType.
            var type = ConnectorSystemType(connector);
            return type;
        }

        /// <summary>
        /// SystemType
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="connector"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        public static List<Element> SystemType([DefaultArgument("null")] Document doc, List<Connector> connector)
        {
            // Per connector, holds the element of its MEP system's type, or null when the
            // connector has no system.
            var systemTypes = new List<Element>();
            try
            {
                var doc_current = doc ?? DocumentManager.Instance.CurrentDBDocument;
                foreach (var con in connector 
                    )
                {
                    var mepSystem = con.MEPSystem;
                    // GetTypeId yields the system's type id, which the document resolves to the
                    // type element before wrapping.
                    systemTypes.Add(mepSystem == null ? null : doc_current.GetElement(mepSystem.GetTypeId()).ToDSType(true));
                }
            }
            catch(Exception)
            {
                // If any connector throws, a single null is appended after the results gathered so
                // far, so the list can be shorter than the input.
                systemTypes.Add(null);
            }

            return systemTypes;
        }

        /// <summary>
        /// ConnectorSystemType
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>
        internal static object ConnectorSystemType(Connector connector)
        {
            // Reads only the system-type property that matches the domain; any other domain
            // returns null.
            switch (connector.Domain)
            {
                case Domain.DomainHvac:
                    return connector.DuctSystemType;
                case Domain.DomainPiping:
                    return connector.PipeSystemType;
                case Domain.DomainElectrical:
                    return connector.ElectricalSystemType;
                    default: return null;
            };
        }

        /// <summary>
        /// Get Connector closest to given Point
        /// </summary>
        /// <param name="connectorrset"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        [IsVisibleInDynamoLibrary(false)]
        public static Connector GetOpenConnectorClosestTo(ConnectorSet connectorrset, Point point)
        {
            // Same scan as GetConnectorClosestTo, but it only accepts connectors that are not
            // connected.
            Connector closest = null;
            var minDistance = double.MaxValue;
            foreach (Connector c in connectorrset)
            {
                try
                {
                    var dist = c.Origin.DistanceTo(point.ToXyz());
                    // An already connected connector is passed over even when it is nearer; if all
                    // are connected, the result is null.
                    if (dist < minDistance && !c.IsConnected)
                    {
                        closest = c;
                        minDistance = dist;
                    }
                }
                catch { }
            }
            return closest;
        }

        /// <summary>
        /// Dimension
        /// </summary>
        /// <param name="connector"></param>
        /// <returns></returns>
        [NodeCategory("Query")]
        public static double ConnectorDim(Connector connector)
        {
            // Round profiles report their diameter, so a radius of 0.25 gives 0.5; every other
            // shape reports Height, and Width is never read.
            var dim = connector.Shape == ConnectorProfileType.Round ? 2 * connector.Radius : (double)connector.Height;
            return dim;
        }

        /// <summary>
        /// Closest
        /// </summary>
        /// <param name="element1"></param>
        /// <param name="element2"></param>
        /// <returns></returns>
        [NodeCategory("Action")]
        public static List<Connector> Closest(Element element1, Element element2)
        {
            // Each element is read as an MEPCurve first; otherwise it is cast to FamilyInstance,
            // which throws for any other element type.
            var c1 = element1.InternalElement as MEPCurve;
            var c2 = element2.InternalElement as MEPCurve;
            // conn1 comes from element2 and conn2 from element1, so each pair below lists
            // element2's connector first.
            var conn1 = c2 != null ? c2.ConnectorManager.Connectors : ((Autodesk.Revit.DB.FamilyInstance)element2.InternalElement).MEPModel.ConnectorManager.Connectors;
            var conn2 = c1 != null ? c1.ConnectorManager.Connectors : ((Autodesk.Revit.DB.FamilyInstance)element1.InternalElement).MEPModel.ConnectorManager.Connectors;
            var closest = new List<Connector>();
            Connector con1;
            Connector con2;
            // For each connector of element2, the inner loop takes the first connector of element1
            // whose origin almost equals it.
            foreach (Connector cn1 in conn1)
            {
                // Both slots reset for each outer connector; they are set together or left null
                // together, so the nulls always come in pairs.
                con1 = null;
                con2 = null;
                foreach (Connector cn2 in conn2)
                {
                    if (cn1.Origin.IsAlmostEqualTo(cn2.Origin))
                    {
                        con1 = cn1;
                        con2 = cn2;
                        break;
                    }
                }
                // A pair is added on every pass, matched or not; the unmatched null pairs are
                // removed afterwards.
                closest.Add(con1);
                closest.Add(con2);
            }
            // Removing nulls two at a time keeps the pairing intact: for example, [null, null, a,
            // b] becomes [a, b], where a belongs to element2 and b to element1.
            closest.RemoveAll(item => item == null);
            return closest;
        }

        /// <summary>
        /// CheckDirection
        /// </summary>
        /// <param name="connector1"></param>
        /// <param name="connector2"></param>
        /// <returns></returns>
        [NodeCategory("Query")]
        public static bool CheckDirection(Connector connector1, Connector connector2)
        {

            // Missing connectors are reported as a NullReferenceException that carries the
            // parameter name.
            if (connector1 == null)
            {
                throw new NullReferenceException("connector1");
            }

            if (connector2 == null)
            {
                throw new NullReferenceException("connector2");
            }

            // Z axes are compared through their string forms, so vectors count as equal only when
            // their text matches; a match with either the other axis or its negation returns true.
            if (connector1.CoordinateSystem.BasisZ.ToString() == connector2.CoordinateSystem.BasisZ.ToString() || connector1.CoordinateSystem.BasisZ.ToString() == (connector2.CoordinateSystem.BasisZ * -1).ToString())
            {
                return true;
            }
            else
            {
               return false;
            }
        }

        /// <summary>
        /// StartConnector
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        public static Connector StartConnector(Element element)
        {
            // Only pipes, ducts, cable trays and conduits are handled; for any other element, null
            // is returned.
            var internalelement = element.InternalElement;
            Connector start = null;
            if (internalelement is Pipe pipe)
            {
                var locationline = (pipe.Location as LocationCurve)?.Curve as Autodesk.Revit.DB.Line;
                // Among End-type connectors, First picks the one whose origin almost equals the
                // start of the location line and throws if none does.
                start = pipe.ConnectorManager.Connectors.Cast<Connector>().Where(m => m.ConnectorType == ConnectorType.End).ToList().First(m => m.Origin.IsAlmostEqualTo(Geometry.Line.StartPoint(locationline)));
            }
            else
            {
                if (internalelement is Duct duct)
                {
                    var locationline = (duct.Location as LocationCurve)?.Curve as Autodesk.Revit.DB.Line;
                    // Same lookup for a duct.
                    start = duct.ConnectorManager.Connectors.Cast<Connector>().Where(m => m.ConnectorType == ConnectorType.End).ToList().First(m => m.Origin.IsAlmostEqualTo(Geometry.Line.StartPoint(locationline)));
                }
                else
                {
                    if (internalelement is CableTray tray)
                    {
                        var locationline = (tray.Location as LocationCurve)?.Curve as Autodesk.Revit.DB.Line;
                        // Same lookup for a cable tray.
                        start = tray.ConnectorManager.Connectors.Cast<Connector>().Where(m => m.ConnectorType == ConnectorType.End).ToList().First(m => m.Origin.IsAlmostEqualTo(Geometry.Line.StartPoint(locationline)));
                    }
                    else
                    {
                        if (internalelement is Conduit conduit)
                        {
                            var locationline = (conduit.Location as LocationCurve)?.Curve as Autodesk.Revit.DB.Line;
                            // Same lookup for a conduit.
                            start = conduit.ConnectorManager.Connectors.Cast<Connector>().Where(m => m.ConnectorType == ConnectorType.End).ToList().First(m => m.Origin.IsAlmostEqualTo(Geometry.Line.StartPoint(locationline)));
                        }
                    }
                }
            }
            return start;
        }

        /// <summary>
        /// EndConnector
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>

        [NodeCategory("Query")]
        public static Connector EndConnector(Element element)
        {
            // Mirrors StartConnector, matching against the end of the location line instead.
            var internalelement = element.InternalElement;
            Connector end = null;
            if (internalelement is Pipe pipe)
            {
                var locationline = (pipe.Location as LocationCurve)?.Curve as Autodesk.Revit.DB.Line;
                // First throws if no End-type connector lies at the line's end point.
                end = pipe.ConnectorManager.Connectors.Cast<Connector>().Where(m => m.ConnectorType == ConnectorType.End).ToList().First(m => m.Origin.IsAlmostEqualTo(Geometry.Line.EndPoint(locationline)));
            }
            else
            {
                if (internalelement is Duct duct)
                {
                    var locationline = (duct.Location as LocationCurve)?.Curve as Autodesk.Revit.DB.Line;
                    end = duct.ConnectorManager.Connectors.Cast<Connector>().Where(m => m.ConnectorType == ConnectorType.End).ToList().First(m => m.Origin.IsAlmostEqualTo(Geometry.Line.EndPoint(locationline)));
                }
                else
                {
                    if (internalelement is CableTray tray)
                    {
                        var locationline = (tray.Location as LocationCurve)?.Curve as Autodesk.Revit.DB.Line;
                        end = tray.ConnectorManager.Connectors.Cast<Connector>().Where(m => m.ConnectorType == ConnectorType.End).ToList().First(m => m.Origin.IsAlmostEqualTo(Geometry.Line.EndPoint(locationline)));
                    }
                    else
                    {
                        if (internalelement is Conduit conduit)
                        {
                            var locationline = (conduit.Location as LocationCurve)?.Curve as Autodesk.Revit.DB.Line;
                            end = conduit.ConnectorManager.Connectors.Cast<Connector>().Where(m => m.ConnectorType == ConnectorType.End).ToList().First(m => m.Origin.IsAlmostEqualTo(Geometry.Line.EndPoint(locationline)));
                        }
                    }
                }
            }
            return end;
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="connector1"></param>
        /// <param name="connector2"></param>
        /// <returns></returns>

        [NodeCategory("Action")]
        public static bool Disconnect([DefaultArgument("null")] Document doc, Connector connector1, Connector connector2)
        {
            // A null doc selects the current document from DocumentManager.
            var doc_current = doc ?? DocumentManager.Instance.CurrentDBDocument;
            try
            {
                // Disconnecting changes the model, so it runs inside a transaction.
                TransactionManager.Instance.EnsureInTransaction(doc_current);
                connector1.DisconnectFrom(connector2);
                TransactionManager.Instance.TransactionTaskDone();
                // true means only that DisconnectFrom returned without throwing.
                return true;
            }
            catch (Exception)
            {
                // Any exception from the transaction or DisconnectFrom is reported as false.
                return false;
            }
        }
    }
}
