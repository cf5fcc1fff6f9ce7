/*
 * Extension methods that translate between Revit API objects and their Dynamo wrappers: elements,
 * ids, categories, parameters and colors. Lookups by id or name run against the document from
 * RevitModel.Documents.Current(), so results depend on which document is current. Parameter
 * conversions search ParameterElements by name and return null when wrapping fails.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using DSCore;
using System.Collections.Generic;
using System.Linq;
using Revit.GeometryConversion;
using Revit.Elements;
using Autodesk.Revit.DB.Structure;
using Autodesk.DesignScript.Runtime;

namespace DynaMEP.Systems
{
    [IsVisibleInDynamoLibrary(false)]
    internal static class Convert
    {
        internal static global::Revit.Elements.Element ToDynamoType(this Autodesk.Revit.DB.Element item)
        {
            return ElementWrapper.ToDSType(item, true);
        }

        internal static global::Revit.Elements.Element ToDynamoType(this ElementId item)
        {
            // The Dynamo selector takes the integer form of the id, so the element is looked up by
            // that number rather than wrapped from an object.
            return global::Revit.Elements.ElementSelector.ByElementId(item.IntegerValue);
        }

        internal static Autodesk.Revit.DB.Element ToRevitType(this ElementId item)
        {
            Document document = RevitModel.Documents.Current();

            return document.GetElement(item);
        }

        internal static global::Revit.Elements.Element ToDynamoType(this int item)
        {
            return global::Revit.Elements.ElementSelector.ByElementId(item);
        }

        internal static Autodesk.Revit.DB.Element ToRevitType(this global::Revit.Elements.Element item)
        {

            return item.InternalElement;

        }

        internal static global::Revit.Elements.Category ToDynamoType(this Autodesk.Revit.DB.Category item)
        {
            // Categories are matched by their integer id, which for built-in categories is
            // negative.
            return global::Revit.Elements.Category.ById(item.Id.IntegerValue);
        }

        internal static Autodesk.Revit.DB.Category ToRevitType(this global::Revit.Elements.Category item)
        {
            Document document = RevitModel.Documents.Current();

            ElementId elementId = new ElementId(item.Id);
            return Autodesk.Revit.DB.Category.GetCategory(document, elementId);
        }

        internal static global::Revit.Elements.Element ToDynamoType(this Autodesk.Revit.DB.Parameter item)
        {
            Document document = RevitModel.Documents.Current();
            // Takes the first ParameterElement in the document whose name equals the parameter's
            // definition name; with duplicate names the collector's order decides which one wins.
            ParameterElement parameterElement = (from x in new FilteredElementCollector(document).WherePasses(new Autodesk.Revit.DB.ElementClassFilter(typeof(ParameterElement))).Where(x => x.Name == item.Definition.Name).Cast<ParameterElement>()
                                                 select x).FirstOrDefault();
            global::Revit.Elements.Element element = null;
            // Any exception raised while wrapping is swallowed, leaving the result null.
            try
            {
                element = parameterElement.ToDSType(true);
            }
            catch (Exception)
            {
            }
            return element;
        }

        internal static Autodesk.Revit.DB.Parameter ToRevitType(this global::Revit.Elements.Parameter item)
        {
            Document document = RevitModel.Documents.Current();
            ElementId elementId = new ElementId(item.Id);
            ParameterElement parameterElement = document.GetElement(elementId) as ParameterElement;
            // Returns the first parameter listed on the ParameterElement found by the wrapper's
            // id.
            return parameterElement.Parameters.Cast<Autodesk.Revit.DB.Parameter>().FirstOrDefault();
        }

        internal static DSCore.Color ToDynamoType(this Autodesk.Revit.DB.Color color)
        {
            // Revit colors carry no alpha, so the Dynamo color is made fully opaque with alpha
            // 255.
            return DSCore.Color.ByARGB(255, color.Red, color.Green, color.Blue);
        }

        /// <summary>
        /// Reads the first three items as red, green and blue; further items are ignored and fewer
        /// than three throw. For [255, 128, 0] the result is Color(255, 128, 0).
        /// </summary>
        internal static Autodesk.Revit.DB.Color ToRevitType(this System.Collections.IList items)
        {
            List<byte> list;
            try
            {
                // Dynamo may hand over integers as int or long; the cast is lazy, so a wrong
                // element type fails inside ToList and the long path is tried. A value outside 0
                // to 255 also lands in the catch, and the retry then throws.
                list = (from x in items.Cast<int>()
                        select System.Convert.ToByte(x)).ToList<byte>();
            }
            catch (Exception)
            {
                list = (from x in items.Cast<long>()
                        select System.Convert.ToByte(x)).ToList<byte>();
            }
            byte r = list.ElementAt(0);
            byte g = list.ElementAt(1);
            byte b = list.ElementAt(2);
            Autodesk.Revit.DB.Color result = new Autodesk.Revit.DB.Color(r, g, b);
            return result;
        }

        internal static global::Revit.Elements.Element ToDynamoType(this FamilyParameter item)
        {
            Document document = RevitModel.Documents.Current();
            // Same name-based lookup as for project parameters, applied to a family parameter's
            // definition name.
            ParameterElement parameterElement = (from x in new FilteredElementCollector(document).WherePasses(new Autodesk.Revit.DB.ElementClassFilter(typeof(ParameterElement))).Where(x => x.Name == item.Definition.Name).Cast<ParameterElement>()
                                                 select x).FirstOrDefault<ParameterElement>();
            global::Revit.Elements.Element result = null;
            try
            {
                result = parameterElement.ToDSType(true);
            }
            catch (Exception)
            {
            }
            return result;
        }

    }
}
