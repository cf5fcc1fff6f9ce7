/*
 * Looks up a placed instance of a given element type by scanning the type's document for non-type
 * elements in the type's category.
 */
using Autodesk.Revit.DB;
using RevitServices.Persistence;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Runtime;
using RevitServices.Transactions;

namespace RevitModel
{
    public static class ElementType
    {
        public static Revit.Elements.Element Element(Revit.Elements.Element elementType)
        {
            Autodesk.Revit.DB.Element type = elementType.InternalElement;
            Document doc = type.Document;
            List<Autodesk.Revit.DB.Element> elements = new FilteredElementCollector(doc).WhereElementIsNotElementType().WherePasses(new ElementCategoryFilter(type.Category.Id)).ToElements().ToList();
           
            // Takes the first collected instance whose type id equals the type's id; with no
            // match, FirstOrDefault hands null to the wrapper.
            return Revit.Elements.ElementWrapper.ToDSType(elements.FirstOrDefault(e => e.GetTypeId() == type.Id), true);
           
        }

    }
}
