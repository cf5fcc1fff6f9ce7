#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using RevitServices.Persistence;
using Revit.GeometryConversion;
using ProtoGeometry=Autodesk.DesignScript.Geometry;
using Arc=Autodesk.DesignScript.Geometry.Arc;
using Curve=Autodesk.DesignScript.Geometry.Curve;
using PolyCurve=Autodesk.DesignScript.Geometry.PolyCurve;
using Line=Autodesk.DesignScript.Geometry.Line;

#endregion

namespace Geometry
{
    public static class Points
    {
        #region Utilities
        /// <summary>
        /// Convert a point to XYZ values.
        /// </summary>
        /// <param name="point">Point to convert.</param>
        /// <returns name="X">X dimension position of the point.</returns>
        /// <returns name="Y">Y dimension position of the point.</returns>
        /// <returns name="Z">Z dimension position of the point.</returns>
        /// <search>point, convert</search>
        [MultiReturn(new[] { "X", "Y", "Z" })]
        public static Dictionary<string,double> PointToXyz(ProtoGeometry.Point point)
        {
            return new Dictionary<string, double>
            {
                {"X", point.X},
                {"Y", point.Y},
                {"Z", point.Z},
            };
        }
        /// <summary>
        /// Converts a Revit's Xyz point to Dynamo's Point using public converters
        /// </summary>
        /// <param name="XYZ">Point to convert.</param>
        /// <returns name="Dynamo point">Dynamo's point copy of Revit's Xyz point.</returns>
        /// <search>revit to dynamo point</search>
        public static ProtoGeometry.Point ToPoint(XYZ XYZ)
        {
            return XYZ.ToPoint();
        }
        /// <summary>
        /// Calculate the midway point between two points.
        /// </summary>
        /// <param name="startPoint">Starting point.</param>
        /// <param name="endPoint">Ending point.</param>
        /// <returns name="midWay">Midway point between two points.</returns>
        /// <search>point, middle</search>
        public static ProtoGeometry.Point Midpoint(ProtoGeometry.Point startPoint, ProtoGeometry.Point endPoint)
        {
            // Example: (0,0,0) and (2,4,6) give (1,2,3).
            var start = startPoint.ToXyz();
            var end = endPoint.ToXyz();
            var midWay = start + 0.5 * (end - start);
            return midWay.ToPoint();
        }
        /// <summary>
        /// Transforms a point into a new coordinate space.
        /// </summary>
        /// <param name="point">Point to transform.</param>
        /// <param name="transform">Transformation matrix.</param>
        /// <returns name="Transformed Point">The transformed point.</returns>
        /// <search>transform point</search>
        public static ProtoGeometry.Point TransformPoint(XYZ point, Transform transform)
        {
            // Applies the three basis vectors and then adds the origin. Under the identity basis
            // with origin (1,2,3), point (1,1,1) maps to (2,3,4).
            double xx = point.X;
            double yy = point.Y;
            double zz = point.Z;

            XYZ b0 = transform.get_Basis(0);
            XYZ b1 = transform.get_Basis(1);
            XYZ b2 = transform.get_Basis(2);
            XYZ o = transform.Origin;

            double x = (xx * b0.X) + (yy * b1.X) + (zz * b2.X) + o.X;
            double y = (xx * b0.Y) + (yy * b1.Y) + (zz * b2.Y) + o.Y;
            double z = (xx * b0.Z) + (yy * b1.Z) + (zz * b2.Z) + o.Z;

            return new XYZ(x, y, z).ToPoint();
        }
        
