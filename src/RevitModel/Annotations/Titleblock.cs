/*
 * Reads a title block's sheet width and height from its built-in sheet size parameters and returns
 * them to Dynamo as a two-entry dictionary.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.DesignScript.Runtime;
using Dynamo.Graph.Nodes;
using RevitServices.Persistence;
using Revit.Elements;
using RevitServices.Transactions;


namespace RevitModel
{
    public static class Titleblock
    {

        [MultiReturn(new[] { "width", "height" })]
        [NodeCategory("Query")]
        [NodeSearchTags("size", "title block")]
        public static System.Collections.IDictionary Size(Revit.Elements.Element titleblock)
        {
            Autodesk.Revit.DB.Element ele = titleblock.InternalElement;
            Document doc = ele.Document;

            // AsDouble gives the value in Revit internal units (feet), and no unit conversion is
            // applied here.
            double width = ele.get_Parameter(BuiltInParameter.SHEET_WIDTH).AsDouble();

            double height = ele.get_Parameter(BuiltInParameter.SHEET_HEIGHT).AsDouble();

            return new Dictionary<string, object>
            {
                {"width", width},
                { "height", height}
            };
        }

    }
}
