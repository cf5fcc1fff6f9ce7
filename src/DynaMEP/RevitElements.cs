using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using RevitServices.Persistence;
using RevitServices.Transactions;
using DSCore;
using System.Windows;
using Autodesk.DesignScript.Runtime;


namespace DynaMEP
{
    [IsVisibleInDynamoLibrary(false)]
    public class RevitElements
    {
        private RevitElements()
        {
            //This is to make this class a static class which means this class cann't be instanted or inherited.
            //Should be only called from other classes.
        }
        /// <summary>
        /// Returns the wrapped element's category as the Dynamo Category type.
        /// </summary>
        public static global::Revit.Elements.Category GetCategory(global::Revit.Elements.Element element)
        {
            global::Revit.Elements.Category category = element.GetCategory;
            return category;
        }

        /// <summary>
        /// Unwraps to the Revit element to get its native ElementId.
        /// </summary>
        public static ElementId GetId(global::Revit.Elements.Element element)
        {
            Element ele = element.InternalElement;
            ElementId Id = ele.Id;
            return Id;
        }
    }
}
