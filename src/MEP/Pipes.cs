/*
 * Exposes Revit piping data and edits as Dynamo nodes. The listing methods collect one class of
 * element and return dictionaries of index-aligned lists, and most of them fall back to the
 * current Dynamo document when doc is null. AddInsulation and GetInsulation create or find
 * PipeInsulation hosted by pipes. FindConnectedTo uses FindConnector to locate the pipe's
 * connector at a point and then follows its references to the attached neighbour. FootToMm and
 * FootToMmString turn foot lengths into millimetre numbers and padded text.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Dynamo.Graph.Nodes;
using Autodesk.Revit.UI;
using Document = Autodesk.Revit.DB.Document;
using ConnectorSet = Autodesk.Revit.DB.ConnectorSet;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;
using Point = Autodesk.DesignScript.Geometry.Point;
using Element = Revit.Elements.Element;
using RevitModel;

namespace MEP
{
    public class Pipes
    {
        /// <summary>
        /// The private constructor stops instantiation, so only the static members are used.
        /// </summary>
        private Pipes()
        {
        }
        /// <summary>
        /// Lists every PipeType with its name at the same index.
        /// </summary>
        [MultiReturn(new string[] { "PipeTypes", "nameTypes" })]
        [IsVisibleInDynamoLibrary(true)]
        public static IDictionary AllPipeTypes([DefaultArgumentAttribute("null")]Document doc ,bool fresh = true)
        {
            List<Element> pipeTypes = new List<Element>();
            List<string> names = new List<string>();
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var types = new FilteredElementCollector(Doc).OfClass(typeof(Autodesk.Revit.DB.Plumbing.PipeType)).ToList();
            foreach (var type in types)
            {
                pipeTypes.Add(type.ToDSType(true));
                names.Add(type.Name);
            }
            return new Dictionary<string, object>
            {
                { "PipeTypes", pipeTypes },
                { "nameTypes", names }
            };
        }
        /// <summary>
        /// Uses doc when given, otherwise the insulation type's own document, and resolves the type
        /// id through its UniqueId there. It creates one PipeInsulation per element, each in its
        /// own transaction task. "Result" is "Executed", or else the first exception's message, in
        /// which case earlier elements keep their insulation.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        [MultiReturn(new string[] { "Element", "Result" })]
        [NodeCategory("Create")]
        public static IDictionary AddInsulation([DefaultArgumentAttribute("null")]Document doc , List<Element> elements, Element pipeInsulationType, double insulationThickness)
        {
            var Doc = doc ?? pipeInsulationType.InternalElement.Document;
            var insulationTypeId = Doc.GetElement(pipeInsulationType.UniqueId).Id;
            // Same 0.00328084 scaling as the duct version, about 1/304.8, so 30 becomes about
            // 0.098.
            insulationThickness = insulationThickness * 0.00328084;
            string result;
            try
            {
                foreach (Element p in elements)
                {
                    TransactionManager.Instance.EnsureInTransaction(Doc);
                    var pipeId = Doc.GetElement(p.UniqueId).Id;
                    Autodesk.Revit.DB.Plumbing.PipeInsulation.Create(Doc, pipeId, insulationTypeId, insulationThickness);
                    TransactionManager.Instance.TransactionTaskDone();
                }
                result = "Executed";
            }
            catch (Exception e)
            {
                // Closes the task left open by the failed Create call before the message is
                // returned.
                TransactionManager.Instance.TransactionTaskDone();
                result = e.Message;
            }
            return new Dictionary<string, object>
            {
                { "Element", elements },
                { "Result", result }
            };
        }
        /// <summary>
        /// Casts to a Revit Pipe, so a non-pipe element throws InvalidCastException. Then it scans
        /// all PipeInsulation in the pipe's document and returns the last one hosted by this pipe,
        /// or null if there is none.
        /// </summary>
        public static Element GetInsulation(Element Pipe)
        {
            var pipe = (Autodesk.Revit.DB.Plumbing.Pipe)Pipe.InternalElement;

            if (pipe == null)
            {
                throw new ArgumentNullException("Pipe");
            }
            var doc = pipe.Document;

            FilteredElementCollector collector = new FilteredElementCollector(doc)
                    .OfClass(typeof(Autodesk.Revit.DB.Plumbing.PipeInsulation));

            Element insulation = null;

            foreach (Autodesk.Revit.DB.Plumbing.PipeInsulation _insulation in collector)
            {
                var hostId = _insulation.HostElementId == pipe.Id;
                if (hostId){ insulation = _insulation.ToDSType(true);}
                }
                return insulation;
        }
        /// <summary>
        /// Lists every placed PipeInsulation, whatever its host, with its name.
        /// </summary>
        [MultiReturn(new string[] { "insulation", "name" })]
        [IsVisibleInDynamoLibrary(true)]
        public static IDictionary AllInsulation([DefaultArgumentAttribute("null")]Document doc, bool fresh = true)
        {
            List<Element> insulations = new List<Element>();
            List<string> insulationsname = new List<string>();
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var elements = new FilteredElementCollector(Doc).OfClass(typeof(PipeInsulation)).ToElements().ToList();
            foreach (var insulation in elements)
            {
                insulations.Add(insulation.ToDSType(true));
                insulationsname.Add(insulation.Name);
            }
            return new Dictionary<string, object>
            {
                { "insulation", insulations },
                { "name", insulationsname }
            };

        }
        /// <summary>
        /// Lists PipeInsulationType elements with their names, in the same shape as AllPipeTypes.
        /// </summary>
        [MultiReturn(new string[] { "insulationType", "name" })]
        public static IDictionary AllInsulationType([DefaultArgumentAttribute("null")]Document doc, bool fresh = true)
        {
            List<Element> insulationsTypes = new List<Element>();
            List<string> insulationsTypesname = new List<string>();
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var types = new FilteredElementCollector(Doc).OfClass(typeof(PipeInsulationType)).ToElements().ToList();
            foreach (var type in types)
            {
                insulationsTypes.Add(type.ToDSType(true));
                insulationsTypesname.Add(type.Name);
            }
            return new Dictionary<string, object>
            {
                { "insulationType", insulationsTypes },
                { "name", insulationsTypesname }
            };

        }
        /// <summary>
        /// Finds the pipe's connector at Point, then returns the first End connector among its
        /// AllRefs owned by a different element. Null means no connector sits at Point or nothing
        /// else is attached there. A non-pipe element raises ArgumentException.
        /// </summary>
        [IsVisibleInDynamoLibrary(true)]
        [NodeCategory("Query")]
        public static Connector FindConnectedTo(Element pipesElement, Point Point)
        {
            var pipe = pipesElement.InternalElement as Autodesk.Revit.DB.Plumbing.Pipe;
            if (pipe == null)
                throw new ArgumentException("Element is not a pipe");
            var first = FindConnector(pipe, Point);
            if (first == null)
                return null;
            ConnectorSet connectors = first.AllRefs;
            foreach (Connector con in connectors)
            {
                // The owner-id comparison skips connectors of the pipe itself, and the type test
                // skips connectors that are not End connectors.
                if (con.Owner.Id.IntegerValue != pipe.Id.IntegerValue && con.ConnectorType == Autodesk.Revit.DB.ConnectorType.End)
                {
                    return con;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first connector whose origin matches the point within IsAlmostEqualTo's
        /// default tolerance, or null. ToXyz(true) converts the Dynamo point with unit conversion,
        /// so the comparison uses Revit's internal units.
        /// </summary>
        internal static Connector FindConnector(Autodesk.Revit.DB.Plumbing.Pipe pipe, Point conXYZ)
        {
            ConnectorSet connectorSet = pipe.ConnectorManager.Connectors;
            foreach (Connector con in connectorSet)
            {
                if (con.Origin.IsAlmostEqualTo(conXYZ.ToXyz(true)))
                {
                    return con;
                }
            }
            return null;
        }
        /// <summary>
        /// Multiplies 12 inches per foot by 25.4 mm per inch, a factor of 304.8, so 2 gives 609.6.
        /// </summary>
        internal static double FootToMm(double length)
        {
            return length * 12 * 25.4;
        }
        /// <summary>
        /// Keeps at most two decimals and right-aligns the result in 8 characters. For example,
        /// 1.23456 becomes 376.293888, then "376.29", then "  376.29". Longer text is not
        /// truncated.
        /// </summary>
        internal static string FootToMmString(double a)
        {
            return FootToMm(a).ToString("0.##").PadLeft(8);
        }
        /// <summary>
        /// Flattens the size table of every pipe Segment into three lists, one entry per MEPSize,
        /// aligned by index. A size listed by several segments appears once per segment. Values are
        /// returned unconverted, without FootToMm.
        /// </summary>
        [MultiReturn(new string[] { "NominalDiameter", "InnerDiameter", "OuterDiameter" })]
        [NodeCategory("Action")]
        public static IDictionary SegmentSizes([DefaultArgumentAttribute("null")]Document doc)
        {
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var filter = new FilteredElementCollector(Doc).OfClass(typeof(Segment));
            var  nominal = new List<double>();
            var inner = new List<double>();
            var outer = new List<double>();
            
            foreach (var fil in filter)
            {
                var seg = (Segment)fil;
                foreach (var item in seg.GetSizes())
                {
                    nominal.Add(item.NominalDiameter);
                    inner.Add(item.InnerDiameter);
                    outer.Add(item.OuterDiameter);
                }
            }
            return new Dictionary<string, object>
            {
                {"NominalDiameter", nominal},
                {"InnerDiameter", inner},
                {"OuterDiameter", outer}
            };

        }
        /// <summary>
        /// Lists PipingSystemType elements with their names. Unlike the other listings, a null doc
        /// falls back to Documents.Current() rather than DocumentManager.
        /// </summary>
        [MultiReturn(new string[] { "systemTypes", "name" })]
        public static IDictionary AllSystemtype([DefaultArgumentAttribute("null")]Document doc ,bool fresh = true)
        {
            List<Element> systemtype = new List<Element>();
            List<string> systemtypename = new List<string>();
            var Doc = doc ?? Documents.Current();
            var system = new FilteredElementCollector(Doc).OfClass(typeof(PipingSystemType)).ToElements().ToList();
            foreach (var type in system)
            {
                systemtype.Add(type.ToDSType(true));
                systemtypename.Add(type.Name);
            }
            return new Dictionary<string, object>
            {
                { "systemTypes", systemtype },
                { "name", systemtypename }
            };

        }
    }
}
