#region Namespaces

using System;
using Revit.GeometryConversion;
using ProtoGeometry=Autodesk.DesignScript.Geometry;

#endregion

namespace Geometry
{
    /// <summary>
    /// Static helpers over DesignScript vectors. Every method that returns a vector builds a new
    /// one with ByCoordinates, so the inputs are never changed.
    /// </summary>
    public static class Vector
    {
        #region Methods
        /// <summary>
        /// Negates the vecotr.
        /// </summary>
        /// <param name="vector">Vector.</param>
        /// <returns name="vector">Negated vector.</returns>
        /// <search>negate</search>
        public static ProtoGeometry.Vector Negate(ProtoGeometry.Vector vector)
        {
            // Unlike the other methods, this goes through Revit's XYZ by converting there and
            // back, instead of doing component arithmetic.
            return vector.ToXyz().Negate().ToVector();
        }
        /// <summary>
        /// Multiplies the vector with a number.
        /// </summary>
        /// <param name="vector0">First vector.</param>
        /// <param name="num">Number to multiply.</param>
        /// <returns name="vector">Multiplied vector.</returns>
        /// <search>Multiply</search>
        public static ProtoGeometry.Vector Multiply(ProtoGeometry.Vector vector, double a)
        {
           // Scales each component. A value of 0 gives the zero vector and a negative value
           // reverses the direction. For example (1,2,3) * 2 = (2,4,6).
           var newVector = ProtoGeometry.Vector.ByCoordinates(vector.X*a, vector.Y*a, vector.Z*a);
            return newVector;
        }
        /// <summary>
        /// Calculates the dot product of two vectors.
        /// </summary>
        /// <param name="vector0">First vector.</param>
        /// <param name="vector1">Second vector.</param>
        /// <returns name="double">The dot product of the two vectors.</returns>
        /// <search>Dot</search>
        public static double Dot(ProtoGeometry.Vector vector, ProtoGeometry.Vector other) //返回值为double类型
        {
            // A zero result means perpendicular, for example (1,0,0)·(0,1,0) = 0. A negative
            // result means the angle is over 90 degrees.
            return vector.X * other.X + vector.Y * other.Y + vector.Z * other.Z;
        }
        /// <summary>
        /// Calculates the cross product of two vectors.
        /// </summary>
        /// <param name="vector0">First vector.</param>
        /// <param name="vector1">Second vector.</param>
        /// <returns name="vector">The cross product of the two vectors.</returns>
        /// <search>Cross</search>
        public static ProtoGeometry.Vector Cross(ProtoGeometry.Vector vector, ProtoGeometry.Vector other)
        {
            // Right-handed cross product, so swapping the arguments negates the result. (1,0,0) x
            // (0,1,0) gives x = 0*0 - 0*1 = 0, y = 0*0 - 1*0 = 0, z = 1*1 - 0*0 = 1.
            double x = vector.Y * other.Z - vector.Z * other.Y;
            double y = vector.Z * other.X - vector.X * other.Z;
            double z = vector.X * other.Y - vector.Y * other.X;
            ProtoGeometry.Vector v = ProtoGeometry.Vector.ByCoordinates(x , y , z);
            return v;
        }
        /// <summary>
        /// Returns the length of a vector.
        /// </summary>
        /// <param name="vector0">Vector.</param>
        /// <returns name="len">The length of the vector.</returns>

        public static double Length(ProtoGeometry.Vector vector)
        {
            // (3,4,0) gives sqrt(9 + 16 + 0) = 5.
            return Math.Sqrt(Math.Pow(vector.X, 2) + Math.Pow(vector.Y, 2) + Math.Pow(vector.Z, 2));
        }

        /// <summary>
        /// Averages the two supplied vectors.
        /// </summary>
        /// <param name="vector0">First vector.</param>
        /// <param name="vector1">Second vector.</param>
        /// <returns name="vector">Averege of the two supplied vectors.</returns>
        /// <search>average</search>
        public static ProtoGeometry.Vector Average(ProtoGeometry.Vector vector, ProtoGeometry.Vector other)
        {
            // Component-wise mean, not renormalized. (2,0,0) and (0,2,0) give (1,1,0).
            double x = (vector.X+other.X) / 2;
            double y = (vector.Y + other.Y) / 2;
            double z = (vector.Z + other.Z) / 2;
            ProtoGeometry.Vector v = ProtoGeometry.Vector.ByCoordinates(x, y, z);
            return v;
        }

        /// <summary>
        /// Subtract a Vector from another.
        /// </summary>
        /// <param name="vector0">The Vector to subtract from.</param>
        /// <param name="vector1">The Vector to subtract.</param>
        /// <returns name="double">Difference of vector A and vector B.</returns>
        /// <search>Subtract, sub</search>
        public static ProtoGeometry.Vector Subtract(ProtoGeometry.Vector vector, ProtoGeometry.Vector other)
        {
            // Order matters: the result is vector minus other.
            double x = vector.X - other.X;
            double y = vector.Y - other.Y;
            double z = vector.Z - other.Z;
            ProtoGeometry.Vector v = ProtoGeometry.Vector.ByCoordinates(x, y, z);
            return v;
        }

        /// <summary>
        /// Add two vectors together.
        /// </summary>
        /// <param name="vector0">First vector.</param>
        /// <param name="vector1">Second vector.</param>
        /// <returns name="value">Added vector.</returns>
        /// <search>add</search>
        public static ProtoGeometry.Vector Add(ProtoGeometry.Vector vector, ProtoGeometry.Vector other)
        {
            double x = vector.X + other.X;
            double y = vector.Y + other.Y;
            double z = vector.Z + other.Z;
            ProtoGeometry.Vector v = ProtoGeometry.Vector.ByCoordinates(x, y, z);
            return v;
        }

