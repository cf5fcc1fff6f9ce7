/*
 * Selection filters for interactive picking: one accepts any non-null element, one only pipes, and
 * one only elements whose category name matches a category assigned beforehand.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.DesignScript.Runtime;

namespace DynaMEP.Revit
{
    [IsVisibleInDynamoLibrary(false)]
    public class ElementFilter : ISelectionFilter
    {

        public bool AllowElement(Element elem)
        {

            if (elem != null)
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

    [IsVisibleInDynamoLibrary(false)]
    public class Pipesfilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {

            if (elem is Autodesk.Revit.DB.Plumbing.Pipe)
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

    [IsVisibleInDynamoLibrary(false)]
    public class CategoryFilter : ISelectionFilter
    {

        /// <summary>
        /// Must be assigned before the filter is used, since AllowElement reads its Name.
        /// </summary>
        public global::Revit.Elements.Category categories { get; set; }

        public bool AllowElement(Element elem)
        {
            List<bool> result = new List<bool>();
            // Elements without a category give a null name and are rejected; matching is by
            // category name, not by id.
            if (categories.Name == elem.Category?.Name)
            {

                return true;
            }
            else
                return false;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Returning false rules out picking references such as faces or edges with this
            // filter.
            return false;
        }
    }


}
