using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Revit.GeometryConversion;

namespace Geometry
{
    public static class Line
    {
        /// <summary>
        /// Determine if two lines has vertical state.
        /// </summary>
        /// <param name="Line1">the first line</param>
        /// <param name="Line2">the second line</param>
        /// <returns name="Boolean">True if the two lines are vertical, False otherwise</returns>
        [IsVisibleInDynamoLibrary(true)]
        public static bool IsVertical(Autodesk.DesignScript.Geometry.Line Line1, Autodesk.DesignScript.Geometry.Line Line2)
        {
            // Despite the name, this returns true when the two line directions are perpendicular.
            // The direction vectors keep their lengths, so the tolerance is compared against a
            // value that grows with both lengths.
            Curve l1 = ProtoToRevitCurve.ToRevitType(Line1, true);
            Curve l2 = ProtoToRevitCurve.ToRevitType(Line2, true);

            Autodesk.DesignScript.Geometry.Point vector1 =
                Points.SubPoint(l1.GetEndPoint(0).ToPoint(), l1.GetEndPoint(1).ToPoint());
            Autodesk.DesignScript.Geometry.Point vector2 =
                Points.SubPoint(l2.GetEndPoint(0).ToPoint(), l2.GetEndPoint(1).ToPoint());

            var dot = Geometry.DotMatrix(vector1, vector2);

            //Check for vertical 
            return (Math.Abs(dot) < List.Number.PRECISION);
        }

        /// <summary>
        /// Determine if the lines are rectangular
        /// </summary>
        /// <param name="Line">list of input lines</param>
        /// <returns name="Boolean">true if input lines are rectangular, false otherwise</returns>
        public static bool IsRectangular(IList<Autodesk.DesignScript.Geometry.Line> Line)
        {
            //Check for quantity of 4
            if (Line.Count != 4)
            {
                return false;
            }

            var lines = new Autodesk.DesignScript.Geometry.Line[4];
            for (var i = 0; i < 4; i++)
            {
                lines[i] = Line[i];
                if (lines[i] == null)
                {
                    return false;
                }
            }

            //Check for perpendicular
            Autodesk.DesignScript.Geometry.Line[] othersForPerpen = new Autodesk.DesignScript.Geometry.Line[3];
            Autodesk.DesignScript.Geometry.Line otherfor45 = null;
            var idx = 0;
            for (var j = 1; j < 4; j++)
            {
                if (IsVertical(lines[0], lines[j]))
                {
                    othersForPerpen[idx] = lines[j];
                    idx++;
                }
                else
                {
                    otherfor45 = lines[j];
                }
            }

            // When all three others are perpendicular, idx is 3 and the result is false. When idx
            // is 2, otherfor45 is always set.
            if (idx != 2)
            {
                return false;
            }

            // The remaining line must be perpendicular to the first of the two perpendicular
            // lines.
            return IsVertical(otherfor45, othersForPerpen[0]);
        }

        /// <summary>
        /// Get the start XYZ point of a line. 
        /// </summary>
        /// <param name="line">the line to get the start XYZ point</param>
        /// <returns name="XYZ">the XYZ point</returns>
        internal static XYZ StartPoint(this Autodesk.Revit.DB.Line line)
        {
            // An unbound line has no end points, so null is returned.
            return line.IsBound ? line.GetEndPoint(0) : null;
        }

        /// <summary>
        /// Get the end XYZ point of a line. 
        /// </summary>
        /// <param name="line">the line to get the end XYZ point</param>
        /// <returns name="XYZ">the XYZ point</returns>
        internal static XYZ EndPoint(this Autodesk.Revit.DB.Line line)
        {
            return line.IsBound ? line.GetEndPoint(1) : null;
        }

        /// <summary>
        /// Get the mid points of a line.
        /// </summary>
        /// <param name="line">the line to get the mid point</param>
        /// <returns name="XYZ">the mid point</returns>
        /// <search>
        /// MidPoint, Line
        /// </search>
        public static Autodesk.DesignScript.Geometry.Point Midpoint(Autodesk.DesignScript.Geometry.Line line)
        {
            Curve c1 = ProtoToRevitCurve.ToRevitType(line, true);
            // The midpoint is taken between the converted curve's two end points only.
            return Points.Midpoint(
                c1.GetEndPoint(0).ToPoint(),
                c1.GetEndPoint(1).ToPoint());
        }
    }
}
