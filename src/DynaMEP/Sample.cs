using System;
using Dynamo.Graph.Nodes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.DesignScript.Geometry;
using RevitServices.Persistence;
using Autodesk.DesignScript.Runtime;
using System.Collections.Generic;
using Point = Autodesk.DesignScript.Geometry.Point;
using Line = Autodesk.DesignScript.Geometry.Line;


namespace DynaMEP
{
    [IsVisibleInDynamoLibrary(false)]
    internal static class Sample
    {

        //This is a method with revit Elements.
        public static global::Revit.Elements.Element NameNode()
        {

            //Its used to get the Current Document  
            Document document = DocumentManager.Instance.CurrentDBDocument;

            //Its used to get the Current UI Document.
            UIDocument uidoc = DocumentManager.Instance.CurrentUIApplication.ActiveUIDocument;

            //Its used to get the Current UI Application.
            UIApplication uiapp = DocumentManager.Instance.CurrentUIApplication;

            //Its used to get the Current Application.
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;

            // Always returns null. The lookups above only show how to reach each object.
            return null;
        }

        [NodeCategory("Action")]
        [NodeName("XYZ")]
        [NodeSearchTags("Point")]
        [NodeDescription("Sample Point ")]
        public static Point XYZ(double x = 2, double y = 1, double z = 1)
        {

            // With no inputs connected the point is (2, 1, 1).
            Point xyztest = Point.ByCoordinates(x, y, z);

            return xyztest;

        }
        /// <summary>
        /// The dictionary keys must match the MultiReturn names exactly, or the outputs come back
        /// empty.
        /// </summary>
        [NodeCategory("Query")]
        [MultiReturn(new[] { "Line", "CenterPoint" })]
        public static Dictionary<string, Object> Dlinecenter(Point statPoint, Point endpoint)
        {
            //Create a Line from the StartPoint to EndPoint
            Line Nline = Line.ByStartPointEndPoint(statPoint, endpoint);
            //Get the Center Point of the line
            Point Centerpoint = Nline.PointAtParameter(0.5);
            //Need to return two objects which is Line and CenterPoint, This cannot be done without a dictionary.
            //We also need to specify a name for each object we are returning.
            Dictionary<string, Object> centerline = new Dictionary<string, object>
            {
                {"Line" , Nline },
                {"CenterPoint", Centerpoint }
            };
            //Finally, return the nline and centerpoint values separately
            return centerline;

        }

        /// <summary>
        /// Keys "Evens" and "odds" must match these names, including case.
        /// </summary>
        [NodeCategory("Create")]
        [MultiReturn(new[] { "Evens", "odds" })]
        public static Dictionary<string, Object> SplitObjects(List<int> list)
        {
            //Create two lists odds and evens
            List<int> odds = new List<int>();
            List<int> evens = new List<int>();
            //iterate through the list and match the numbers to an even or odd to be stored.
            foreach (int o in list)
            {
                // Negative odd numbers give -1 here (-3 % 2 == -1), so they still go to odds. An
                // empty list returns two empty lists.
                if (o % 2 == 0)
                    evens.Add(o);
                else
                    odds.Add(o);

            }
            //Create a dictionary to store the returns values and give assign lable(Key) to their returns values
            var d = new Dictionary<string, Object>
            {
                {"Evens" , evens },
                {"odds" , odds }
            };

            return d;
        }
    }
}
