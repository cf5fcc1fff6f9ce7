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
        
        public static bool? PointInsidePlane(PlanarFace planeFace, XYZ xyz)
        {
            if(planeFace == null) return false;
            var projection = planeFace.Project(xyz);
            if (projection == null) return false;
            var uv = projection.UVPoint;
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
            var Process = point1.ToXyz();
            var part_process = point2.ToXyz();
            var sum_1 = Process.X - part_process.X;
            var sum_2 = Process.Y - part_process.Y;
            var sum_3 = Process.Z - part_process.Z;
            var matrix = new XYZ(sum_1, sum_2, sum_3);
            return matrix.ToPoint();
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
            var Process = point1.ToXyz();
            var part_process = point2.ToXyz();
            var sum_1 = Process.X + part_process.X;
            var sum_2 = Process.Y + part_process.Y;
            var sum_3 = Process.Z + part_process.Z;
            var matrix = new XYZ(sum_1, sum_2, sum_3);
            return matrix.ToPoint();
        }
        /// <summary>
        /// Sum two or more XYZ points together
        /// </summary>
        /// <param name="points">Points to sum.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>add, plus</search>
        public static ProtoGeometry.Point Sum(params ProtoGeometry.Point[] points)
        {
            double xsum = 0;
            double ysum = 0;
            double zsum = 0;
            foreach (var point in points)
            {
                xsum += point.X;
                ysum += point.Y;
                zsum += point.Z;
            }
            var matrix = new XYZ(xsum, ysum, zsum);
            return matrix.ToPoint();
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
            var Process = point1.ToXyz();
            var part_process = point2.ToXyz();
            var sum_1 = Process.X * part_process.X;
            var sum_2 = Process.Y * part_process.Y;
            var sum_3 = Process.Z * part_process.Z;
            var matrix = new XYZ(sum_1, sum_2, sum_3);
            return matrix.ToPoint();
        }
        public static ProtoGeometry.Point Multiply(this ProtoGeometry.Point p, double d)
        {
            var matrix = new XYZ(p.X * d, p.Y * d, p.Z * d);
            return matrix.ToPoint();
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
            var Process = point1.ToXyz();
            var part_process = point2.ToXyz();
            var sum_1 = Process.X / part_process.X;
            var sum_2 = Process.Y / part_process.Y;
            var sum_3 = Process.Z / part_process.Z;
            var matrix = new XYZ(sum_1, sum_2, sum_3);
            return matrix.ToPoint();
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
            var curves1 = PolyCurve.ByPoints(point,false);
            //新建多段线转曲线数组并分解线段
            var curves2 = curves1.Curves();
            //新建存储转换曲线集合
            var slist = new List<ProtoGeometry.Line>();
            //遍历分解线段
            foreach (var p in curves2)
            {
                //曲线转线
               var p2 = Curves.ToLine(p);
               //线集合
               slist.Add(p2);
            }
            return slist;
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
            var planePlane = plane.ToPlane();
            var signedDist = Geometry.SignedDistanceTo(planePlane, point.ToXyz());

            var originalPoint = point.ToXyz();
            var newPoint = originalPoint - signedDist*planePlane.Normal;
            return newPoint.ToPoint();
        }
        #endregion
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

        public static bool IsInner(XYZ point, List<ProtoGeometry.Line> boundary)
        {
            var min1 = boundary.Min(m => m.StartPoint.X);
            var max1 = boundary.Max(m => m.StartPoint.X);
            var min2 = boundary.Min(m => m.StartPoint.Y);
            var max2 = boundary.Max(m => m.StartPoint.Y);
            if (point.X > min1 && point.X < max1 && point.Y > min2 && point.Y < max2)
            {
                return true;
            }

            return false;
        }

        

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

        public static ProtoGeometry.Point Move(this ProtoGeometry.Point point, ProtoGeometry.Vector vector, double len)
        {
            var p = point.ToXyz();
            var vector1 = vector.ToXyz();
            var temp = vector1.Multiply(len);
            var temp2 = new XYZ(p.X + temp.X, p.Y + temp.Y, p.Z + temp.Z);
            return temp2.ToPoint();
        }
        /// <summary>
        /// Get max point form point list.
        /// </summary>
        /// <param name="points">Points.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>maxpoint</search>
        public static ProtoGeometry.Point MaxPoint(List<ProtoGeometry.Point> points)
        {
            var xl = new List<double>();
            var xy = new List<double>();
            var xz = new List<double>();
            foreach (var p in points)
            {
                xl.Add(p.X);
                xy.Add(p.Y);
                xz.Add(p.Z);
            }
            Sortlist(xl);
            Sortlist(xy);
            Sortlist(xz);
            return ProtoGeometry.Point.ByCoordinates(xl.Last(), xy.Last(), xz.Last());
        }
        /// <summary>
        /// Get min point form point list.
        /// </summary>
        /// <param name="points">Points.</param>
        /// <returns name="point">Resulting point.</returns>
        /// <search>minpoint</search>
        public static ProtoGeometry.Point Minpoint(List<ProtoGeometry.Point> points)
        {
            var xl = new List<double>();
            var xy = new List<double>();
            var xz = new List<double>();
            foreach (var p in points)
            {
                xl.Add(p.X);
                xy.Add(p.Y);
                xz.Add(p.Z);
            }
            Sortlist(xl);
            Sortlist(xy);
            Sortlist(xz);
            return ProtoGeometry.Point.ByCoordinates(xl.First(), xy.First(), xz.First());
        }

        internal static void Sortlist(List<double> Xyzs)
        {
            for (int i = 0; i < Xyzs.Count; i++)
            {
                for (int j = 0; j < Xyzs.Count; j++)
                {
                    if (Xyzs[i] < Xyzs[j])
                    {
                        var num = Xyzs[i];
                        Xyzs[i] = Xyzs[j];
                        Xyzs[j] = num;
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
            XYZ target = point.ToXyz();
            XYZ nowminpoint = null;
            double miss = double.MaxValue;
            foreach (ProtoGeometry.Point p in points)
            {
                XYZ now = p.ToXyz();
                double dis = now.DistanceTo(target);
                if (dis < miss)
                {
                    nowminpoint = now;
                    miss = dis;
                }
            }
            return nowminpoint.ToPoint();
        }
        #endregion
    }
}
