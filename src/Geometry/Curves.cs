/*
 * Geometry helpers for Dynamo curves: simplifying, deconstructing, testing parallelism and
 * incidence, intersecting in the XY plane and ordering curves into a chain. Several methods
 * convert to Revit curves and back so they can use Revit endpoint and vector operations, and the
 * tolerance tests share List.Number.PRECISION (0.00001).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit.GeometryConversion;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB.Structure;
using Dynamo.Graph.Nodes;
using Point = Autodesk.DesignScript.Geometry.Point;
using Line = Autodesk.DesignScript.Geometry.Line;
using Curve = Autodesk.DesignScript.Geometry.Curve;
using Plane = Autodesk.DesignScript.Geometry.Plane;

namespace Geometry
{

    public static class Curves
    {

        /// <summary>
        /// Keeps only the endpoints, so an arc or spline becomes the straight chord between them.
        /// </summary>
        public static Autodesk.DesignScript.Geometry.Line ToLine(Curve curve)
        {
            Point startPt = curve.StartPoint;
            Point endPt = curve.EndPoint;

            // Form new line
            Autodesk.DesignScript.Geometry.Line newLine = Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(startPt, endPt);
            return newLine;
        }

        [MultiReturn(new[] { "Segments", "Vertex" })]
        public static Dictionary<string, Object> DeconstructPolyCurve(PolyCurve polycurve)
        {
            // Each segment's start point is collected, so the vertex list has one entry per
            // segment and the end point of an open polycurve's last segment is left out.
            Curve[] segments = polycurve.Curves();

            List<Point> vertices = new List<Point>();
            foreach (var segment in segments)
            {
                vertices.Add(segment.StartPoint);
            }

            return new Dictionary<string, object>
            {
                {"Segments", segments},
                {"Vertex" , vertices}
            };
        }

        /// <summary>
        /// Builds two vectors from three points of the face, takes their cross matrix and dots it
        /// with the curve's end-to-end direction; a result whose magnitude is below PRECISION
        /// counts as parallel.
        /// </summary>
        public static bool IsParallel(Autodesk.Revit.DB.PlanarFace planarFace, Curve curve)
        {
            Autodesk.Revit.DB.Curve RevitCurve = curve.ToRevitType();
            var Faceprop = Points.GetPoint(planarFace);
            var Xvector = Points.SubPoint(Faceprop[0], Faceprop[1]);
            var Yvector = Points.SubPoint(Faceprop[1], Faceprop[2]);
            var CDir = Points.SubPoint(RevitCurve.GetEndPoint(0).ToPoint()
                , RevitCurve.GetEndPoint(1).ToPoint());
            var Crossmatrix = Geometry.CrossMatrix(Xvector, Yvector);

            double a = Geometry.DotMatrix(Crossmatrix, CDir);
            if (Math.Abs(a) < List.Number.PRECISION)
            {

                return true;

            }
            else
            {
                return false;

            }
        }

        public static bool PointOnCurve(Point point, Curve curve)
        {

            // Distance is to the nearest point on the curve, so a point counts as on it when
            // closer than 0.00001.
            double distance = point.DistanceTo(curve);
            if (distance < List.Number.PRECISION)
            {
                return true;
            }
            else

                return false;

        }

        public static bool PointOnPlane(Point point, Plane plane)
        {

            // The plane is unbounded, so only the perpendicular distance matters.
            double distance = point.DistanceTo(plane);
            if (distance < List.Number.PRECISION)
            {
                return true;
            }
            else

                return false;

        }

        /// <summary>
        /// Treats both curves as infinite straight lines through their endpoints and works only in
        /// XY; the result always has z = 0 and is null when the lines are parallel.
        /// </summary>
        public static Point Intersection(Curve curve1, Curve curve2)
        {
            Point A1 = curve1.StartPoint;
            Point A2 = curve1.EndPoint;

            //2 Points to represents a line
            Point B1 = curve2.StartPoint;
            Point B2 = curve2.EndPoint;

            //Create an extended vectors from B2 - B1
            Point B = Points.SubPoint(B2, B1);
            //Create an extended vectors from A2 - A1
            Point A = Points.SubPoint(A2, A1);

            Point AB = Points.SubPoint(B1, A1);

            Point intersection = null;

            // Solves A1 + t·A = B1 + s·B for t with 2D cross products. For A from (0,0) to (2,0)
            // and B from (1,-1) to (1,1): A = (2,0), B = (0,2), AB = (1,-1), numerator -2,
            // denominator -4, t = 0.5, giving (1, 0).
            double t = ((B.X * AB.Y) - (B.Y * AB.X)) / ((B.X * A.Y) - (B.Y * A.X));
            // Parallel lines make the denominator zero, giving infinity, or NaN when they also
            // coincide, so no point is returned.
            if (!Double.IsInfinity(t) && !Double.IsNaN(t))
            {

                double tx = A1.X + t * A.X;
                double ty = A1.Y + t * A.Y;
                intersection = Point.ByCoordinates(tx, ty, 0);

            }
            return intersection;
        }

        public static Point Normal(Curve Curve)
        {

            Autodesk.Revit.DB.Curve RevitCurve = Curve.ToRevitType();
            XYZ vector1 = RevitCurve.GetEndPoint(0);
            XYZ vector2 = RevitCurve.GetEndPoint(1);

            // The horizontal unit normal is the direction crossed with Z, returned as a point
            // holding vector components; a curve from (0,0,0) to (1,0,0) gives (0,-1,0).
            XYZ subtractPoints = vector2 - vector1;

            // Cross product
            XYZ normal = subtractPoints.CrossProduct(XYZ.BasisZ).Normalize();

            return normal.ToPoint();
        }

        /// <summary>
        /// Chains curves head to tail from the first input: each round scans the rest for a curve
        /// whose start equals the current end and appends it. Curves must already run in a
        /// consistent direction, since a reversed curve never matches. An empty list throws at the
        /// first index.
        /// </summary>
        public static IEnumerable<Curve> SortCurves(IList<Curve> curves)
        {
            IList<Autodesk.Revit.DB.Curve> revitCurves = curves.Select(x => x.ToRevitType()).ToList();


            IList<Autodesk.Revit.DB.Curve> sorted = new List<Autodesk.Revit.DB.Curve>();

            // This approach compares only the chained
            // endpoints on each round. It leaves the
            // sorted list item #0 unchanged. It finds
            // the next curve and *appends* it to the
            // sorted list.

            Autodesk.Revit.DB.Curve firstCurve = revitCurves[0];
            sorted.Add(firstCurve);

            bool found;
            do
            {
                found = false;

                for (int i = 1; i < revitCurves.Count; ++i)
                {
                    Autodesk.Revit.DB.Curve curve = revitCurves[i];
                    if (firstCurve.GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0)))
                    {
                        sorted.Add(curve);
                        firstCurve = curve;
                        found = true;
                        break; // out of for loop
                    }
                }
            }
            while (found);

            // Check sort is complete and valid:

            if (sorted.Count != revitCurves.Count)
            {
                // Thrown when some curve could not be reached from the first one, such as after a
                // gap or a branch.
                throw new InvalidOperationException("Failed to sort curves.");
            }

            revitCurves.Clear();

            foreach (Autodesk.Revit.DB.Curve curve in sorted)
            {
                revitCurves.Add(curve);
            }
            // The returned sequence is lazy, so conversion back to Dynamo curves runs when the
            // caller enumerates it.
            return revitCurves.Select(x => x.ToProtoType());
        }

    }

    public class Edges
    {
        private Edges()
        {
        }
    }

}
