/*
 * Exposes Revit duct queries and edits as Dynamo nodes. Each method unwraps Dynamo elements to
 * their Revit objects, works on the model, and wraps any Revit results back with ToDSType(true).
 * The listing methods return dictionaries of two index-aligned lists, elements and names. Edits go
 * through the shared Dynamo TransactionManager, pairing EnsureInTransaction with
 * TransactionTaskDone around each change. Shape and its helper only read duct type parameters.
 */
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using Element = Revit.Elements.Element;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace MEP
{
    public static class Ducts
    {
        /// <summary>
        /// Scans every DuctInsulation in the duct's own document and keeps the one whose
        /// HostElementId equals the duct's id. The loop never stops early, so the last match in
        /// collector order wins. Null is returned when nothing is hosted. A non-duct element makes
        /// the cast throw InvalidCastException.
        /// </summary>
        public static Element GetInsulation([DefaultArgument("null")]Document doc,Element Duct)
        {
            if (Duct == null)
            {
                throw new ArgumentNullException("Duct");
            }
            var duct = (Autodesk.Revit.DB.Mechanical.Duct)Duct.InternalElement;
            var Revitdoc = duct.Document;

            FilteredElementCollector collector = new FilteredElementCollector(Revitdoc)
                .OfClass(typeof(Autodesk.Revit.DB.Mechanical.DuctInsulation));

            Element insulation = null;

            foreach (Autodesk.Revit.DB.Mechanical.DuctInsulation _insulation in collector)
            {
                var hostId = _insulation.HostElementId == duct.Id;
                if (hostId) { insulation = _insulation.ToDSType(true); }
            }
            return insulation;
        }
        /// <summary>
        /// Creates one DuctInsulation of the given type per input duct, each in its own transaction
        /// task. The input list comes back unchanged under "Element". "Result" is "Created" when
        /// all succeed, or else the first exception's message. In that case, ducts earlier in the
        /// list keep their insulation and later ones are skipped.
        /// </summary>
        [MultiReturn(new string[] { "Element", "Result" })]
        [NodeCategory("Create")]
        [IsVisibleInDynamoLibrary(true)]
        public static IDictionary AddInsulation(List<Element>duct , Element ductInsulationType , double Thickness)
        {
            string result = "";
            var doc = ductInsulationType.InternalElement.Document;
            var insulationTypeId = doc.GetElement(ductInsulationType.UniqueId).Id;
            // Scales by 0.00328084, about 1/304.8 and so the inverse of Pipes.FootToMm's factor,
            // so an input of 25 becomes about 0.082.
            Thickness = Thickness * 0.00328084;
            try
            {
                foreach (Element d in duct)
                {
                    TransactionManager.Instance.EnsureInTransaction(doc);
                    var ductId = doc.GetElement(d.UniqueId).Id;
                    Autodesk.Revit.DB.Mechanical.DuctInsulation.Create(doc, ductId, insulationTypeId, Thickness);
                    TransactionManager.Instance.TransactionTaskDone();
                }
                result = "Created";
            }
            catch (Exception e)
            {
                // Closes the task that EnsureInTransaction opened before the failing Create, so
                // the failure surfaces only through Result.
                TransactionManager.Instance.TransactionTaskDone();
                result = e.Message;
            }
            
            return new Dictionary<string, object>
            {
                { "Element", duct },
                { "Result", result }
            };
        }
        /// <summary>
        /// Lists every DuctType in doc, or in the current Dynamo document when doc is null, with a
        /// label at the same index.
        /// </summary>
        [MultiReturn(new string[] { "ductTypes", "nameTypes" })]
        [IsVisibleInDynamoLibrary(true)]
        public static IDictionary AllDuctTypes([DefaultArgumentAttribute("null")]Document doc ,bool fresh = true)
        {
            char[] delimiters = new char[] { ' ' };
            List<Element> ductTypes = new List<Element>();
            List<string> names = new List<string>();
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var types = new FilteredElementCollector(Doc).OfClass(typeof(Autodesk.Revit.DB.Mechanical.DuctType)).ToList();
            foreach (var type in types)
            {
                var ductType = (DuctType)type;
                ductTypes.Add(ductType.ToDSType(true));
                // The label joins the family name's first space-separated word to the type name.
                // For example, family "Round Duct" with type "Taps" gives "Round Taps". A family
                // name without spaces is used whole.
                names.Add(ductType.FamilyName.Split(delimiters)[0] + " " + type.Name);
            }
            return new Dictionary<string, object>
            {
                { "ductTypes", ductTypes },
                { "nameTypes", names }
            };
        }
        /// <summary>
        /// Same pattern as AllDuctTypes for DuctInsulationType, labelled with the plain type name.
        /// </summary>
        [MultiReturn(new string[] { "ductInsulationTypes", "name" })]
        [IsVisibleInDynamoLibrary(true)]
        public static IDictionary AllInsulationTypes([DefaultArgumentAttribute("null")] Document doc, bool fresh = true)
        {
            List<Element> insulationTypes = new List<Element>();
            List<string> names = new List<string>();
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var types = new FilteredElementCollector(Doc).OfClass(typeof(Autodesk.Revit.DB.Mechanical.DuctInsulationType)).ToList();
            foreach (var type in types)
            {
                insulationTypes.Add(type.ToDSType(true));
                names.Add(type.Name);
            }
            return new Dictionary<string, object>
            {
                { "ductInsulationTypes", insulationTypes },
                { "name", names }
            };
        }
        /// <summary>
        /// Lists every placed DuctInsulation with its name, without filtering by host as
        /// GetInsulation does.
        /// </summary>
        [MultiReturn(new string[] { "ductInsulation", "name" })]
        [IsVisibleInDynamoLibrary(true)]
        public static IDictionary AllInsulation([DefaultArgumentAttribute("null")] Document doc, bool fresh = true)
        {
            List<Element> insulations = new List<Element>();
            List<string> names = new List<string>();
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var elements = new FilteredElementCollector(Doc).OfClass(typeof(Autodesk.Revit.DB.Mechanical.DuctInsulation)).ToList();
            foreach (var insulation in elements)
            {
                insulations.Add(insulation.ToDSType(true));
                names.Add(insulation.Name);
            }
            return new Dictionary<string, object>
            {
                { "ductInsulation", insulations },
                { "name", names }
            };
        }
        /// <summary>
        /// Collects by category rather than by class, so elements of any class in the duct system
        /// category arrive here and the base-class test below selects among them.
        /// </summary>
        [MultiReturn(new string[] { "ductSystemType", "name" })]
        [IsVisibleInDynamoLibrary(true)]
        public static IDictionary AllSystemTypes([DefaultArgumentAttribute("null")] Document doc, bool fresh = true)
        {
            List<Element> systemTypes = new List<Element>();
            List<string> names = new List<string>();
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            FilteredElementCollector filter = new FilteredElementCollector(Doc);
            filter.OfCategory(BuiltInCategory.OST_DuctSystem);
            foreach (var type in filter)
            {
                // The test compares the direct base class exactly. A class deriving straight from
                // MEPSystemType passes, while MEPSystemType itself or anything two levels below it
                // does not.
                if (type.GetType().BaseType == typeof(Autodesk.Revit.DB.MEPSystemType))
                {
                    systemTypes.Add(type.ToDSType(true));
                    names.Add(type.Name);
                }
                
            }
            return new Dictionary<string, object>
            {
                { "ductSystemType", systemTypes },
                { "name", names }
            };
        }

        /// <summary>
        /// Returns "Done" after MechanicalUtils connects the terminal to the duct, or null when any
        /// step throws, including on a null input.
        /// </summary>
        public static string ConnectAirTerminalOnDuct(Element Duct, Element Airterminal) 
        {
            try
            {
                var d = Duct.InternalElement;
                var doc = d.Document;
                var air = Airterminal.InternalElement;
                TransactionManager.Instance.EnsureInTransaction(doc);
                MechanicalUtils.ConnectAirTerminalOnDuct(doc , air.Id , d.Id);
                TransactionManager.Instance.TransactionTaskDone();
                return "Done";
            }
            catch(Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Checks three transition parameters of the element's DuctType in order, and the first
        /// holding InvalidElementId decides the result. Reordering the checks changes the answer
        /// when several qualify. "unknown" means the element has no type, a non-duct type, or no
        /// qualifying parameter.
        /// </summary>
        public static string Shape(Element element)
        {
            var el = element.InternalElement;
            
            string retval = "unknown";

            ElementId typeid = el.GetTypeId();

            if (ElementId.InvalidElementId != typeid)
            {
                Document doc = el.Document;

                DuctType type = doc.GetElement(typeid) as DuctType;
                
                if (null != type)
                {
                    if (HasInvalidElementIdValue(type, BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_OVALROUND_PARAM))
                    {
                        retval = "rectangular";
                    }
                    else if (HasInvalidElementIdValue(type, BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_RECTOVAL_PARAM))
                    {
                        retval = "round";
                    }
                    else if (HasInvalidElementIdValue(type, BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_PARAM))
                    {
                        retval = "oval";
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// True only when the parameter exists, stores an ElementId, and that id is
        /// InvalidElementId. A missing parameter or another storage type gives false rather than
        /// throwing.
        /// </summary>
        internal static bool HasInvalidElementIdValue(Autodesk.Revit.DB.Element e, BuiltInParameter bip)
        {
            Parameter p = e.get_Parameter(bip);

            return (null != p)
              && (StorageType.ElementId == p.StorageType)
              && (ElementId.InvalidElementId == p.AsElementId());
        }
    }
}
