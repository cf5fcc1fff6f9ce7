/*
 * Dynamo nodes that query a Revit document. Each method uses the current document from
 * DocumentManager when no document is passed, gathers elements, families or categories with
 * FilteredElementCollector, and wraps Revit elements as Dynamo elements. The methods share no
 * state beyond that current document and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

using Autodesk.DesignScript.Runtime;

using Autodesk.Revit.UI;

using RevitServices.Persistence;
using RevitServices.Transactions;
using Revit.Elements;
using Dynamo.Graph.Nodes;

namespace RevitModel
{
    public static class Documents
    {
        [NodeCategory("Query")]
        public static Autodesk.Revit.DB.Document Current()
        {
            return RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
        }

        ////////////////////////////////////////////////////////////////////////////

        internal static IEnumerable<Revit.Elements.Element> GetAllFamilies([DefaultArgument("null")] Document doc)
        {
            // A null argument falls back to the active document.
            var document = doc ?? DocumentManager.Instance.CurrentDBDocument;
            List<Autodesk.Revit.DB.Family> family_in_doc;
            try
            {
                var family_instance = new FilteredElementCollector(document);
                family_instance.OfClass(typeof(Autodesk.Revit.DB.FamilyInstance));
                // Each placed instance contributes its family, so a family appears once per
                // instance until the grouping on the return line removes repeats.
                family_in_doc = family_instance.Cast<Autodesk.Revit.DB.FamilyInstance>().Select(i => i.Symbol.Family).ToList();

            } catch (Exception) { return null; }

            // An exception in either collector makes the method return null, not a partial list.
            try
            {
                var annotation_symbol = new FilteredElementCollector(document);
                annotation_symbol.OfClass(typeof(Autodesk.Revit.DB.AnnotationSymbol));
                // Families used by annotation symbols go into the same list as families from
                // family instances.
                family_in_doc.AddRange(annotation_symbol.Cast<Autodesk.Revit.DB.AnnotationSymbol>().Select(a => a.Symbol.Family));

            } catch (Exception) { return null; }

            // Grouping by Id keeps the first family per Id. For example, three instances of one
            // family plus one annotation of another give two elements. The wrapping is deferred
            // until the result is enumerated.
            return family_in_doc.GroupBy(x => x.Id).Select(x => x.First().ToDSType(true));
        }

        ////////////////////////////////////////////////////////////////////////////

        public static IEnumerable<Revit.Elements.Element> ElementIndocument([DefaultArgument("null")] Document doc)
        { 
            var _doc = doc == null ? Current() : doc;
            // Only instances are collected, because element types are filtered out.
            List<Autodesk.Revit.DB.Element> elements =  new List<Autodesk.Revit.DB.Element>(new FilteredElementCollector(_doc).WhereElementIsNotElementType().ToElements());
            return elements.Select(x => x.ToDSType(true));
        }

        ////////////////////////////////////////////////////////////////////////////

        public static System.Collections.IList BuiltInCategory([DefaultArgument("null")] Document doc)
        {
            Document document = doc == null ? DocumentManager.Instance.CurrentDBDocument : doc;
            
            System.Collections.IList categories = new List<BuiltInCategory>();

            foreach (Autodesk.Revit.DB.Category c in document.Settings.Categories)
            {
                // Enum.Parse accepts the numeric text of the category id, so an id of -2000011
                // parses to the enum member with that value.
                BuiltInCategory cat = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), c.Id.ToString());
                categories.Add(cat);
            }
           return categories;            
        }

            ////////////////////////////////////////////////////////////////////////////

            public static List<IEnumerable<Revit.Elements.Element>> ElementFromBuiltInCategory([DefaultArgument("null")] Document doc, System.Collections.IList BuiltInCategory)
        {
            Document document = doc == null ? DocumentManager.Instance.CurrentDBDocument : doc;          
            List<IEnumerable<Revit.Elements.Element>> elements = new List<IEnumerable<Revit.Elements.Element>>();

            // Each entry is cast to BuiltInCategory, so an entry of any other type throws.
            foreach (BuiltInCategory item in BuiltInCategory)
            {
                // Elements without a Location are dropped. The query is lazy and runs only when
                // the caller enumerates its inner sequence.
                var element = new FilteredElementCollector(document)
                    .WherePasses(new Autodesk.Revit.DB.ElementCategoryFilter(item))
                    .WhereElementIsNotElementType()
                    .Where(x=>x.Location != null)
                    .Select(x => DynaMEP.Systems.Convert.ToDynamoType(x));
              // One inner sequence is added per input category, in input order.
              elements.Add(element);        
            }
            return elements;
        }
            ////////////////////////////////////////////////////////////////////////////

    }
}
