using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Revit.GeometryConversion;

namespace Geometry
{
    [IsVisibleInDynamoLibrary(false)]
    public static class Geometry
    {
        /// <summary>
        /// Get cross matrix between two points.
        /// </summary>
        /// <param name="Point1">the first point</param>
        /// <param name="Point2">the second point</param>
        /// <returns name="Point">the cross product point</returns>
        /// <search>
        /// cross matrix, dynamo 1
        /// </search>
        public static Autodesk.DesignScript.Geometry.Point CrossMatrix(Autodesk.DesignScript.Geometry.Point Point1,
                                                                        Autodesk.DesignScript.Geometry.Point Point2)
        {
            // The points are used as vectors from the origin. Example: (1,0,0) x (0,1,0) =
            // (0,0,1).
            XYZ vector1 = Point1.ToXyz();
            XYZ vector2 = Point2.ToXyz();

            var x = vector1.Y * vector2.Z - vector1.Z * vector2.Y;
            var y = vector1.Z * vector2.X - vector1.X * vector2.Z;
            var z = vector1.X * vector2.Y - vector1.Y * vector2.X;

            return new XYZ(x, y, z).ToPoint();
        }

        /// <summary>
        /// Convert the Revit EdgeArray to a polygon of XYZ points.
        /// </summary>
        /// <param name="edgeArray">the edge array</param>
        /// <returns name="List">the XYZ points list</returns>
        public static List<XYZ> GetPolygon(this EdgeArray edgeArray)
        {
            // Assumes the edges run head to tail. Each edge's first tessellated point repeats the
            // previous edge's last, so that last point is dropped before appending. The final
            // removal drops the closing point that repeats the start.
            int num = edgeArray.Size;
            // The capacity is the edge count only, and the list grows past it as points are added.
            List<XYZ> list = new List<XYZ>(num);

            foreach (Edge current in edgeArray)
            {
                IList<XYZ> pointsOnEdge = current.Tessellate();
                num = list.Count;
                if (0 < num)
                {
                    // Example: a square whose four straight edges each tessellate to 2 points
                    // gives 8 - 3 - 1 = 4 corners.
                    list.RemoveAt(num - 1);
                }

                list.AddRange(pointsOnEdge);
            }

            num = list.Count;
            // An empty edge array reaches here with Count 0, so RemoveAt(-1) throws
            // ArgumentOutOfRangeException.
            list.RemoveAt(num - 1);

            return list;
        }

        /// <summary>
        /// Returns real number as string with max precision 2.
        /// Sometimes it is necessary to see the exact number
        /// for exact calculations.
        /// </summary>
        /// <param name="a">(double)</param>
        /// <returns name="string">number in string</returns>
        [IsVisibleInDynamoLibrary(false)]
        public static string RealString(double a)
        {
            // Rounds to at most two decimals and drops trailing zeros, using the current culture's
            // separator. Example: 3.14159 gives "3.14" and 2.5 gives "2.5".
            return a.ToString("0.##");
        }

        public static string AngleString(double angle)
        {
            // Converts radians to degrees first. Example: Math.PI / 2 gives "90 degrees".
            return RealString((angle * 180) / Math.PI) + " degrees";
        }

        /// <summary>
        /// Create Cut Plane Solid.
        /// </summary>
        /// <param name="floorPlan"> Revit view element.</param>
        /// <returns name="Solid">cut plane solid</returns>
        public static Autodesk.DesignScript.Geometry.Solid CreateCutPlaneSolid(Revit.Elements.Element floorPlan)
        {
            // A non-View element casts to null, and null is not ViewPlan, so both cases raise the
            // ArgumentException.
            View floorPlanView = floorPlan.InternalElement as View;
            if (!(floorPlanView is ViewPlan))
                throw new ArgumentException("floorPlan is not a plan view");

            var bb = floorPlanView.get_BoundingBox(null); // in model space
            var viewBasePlane = floorPlanView.SketchPlane.GetPlane();

            var floorPlanViewRange = (floorPlanView as ViewPlan)?.GetViewRange();
            // The cut plane offset becomes the extrusion height along world Z.
            var botOfPlaneCutOffset = floorPlanViewRange.GetOffset(PlanViewPlane.CutPlane);
            // Only the bottom four corners of the box are used; they are then flattened onto the
            // view's sketch plane.
            var bb1 = new XYZ(bb.Min.X, bb.Min.Y, bb.Min.Z);
            var bb2 = new XYZ(bb.Max.X, bb.Min.Y, bb.Min.Z);
            var bb3 = new XYZ(bb.Max.X, bb.Max.Y, bb.Min.Z);
            var bb4 = new XYZ(bb.Min.X, bb.Max.Y, bb.Min.Z);

            var pt1 = viewBasePlane.ProjectOnto(bb1);
            var pt2 = viewBasePlane.ProjectOnto(bb2);
            var pt3 = viewBasePlane.ProjectOnto(bb3);
            var pt4 = viewBasePlane.ProjectOnto(bb4);

            var outline1 = Autodesk.Revit.DB.Line.CreateBound(pt1, pt2);
            var outline2 = Autodesk.Revit.DB.Line.CreateBound(pt2, pt3);
            var outline3 = Autodesk.Revit.DB.Line.CreateBound(pt3, pt4);
            var outline4 = Autodesk.Revit.DB.Line.CreateBound(pt4, pt1);

            List<Curve> curveList = new List<Curve>() { outline1, outline2, outline3, outline4 };
            var curveLoop = CurveLoop.Create(curveList);

            List<CurveLoop> curveLoops = new List<CurveLoop>() { curveLoop };
            var solid1 = Autodesk.Revit.DB.GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops,
                                                XYZ.BasisZ, botOfPlaneCutOffset);
            // The extrusion is built in the box's local frame and then moved into model space by
            // the box transform.
            Solid solid2 = SolidUtils.CreateTransformed(solid1, bb.Transform);

            return solid2.ToProtoType();
        }

        /// <summary>
        /// P projected onto this plane.
        /// </summary>
        [IsVisibleInDynamoLibrary(false)]
        public static XYZ ProjectOnto(this Plane plane, XYZ p)
        {
            // Assumes a unit normal. Example: for the plane z=0 with normal (0,0,1), p=(1,2,5)
            // gives d=5 and q=(1,2,0).
            var d = plane.SignedDistanceTo(p);
            var q = p - (d * plane.Normal);

            return q;
        }

        /// <summary>
        /// Signed distance of P to this plane.
        /// </summary>
        [IsVisibleInDynamoLibrary(false)]
        public static double SignedDistanceTo(
          this Plane plane,
          XYZ p)
        {
            // The result is positive on the side the normal points to and zero on the plane.
            XYZ v = p - plane.Origin;

            return plane.Normal.DotProduct(v);
        }

        /// <summary>
        /// Get the dot product of two points.
        /// </summary>
        /// <param name="point1">first control point</param>
        /// <param name="point2">second control point</param>
        /// <returns name="double">dot matrix of point 1 and point 2</returns>
        public static double DotMatrix(Autodesk.DesignScript.Geometry.Point point1,
                                        Autodesk.DesignScript.Geometry.Point point2)
        {
            XYZ vector1 = point1.ToXyz();
            XYZ vector2 = point2.ToXyz();

            // The result is zero when the vectors are perpendicular; Line.IsVertical relies on
            // this.
            return (vector1.X * vector2.X) + (vector1.Y * vector2.Y) + (vector1.Z * vector2.Z);
        }
    }
}
