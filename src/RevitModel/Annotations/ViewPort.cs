/*
 * Provides Dynamo nodes for Revit viewports on sheets. They return the box and label outlines as
 * Dynamo geometry, the placed view and its scale, and the box center, and one node moves the box
 * center. Both outline nodes build their result the same way: the Outline's min and max corners
 * are flattened to z = 0 and joined into four lines and a rectangle. Only SetLocation edits the
 * model, committing its change through the shared TransactionManager.
 */
using System.Collections;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Transactions;
using System;
using RevitServices.Persistence;
using Curve = Autodesk.DesignScript.Geometry.Curve;
using Line = Autodesk.DesignScript.Geometry.Line;
using Rectangle = Autodesk.DesignScript.Geometry.Rectangle;
using Point = Autodesk.DesignScript.Geometry.Point;
using Element = Revit.Elements.Element;


namespace RevitModel
{
    public static class ViewPort
    {
        /// <summary>
        /// The lines run clockwise from the max corner: down the right edge, along the bottom, up
        /// the left edge and across the top, so each line starts where the previous one ends and
        /// the four close into a loop.
        /// </summary>
        [NodeName("BoxOutLine")]
        [NodeCategory("Query")]
        [MultiReturn(new[] { "minpoint", "maxpoint", "lines", "rectangle" })]
        public static IDictionary BoxOutLine(Revit.Elements.Element viewport)
        {
            List<Line> lines = new List<Line>();
            List<Point> points = new List<Point>();

            Autodesk.Revit.DB.Viewport vport = viewport.InternalElement as Autodesk.Revit.DB.Viewport;
            Outline bbox = vport?.GetBoxOutline();
            Point maxpoint = GeometryPrimitiveConverter.ToPoint(bbox.MaximumPoint, true);
            Point minpoint = GeometryPrimitiveConverter.ToPoint(bbox.MinimumPoint, true);

            Line line1 = Line.ByStartPointEndPoint(Point.ByCoordinates(maxpoint.X, maxpoint.Y, 0),Point.ByCoordinates(maxpoint.X, minpoint.Y, 0));
            Line line2 = Line.ByStartPointEndPoint(Point.ByCoordinates(maxpoint.X, minpoint.Y, 0),Point.ByCoordinates(minpoint.X, minpoint.Y, 0));
            Line line3 = Line.ByStartPointEndPoint(Point.ByCoordinates(minpoint.X, minpoint.Y, 0),Point.ByCoordinates(minpoint.X, maxpoint.Y, 0));
            Line line4 = Line.ByStartPointEndPoint(Point.ByCoordinates(minpoint.X, maxpoint.Y, 0),Point.ByCoordinates(maxpoint.X, maxpoint.Y, 0));

            lines.Add(line1);
            lines.Add(line2);
            lines.Add(line3);
            lines.Add(line4);
            
            // Each line's end point is the next corner in loop order: (maxX, minY), (minX, minY),
            // (minX, maxY), (maxX, maxY). For min (0,0) and max (2,1), the corners are (2,0),
            // (0,0), (0,1), (2,1).
            points.Add(line1.EndPoint);
            points.Add(line2.EndPoint);
            points.Add(line3.EndPoint);
            points.Add(line4.EndPoint);
            
            Rectangle rectangle = Rectangle.ByCornerPoints(points);

            return new Dictionary<string, object>
            {
                { "minpoint",  minpoint },
                { "maxpoint", maxpoint },
                {"lines", lines},
                {"rectangle", rectangle}
            };
        }
        