        /// <summary>
        /// Returns false, never null, for a missing face or a point that cannot be projected onto
        /// it.
        /// </summary>
        public static bool? PointInsidePlane(PlanarFace planeFace, XYZ xyz)
        {
            if(planeFace == null) return false;
            var projection = planeFace.Project(xyz);
            if (projection == null) return false;
            var uv = projection.UVPoint;
            // Insideness is decided in the face's UV space after projection, so the point's
            // distance from the face does not matter.
            return planeFace.IsInside(uv);
        }
        /// <summary>
        /// Subtract a point from another point.
        /// </summary>
        /// <param name="point1">First point.</param>
        /// <param name="point2">Second point.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>subtract, point</search>
        public static ProtoGeometry.Point SubPoint(ProtoGeometry.Point point1, ProtoGeometry.Point point2)
        {
            // The result is point1 minus point2 as a vector; callers rely on this order for edge
            // and direction vectors.
            var first = point1.ToXyz();
            var second = point2.ToXyz();
            var x = first.X - second.X;
            var y = first.Y - second.Y;
            var z = first.Z - second.Z;
            return new XYZ(x, y, z).ToPoint();
        }
        /// <summary>
        /// Add a point to another point.
        /// </summary>
        /// <param name="point1">First point.</param>
        /// <param name="point2">Second point.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>add, point</search>
        public static ProtoGeometry.Point PlusPoint(ProtoGeometry.Point point1, ProtoGeometry.Point point2)
        {
            var first = point1.ToXyz();
            var second = point2.ToXyz();
            var x = first.X + second.X;
            var y = first.Y + second.Y;
            var z = first.Z + second.Z;
            return new XYZ(x, y, z).ToPoint();
        }
        /// <summary>
        /// Sum two or more XYZ points together
        /// </summary>
        /// <param name="points">Points to sum.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>add, plus</search>
        public static ProtoGeometry.Point Sum(params ProtoGeometry.Point[] points)
        {
            // A call with no points returns the origin.
            double xsum = 0;
            double ysum = 0;
            double zsum = 0;
            foreach (var point in points)
            {
                xsum += point.X;
                ysum += point.Y;
                zsum += point.Z;
            }
            return new XYZ(xsum, ysum, zsum).ToPoint();
        }
        /// <summary>
        /// Multiplies two points together.
        /// </summary>
        /// <param name="point1">First point.</param>
        /// <param name="point2">Second point.</param>
        /// <returns name="point">The resulting point.</returns>
        /// <search>multiply,_point</search>
        public static ProtoGeometry.Point MultiplyPoint(ProtoGeometry.Point point1, ProtoGeometry.Point point2)
        {
            // This is a component-wise product, not a dot or cross product: (1,2,3) and (4,5,6)
            // give (4,10,18).
            var first = point1.ToXyz();
            var second = point2.ToXyz();
            var x = first.X * second.X;
            var y = first.Y * second.Y;
            var z = first.Z * second.Z;
            return new XYZ(x, y, z).ToPoint();
        }
        /// <summary>
        /// Scales about the origin: (1,2,3) times 2 gives (2,4,6).
        /// </summary>
        public static ProtoGeometry.Point Multiply(this ProtoGeometry.Point p, double d)
        {
            return new XYZ(p.X * d, p.Y * d, p.Z * d).ToPoint();
        }
        /// <summary>
        /// Divides two points.
        /// </summary>
        /// <param name="point1">First point.</param>
        /// <param name="point2">Second point.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>divide, point</search>
        public static ProtoGeometry.Point DivPoint(ProtoGeometry.Point point1, ProtoGeometry.Point point2)
        {
            // Component-wise; a zero component in point2 gives infinity or NaN on that axis rather
            // than an exception.
            var first = point1.ToXyz();
            var second = point2.ToXyz();
            var x = first.X / second.X;
            var y = first.Y / second.Y;
            var z = first.Z / second.Z;
            return new XYZ(x, y, z).ToPoint();
        }