        /// <summary>
        /// Multiplies two vectors together.
        /// </summary>
        /// <param name="vector0">First vector.</param>
        /// <param name="vector1">Second vector.</param>
        /// <returns name="value">Multiplied vector.</returns>
        /// <search>multiply</search>
        public static ProtoGeometry.Vector Multiply(ProtoGeometry.Vector vector, ProtoGeometry.Vector other)
        {
            // Component-wise product, not the dot or cross product. (1,2,3) and (2,2,2) give
            // (2,4,6).
            double x = vector.X * other.X;
            double y = vector.Y * other.Y;
            double z = vector.Z * other.Z;
            ProtoGeometry.Vector v = ProtoGeometry.Vector.ByCoordinates(x, y, z);
            return v;
        }

        /// <summary>
        /// Divides two vectors.
        /// </summary>
        /// <param name="vector0">Vector.</param>
        /// <param name="vector1">Other Vector.</param>
        /// <returns name="double">Divided vector.</returns>
        /// <search>divide</search>
        public static ProtoGeometry.Vector Divide(ProtoGeometry.Vector vector, ProtoGeometry.Vector other)
        {
            // Component-wise division. Doubles do not throw, so a zero component in other yields
            // infinity or NaN in that component.
            double x = vector.X / other.X;
            double y = vector.Y / other.Y;
            double z = vector.Z / other.Z;
            ProtoGeometry.Vector v = ProtoGeometry.Vector.ByCoordinates(x, y, z);
            return v;
        }

        /// <summary>
        /// Normalize the vector.
        /// </summary>
        /// <param name="vector0"></param>
        /// <returns name="double">Normalized vector.</returns>
        /// <search>Normalize</search>
        public static ProtoGeometry.Vector Normalized(ProtoGeometry.Vector vectors)
        {
            var len = Length(vectors);
            // Only an exact zero length is special-cased. That vector comes back as an unchanged
            // copy instead of dividing 0 by 0. Tiny non-zero lengths are still divided.
            if (len == 0)
            {
                var v = ProtoGeometry.Vector.ByCoordinates(vectors.X, vectors.Y, vectors.Z);
                return v;
            }
            else
            {
                var v = ProtoGeometry.Vector.ByCoordinates(vectors.X / len, vectors.Y / len, vectors.Z / len);
                return v;
            }
        }

        /// <summary>
        /// Angle between two vectors.
        /// </summary>
        /// <param name="vector0">Vector.</param>
        /// <param name="vector1">Other Vector.</param>
        /// <returns name="double">Angle between two vectors.</returns>
        /// <search>AngleTo</search>
        public static double AngleTo(ProtoGeometry.Vector vector, ProtoGeometry.Vector other)
        {
            // The ratio is clamped to [-1, 1] because rounding can push it just past 1 for
            // parallel vectors, and Acos would then return NaN. A zero-length input makes the
            // ratio NaN, and Min and Max pass NaN through. The result is in degrees, for example
            // 90 for (1,0,0) and (0,1,0).
            double radian = Math.Acos(Math.Max(-1, Math.Min(1, Dot(vector, other) / (Length(vector) * other.Length))));
            return radian * 180 / Math.PI;
        }

        /// <summary>
        /// Are approximately equal to other vectors.
        /// </summary>
        /// <param name="vector0">Vector.</param>
        /// <param name="vector1">Other Vector.</param>
        /// <returns name="bool">Result of compareing.</returns>
        /// <search>AngleTo</search>
        public static bool IsAlmostEqualTo(ProtoGeometry.Vector vector, ProtoGeometry.Vector other)
        {
            // Each component must differ by strictly less than PRECISION (0.00001). This is looser
            // than the 1e-06 used by IsZero.
            double tolerance = List.Number.PRECISION;
            if (Math.Abs(vector.X - other.X) < tolerance && Math.Abs(vector.Y - other.Y) < tolerance &&
                Math.Abs(vector.Z - other.Z) < tolerance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether it's 0.
        /// </summary>
        /// <param name="vector0">Vector.</param>
        /// <returns name="bool">Result of compareing.</returns>
        /// <search>IsZero</search>
        public static bool IsZero(ProtoGeometry.Vector vector)
        {
            // Uses its own fixed 1e-06 per component, not PRECISION.
            return Math.Abs(vector.X) < 1e-06 && Math.Abs(vector.Y) < 1e-06 && Math.Abs(vector.Z) < 1e-06;
        }

        /// <summary>
        /// Returns whether it is equal to other vectors.
        /// </summary>
        /// <param name="vector0">Vector.</param>
        /// <param name="vector1">Other Vector.</param>
        /// <returns name="bool">Result of compareing.</returns>
        /// <search>Equals</search>
        public static bool Equals(ProtoGeometry.Vector vector1, ProtoGeometry.Vector other)
        {
            // This calls the instance IsAlmostEqualTo on the DesignScript vector, not the static
            // method in this class. Its tolerance is therefore the library's own, not PRECISION.
            return vector1.IsAlmostEqualTo(other);
        }

        /// <summary>
        /// Create vector from point.
        /// </summary>
        /// <param name="point0">Point.</param>
        /// <returns name="vector">Vector from point.</returns>
        /// <search>Vector</search>
        public static ProtoGeometry.Vector ByPoint(ProtoGeometry.Point point)
        {         
            // Position vector of the point from the origin.
            return ProtoGeometry.Vector.ByCoordinates(point.X,point.Y,point.Z);
        }

        #endregion
    }
}
