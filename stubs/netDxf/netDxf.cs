// Stand-in for netDxf (not served by any registry): the vectors and the line entity that
// DynaMEP.Lib.CadConvert turns into Dynamo geometry.
namespace netDxf
{
    public struct Vector2
    {
        public Vector2(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Vector3
    {
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}

namespace netDxf.Entities
{
    public class Line
    {
        public Line(Vector3 startPoint, Vector3 endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        public Vector3 StartPoint { get; set; }
        public Vector3 EndPoint { get; set; }
    }
}
