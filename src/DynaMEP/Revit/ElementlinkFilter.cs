/*
 * Selection filter that lets the user pick only linked model instances, while accepting any
 * reference at any position.
 */
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;

namespace DynaMEP.Revit
{
    internal class ElementlinkFilter : ISelectionFilter
    {

        public bool AllowElement(Element elem)
        {

            if (elem is RevitLinkInstance)
            {
                return true;
            }
            else
                return false;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }
}
