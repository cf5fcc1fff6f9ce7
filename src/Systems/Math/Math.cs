/*
 * Unit conversions between degrees and radians and between feet and millimetres. FootToMm uses 12
 * inches per foot and 25.4 millimetres per inch, whose product is the 304.8 divisor that ToFeet
 * uses to turn millimetres into feet.
 */
namespace Systems
{
    public static class Math
    {
        public static double DegToRadius(double degreee)
        {
            return degreee * System.Math.PI / 180;

        }
        public static double RadToDegrees(double radians)
        {
            return (180 / System.Math.PI) * radians;

        }
        public static double ToFeet(double value)
        {
            return value / 304.8;
        }
        public static string FootToMmString(double a)
        {
            // Formats the value with at most two decimals and pads it on the left to eight
            // characters; for example, 1 foot gives 304.8 and then "   304.8".
            return FootToMm(a).ToString("0.##").PadLeft(8);

        }
        internal static double FootToMm(double length)
        {
            return length * 12 * 25.4;
        }
    }
}