        /// <summary>
        /// Convert point to a line.
        /// </summary>
        /// <param name="point">Points to convert.</param>
        /// <returns name="lines">Resulting lines.</returns>
        /// <search>toline</search>
        public static List<ProtoGeometry.Line> Toline(IEnumerable<ProtoGeometry.Point> point) //IEnumerable为可遍历
        {
            //点集合创建多段线
            var polyCurve = PolyCurve.ByPoints(point,false);
            //新建多段线转曲线数组并分解线段
            var segments = polyCurve.Curves();
            //新建存储转换曲线集合
            var lines = new List<ProtoGeometry.Line>();
            //遍历分解线段
            foreach (var segment in segments)
            {
                //曲线转线
               var line = Curves.ToLine(segment);
               //线集合
               lines.Add(line);
            }
            // The polycurve is open, so n points give n - 1 lines.
            return lines;
        }
        /// <summary>
        /// Convert points to Xyz points.
        /// </summary>
        /// <param name="point">Points to convert.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>toxyz</search>
        public static XYZ DynamoPointToRevitPoint(ProtoGeometry.Point point)
        {
            return point.ToXyz();
        }
        /// <summary>
        /// Convert a Xyz point to a point.
        /// </summary>
        /// <param name="xyz">Points to convert.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>topoint</search>
        public static ProtoGeometry.Point RevitPointToDynamoPoint(XYZ xyz)
        {
            return xyz.ToPoint();
        }
        #endregion
        #region Comparison
        /// <summary>
        /// Exact comparison with no tolerance, so points that differ only by rounding count as
        /// different.
        /// </summary>
        public static bool IsSamePoint(ProtoGeometry.Point point1, ProtoGeometry.Point point2)
        {
            if (point1.X == point2.X 
                && point1.Y == point2.Y
                && point1.Z == point2.Z)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Sorting
        #region GetPoint
        /// <summary>
        /// Gets the vertices of the planar face.
        /// </summary>
        /// <param name="planarFace">Planar Face.</param>
        /// <returns name="Point list">Planar Face's vertices.</returns>
        /// <search>SortXYZMinPoint</search>
        public static List<ProtoGeometry.Point> GetPoint(PlanarFace planarFace)
        {
            // Vertices come in triangulation order, not boundary order; IsParallel uses the first
            // three.
            var list = new List<ProtoGeometry.Point>();
            var itemPoints = planarFace.Triangulate().Vertices as List<XYZ>;
            foreach (var point in itemPoints)
            {
                list.Add(point.ToPoint());
            }

            return list;
        }

        public static ProtoGeometry.Point ProjectOnto(ProtoGeometry.Plane plane, ProtoGeometry.Point point)
        {
            // Moves the point along the plane normal by the signed distance, so a point already on
            // the plane comes back unchanged.
            var revitPlane = plane.ToPlane();
            var signedDist = Geometry.SignedDistanceTo(revitPlane, point.ToXyz());

            var originalPoint = point.ToXyz();
            var newPoint = originalPoint - signedDist*revitPlane.Normal;
            return newPoint.ToPoint();
        }
        #endregion
        /// <summary>
        /// Collinearity is checked with a cross product, then p must lie strictly between a and b
        /// on the first axis where they differ. Endpoints return false, and so does any point when
        /// a equals b.
        /// </summary>
        internal static bool IsPointOnLine(XYZ p, XYZ a, XYZ b)
        {
            if (!((p - a).CrossProduct(b - a)).IsAlmostEqualTo(XYZ.Zero))
                return false;
            if (a.X != b.X)
            {
                if (a.X < p.X && p.X < b.X)
                    return true;
                if (a.X > p.X && p.X > b.X)
                    return true;
            }
            else if (a.Y != b.Y)
            {
                if (a.Y < p.Y && p.Y < b.Y)
                    return true;
                if (a.Y > p.Y && p.Y > b.Y)
                    return true;
            }
            else
            {
                if (a.Z < p.Z && p.Z < b.Z)
                    return true;
                if (a.Z > p.Z && p.Z > b.Z)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the XY bounding box of the lines' start points, not the polygon itself. With
        /// corners (0,0), (4,0), (4,4) and (0,4), point (2,2) is inner, but (0,2) on the box edge
        /// is not. Z is ignored.
        /// </summary>
        public static bool IsInner(XYZ point, List<ProtoGeometry.Line> boundary)
        {
            var minX = boundary.Min(m => m.StartPoint.X);
            var maxX = boundary.Max(m => m.StartPoint.X);
            var minY = boundary.Min(m => m.StartPoint.Y);
            var maxY = boundary.Max(m => m.StartPoint.Y);
            if (point.X > minX && point.X < maxX && point.Y > minY && point.Y < maxY)
            {
                return true;
            }

            return false;
        }

        

        /// <summary>
        /// Any exception while building the line is treated as within distance.
        /// </summary>
        public static bool CompareByDistance(ProtoGeometry.Point point1, ProtoGeometry.Point point2, double distance)
        {
            try
            {
                var line = ProtoGeometry.Line.ByStartPointEndPoint(point1, point2);
                return line.Length <= distance;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// vector is not normalised, so the point moves len times the vector's length.
        /// </summary>
        public static ProtoGeometry.Point Move(this ProtoGeometry.Point point, ProtoGeometry.Vector vector, double len)
        {
            var p = point.ToXyz();
            var offset = vector.ToXyz().Multiply(len);
            return new XYZ(p.X + offset.X, p.Y + offset.Y, p.Z + offset.Z).ToPoint();
        }
        /// <summary>
        /// Get max point form point list.
        /// </summary>
        /// <param name="points">Points.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>maxpoint</search>
        public static ProtoGeometry.Point MaxPoint(List<ProtoGeometry.Point> points)
        {
            // Each axis is maximised separately, so the result need not be one of the inputs:
            // (0,5,0) and (3,1,2) give (3,5,2). An empty list throws on Last.
            var xs = new List<double>();
            var ys = new List<double>();
            var zs = new List<double>();
            foreach (var p in points)
            {
                xs.Add(p.X);
                ys.Add(p.Y);
                zs.Add(p.Z);
            }
            Sortlist(xs);
            Sortlist(ys);
            Sortlist(zs);
            return ProtoGeometry.Point.ByCoordinates(xs.Last(), ys.Last(), zs.Last());
        }
        /// <summary>
        /// Get min point form point list.
        /// </summary>
        /// <param name="points">Points.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>minpoint</search>
        public static ProtoGeometry.Point Minpoint(List<ProtoGeometry.Point> points)
        {
            // Each axis is minimised separately, so (0,5,0) and (3,1,2) give (0,1,0). An empty
            // list throws on First.
            var xs = new List<double>();
            var ys = new List<double>();
            var zs = new List<double>();
            foreach (var p in points)
            {
                xs.Add(p.X);
                ys.Add(p.Y);
                zs.Add(p.Z);
            }
            Sortlist(xs);
            Sortlist(ys);
            Sortlist(zs);
            return ProtoGeometry.Point.ByCoordinates(xs.First(), ys.First(), zs.First());
        }

        /// <summary>
        /// Sorts ascending in place with a quadratic double loop.
        /// </summary>
        internal static void Sortlist(List<double> values)
        {
            for (int i = 0; i < values.Count; i++)
            {
                for (int j = 0; j < values.Count; j++)
                {
                    if (values[i] < values[j])
                    {
                        var num = values[i];
                        values[i] = values[j];
                        values[j] = num;
                    }
                }
            }
        }

        /// <summary>
        /// Get Closest Point To
        /// </summary>
        /// <param name="points"></param>
        /// <returns name="closestPoint"></returns>
        /// <search>closestpointto</search>
        public static ProtoGeometry.Point ClosestPointTo(ProtoGeometry.Point point, List<ProtoGeometry.Point> points)
        {
            // The comparison is strict, so on a tie the earlier point in the list is kept.
            XYZ target = point.ToXyz();
            XYZ closest = null;
            double minDistance = double.MaxValue;
            foreach (ProtoGeometry.Point p in points)
            {
                XYZ current = p.ToXyz();
                double distance = current.DistanceTo(target);
                if (distance < minDistance)
                {
                    closest = current;
                    minDistance = distance;
                }
            }
            return closest.ToPoint();
        }
        #endregion
    }
}