        /// <summary>
        /// Builds the same lines, corners and rectangle as BoxOutLine, but from the outline of the
        /// viewport's label instead of its box.
        /// </summary>
        [NodeName("LabelOutline")]
        [NodeCategory("Query")]
        [MultiReturn(new[] { "minpoint", "maxpoint", "lines", "rectangle" })]
        public static IDictionary LabelOutLine(Revit.Elements.Element viewport)
        {
            List<Line> lines = new List<Line>();
            List<Point> points = new List<Point>();

            Autodesk.Revit.DB.Viewport vport = viewport.InternalElement as Autodesk.Revit.DB.Viewport;
            Outline bbox = vport?.GetLabelOutline();
            Point maxpoint = GeometryPrimitiveConverter.ToPoint(bbox.MaximumPoint, true);
            Point minpoint = GeometryPrimitiveConverter.ToPoint(bbox.MinimumPoint, true);

            Line line1 = Line.ByStartPointEndPoint(Point.ByCoordinates(maxpoint.X, maxpoint.Y, 0),Point.ByCoordinates(maxpoint.X, minpoint.Y, 0));
            Line line2 = Line.ByStartPointEndPoint(Point.ByCoordinates(maxpoint.X, minpoint.Y, 0),Point.ByCoordinates(minpoint.X, minpoint.Y, 0));
            Line line3 = Line.ByStartPointEndPoint(Point.ByCoordinates(minpoint.X, minpoint.Y, 0),Point.ByCoordinates(minpoint.X, maxpoint.Y, 0));
            Line line4 = Line.ByStartPointEndPoint(Point.ByCoordinates(minpoint.X, maxpoint.Y, 0),Point.ByCoordinates(maxpoint.X, maxpoint.Y, 0));

            lines.Add(line1);
            lines.Add(line2);
            lines.Add(line3);
            lines.Add(line4);
            
            points.Add(line1.EndPoint);
            points.Add(line2.EndPoint);
            points.Add(line3.EndPoint);
            points.Add(line4.EndPoint);
            
            Rectangle rectangle = Rectangle.ByCornerPoints(points);

            return new Dictionary<string, object>
            {
                { "minpoint",  minpoint },
                { "maxpoint", maxpoint },
                {"lines", lines},
                {"rectangle", rectangle}
            };
        }

        /// <summary>
        /// Returns the scale of the view the viewport shows, as the denominator of the ratio, so a
        /// 1:100 view gives 100.
        /// </summary>
        public static double Scale(Revit.Elements.Element viewport)
        {
            Autodesk.Revit.DB.Viewport vport = viewport.InternalElement as Autodesk.Revit.DB.Viewport;
            Autodesk.Revit.DB.Document doc = vport?.Document;
            ElementId viewId = vport.ViewId;
            View view = doc.GetElement(viewId) as View;
            return view.Scale;
        }
        
        /// <summary>
        /// Looks up the view this viewport places, in the viewport's own document, and wraps it as
        /// a Dynamo element.
        /// </summary>
        public static Revit.Elements.Element View(Revit.Elements.Element viewport)
        {
            Autodesk.Revit.DB.Viewport vport = viewport.InternalElement as Autodesk.Revit.DB.Viewport;
            Autodesk.Revit.DB.Document doc = vport.Document;
            ElementId viewId = vport.ViewId;
            View view = doc.GetElement(viewId) as View;
            return view.ToDSType(true);
        }

        /// <summary>
        /// Returns the center of the viewport's box on the sheet.
        /// </summary>
        public static Point Location(Revit.Elements.Element viewport)
        {
            Autodesk.Revit.DB.Viewport vport = viewport.InternalElement as Autodesk.Revit.DB.Viewport;
            return vport.GetBoxCenter().ToPoint(true);
        }
    
        /// <summary>
        /// Moves the viewport so its box center sits at location, converted to Revit coordinates,
        /// and commits the change. Unlike the other nodes, it returns the Revit viewport itself
        /// rather than a Dynamo wrapper, or null if the move throws.
        /// </summary>
        public static Autodesk.Revit.DB.Viewport SetLocation(Revit.Elements.Element viewport, Point location)
        {
            Autodesk.Revit.DB.Viewport vport = viewport.InternalElement as Autodesk.Revit.DB.Viewport;
            Autodesk.Revit.DB.Document doc = vport.Document;
            try
            {
                TransactionManager.Instance.EnsureInTransaction(doc);
                vport.SetBoxCenter(location.ToXyz(true));
                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();
                return vport;
            }
            catch (Exception e)
            {
                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();
                return null;
            }
        }
    }
}
