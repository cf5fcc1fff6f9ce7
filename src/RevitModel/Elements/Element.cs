using Autodesk.Revit.DB;
using Revit.Elements;

namespace RevitModel
{
    public static class Element
    {
        /// <summary>
        /// The element's type, as a Dynamo element.
        /// </summary>
        public static Revit.Elements.Element GetType(Document doc, Revit.Elements.Element element)
        {
            return doc.GetElement(element.InternalElement.GetTypeId()).ToDSType(true);
        }

        /// <summary>
        /// Whether the element has a parameter of that name.
        /// </summary>
        public static bool ParameterExits(Document doc, Revit.Elements.Element element, string parameterName)
        {
            return element.InternalElement.LookupParameter(parameterName) != null;
        }
    }
}
