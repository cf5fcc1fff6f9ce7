/*
 * Converts netDxf points and lines read from DXF drawings into Dynamo geometry, copying
 * coordinates unchanged with no unit scaling. The line conversion builds on the point conversion,
 * so both ends of a DXF line go through the same path.
 */
using netDxf;
using netDxf.Entities;
using Autodesk.DesignScript.Runtime;
using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Revit.Elements;
using Autodesk.Revit.DB.Structure;
using Point = Autodesk.DesignScript.Geometry.Point;
using Line = Autodesk.DesignScript.Geometry.Line;

namespace DynaMEP.Lib
{
    [IsVisibleInDynamoLibrary(false)]
    public static class CadConvert
    {
        public static Point ToGeometryPoint(this Vector3 point)
        {
            double x = point.X;
            double y = point.Y;
            double z = point.Z;
            return Point.ByCoordinates(x, y, z);
        }

        /// <summary>
        /// A 2D DXF vector has no height, so the point is placed at z = 0; (3, 4) becomes (3, 4,
        /// 0).
        /// </summary>
        public static Point ToGeometryPoint(this Vector2 point)
        {
            double x = point.X;
            double y = point.Y;
            return Point.ByCoordinates(x, y, 0);
        }

        public static Line ToGeometryLine(this netDxf.Entities.Line line)
        {

            Point start = line.StartPoint.ToGeometryPoint();
            Point end = line.EndPoint.ToGeometryPoint();
            return Line.ByStartPointEndPoint(start, end);

        }

    }

}
