// Stand-in for Dynamo's ProtoGeometry (Autodesk.DesignScript.Geometry): the types and members that
// DynaMEP calls, computed directly on points, lines and planar polygons, with no geometry kernel.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.DesignScript.Geometry
{
    // What the host tagged a piece of geometry with, such as the Revit face it came from.
    public class TagStore
    {
        private readonly Dictionary<string, object> tags = new Dictionary<string, object>();

        public void AddTag(string key, object value) { tags[key] = value; }

        public object LookupTag(string key)
        {
            object value;
            return tags.TryGetValue(key, out value) ? value : null;
        }
    }

    public abstract class Geometry
    {
        public TagStore Tags { get; } = new TagStore();

        // The same geometry with every point carried over by the map.
        internal abstract Geometry Map(Func<Point, Point> map);

        internal virtual double DistanceFrom(Point point)
        {
            throw new NotSupportedException(GetType().Name + " has no distance to a point here");
        }

        /// <summary>
        /// Dynamo measures the distance between any two geometries, but this stub handles only
        /// pairs with a point on one side. It throws NotSupportedException when the other side is a
        /// Surface or Solid, and InvalidCastException when neither side is a Point.
        /// </summary>
        public double DistanceTo(Geometry other)
        {
            var point = this as Point;
            return point != null ? other.DistanceFrom(point) : DistanceFrom((Point)other);
        }

        public Geometry Rotate(Point origin, Vector axis, double degrees)
        {
            var k = axis.Normalized();
            var angle = degrees * Math.PI / 180;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return Map(p =>
            {
                var v = Vector.ByCoordinates(p.X - origin.X, p.Y - origin.Y, p.Z - origin.Z);
                var c = k.Cross(v);
                var d = k.Dot(v) * (1 - cos);
                return Point.ByCoordinates(origin.X + v.X * cos + c.X * sin + k.X * d,
                    origin.Y + v.Y * cos + c.Y * sin + k.Y * d,
                    origin.Z + v.Z * cos + c.Z * sin + k.Z * d);
            });
        }

        public virtual Geometry[] Explode()
        {
            return new[] { this };
        }
    }

    public class Point : Geometry
    {
        private Point(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point ByCoordinates(double x, double y, double z)
        {
            return new Point(x, y, z);
        }

        internal override Geometry Map(Func<Point, Point> map) { return map(this); }

        internal override double DistanceFrom(Point point)
        {
            return Vector.ByCoordinates(X - point.X, Y - point.Y, Z - point.Z).Length;
        }

        internal Vector Minus(Point other) { return Vector.ByCoordinates(X - other.X, Y - other.Y, Z - other.Z); }

        public override string ToString() { return string.Format("Point(X = {0}, Y = {1}, Z = {2})", X, Y, Z); }
    }

    public class Vector
    {
        private Vector(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length { get { return Math.Sqrt(Dot(this)); } }

        public static Vector ByCoordinates(double x, double y, double z)
        {
            return new Vector(x, y, z);
        }

        public static Vector ZAxis() { return new Vector(0, 0, 1); }

        public double AngleWithVector(Vector other)
        {
            var cos = Dot(other) / (Length * other.Length);
            return Math.Acos(Math.Max(-1, Math.Min(1, cos))) * 180 / Math.PI;
        }

        public bool IsAlmostEqualTo(Vector other)
        {
            return Math.Abs(X - other.X) < 1e-6 && Math.Abs(Y - other.Y) < 1e-6 && Math.Abs(Z - other.Z) < 1e-6;
        }

        internal double Dot(Vector o) { return X * o.X + Y * o.Y + Z * o.Z; }

        internal Vector Cross(Vector o) { return new Vector(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X); }

        internal Vector Scale(double s) { return new Vector(X * s, Y * s, Z * s); }

        internal Vector Normalized() { return Scale(1 / Length); }

        internal Point From(Point p) { return Point.ByCoordinates(p.X + X, p.Y + Y, p.Z + Z); }

        public override string ToString() { return string.Format("Vector(X = {0}, Y = {1}, Z = {2})", X, Y, Z); }
    }

    public abstract class Curve : Geometry
    {
        public abstract Point StartPoint { get; }
        public abstract Point EndPoint { get; }
        public abstract double Length { get; }
        public abstract Point PointAtParameter(double param);
    }

    // Only named by DynaMEP (an alias); no node makes or reads an arc.
    public abstract class Arc : Curve
    {
    }

    public class Line : Curve
    {
        private readonly Point start, end;

        private Line(Point start, Point end) { this.start = start; this.end = end; }

        public override Point StartPoint { get { return start; } }
        public override Point EndPoint { get { return end; } }
        public override double Length { get { return start.DistanceTo(end); } }

        public static Line ByStartPointEndPoint(Point startPoint, Point endPoint)
        {
            if (startPoint.DistanceTo(endPoint) < 1e-9)
                throw new ArgumentException("The start and end points of a line must differ");
            return new Line(startPoint, endPoint);
        }

        public override Point PointAtParameter(double param)
        {
            return end.Minus(start).Scale(param).From(start);
        }

        internal override Geometry Map(Func<Point, Point> map) { return new Line(map(start), map(end)); }

        internal override double DistanceFrom(Point point)
        {
            var d = end.Minus(start);
            var t = Math.Max(0, Math.Min(1, point.Minus(start).Dot(d) / d.Dot(d)));
            return PointAtParameter(t).DistanceTo(point);
        }
    }

    public class PolyCurve : Curve
    {
        private readonly Curve[] curves;

        internal PolyCurve(IEnumerable<Curve> curves) { this.curves = curves.ToArray(); }

        public override Point StartPoint { get { return curves.First().StartPoint; } }
        public override Point EndPoint { get { return curves.Last().EndPoint; } }
        public override double Length { get { return curves.Sum(c => c.Length); } }

        public static PolyCurve ByPoints(IEnumerable<Point> points, bool connectLastToFirst = false)
        {
            return new PolyCurve(Segments(points.ToList(), connectLastToFirst));
        }

        internal static IEnumerable<Curve> Segments(List<Point> points, bool closed)
        {
            var count = closed ? points.Count : points.Count - 1;
            return Enumerable.Range(0, count).Select(i => Line.ByStartPointEndPoint(points[i], points[(i + 1) % points.Count]));
        }

        public Curve[] Curves() { return curves.ToArray(); }

        public override Point PointAtParameter(double param)
        {
            var left = param * Length;
            foreach (var curve in curves)
            {
                if (left <= curve.Length) return curve.PointAtParameter(left / curve.Length);
                left -= curve.Length;
            }
            return EndPoint;
        }

        internal override Geometry Map(Func<Point, Point> map) { return new PolyCurve(curves.Select(c => (Curve)c.Map(map))); }

        internal override double DistanceFrom(Point point) { return curves.Min(c => c.DistanceFrom(point)); }
    }

    public class Rectangle : PolyCurve
    {
        private Rectangle(IEnumerable<Curve> curves) : base(curves) { }

        public static Rectangle ByCornerPoints(IEnumerable<Point> points)
        {
            var corners = points.ToList();
            if (corners.Count != 4) throw new ArgumentException("A rectangle takes four corner points");
            return new Rectangle(Segments(corners, true));
        }
    }

    public class Plane : Geometry
    {
        private Plane(Point origin, Vector normal) { Origin = origin; Normal = normal.Normalized(); }

        public Point Origin { get; }
        public Vector Normal { get; }

        public static Plane ByOriginNormal(Point origin, Vector normal)
        {
            return new Plane(origin, normal);
        }

        internal override Geometry Map(Func<Point, Point> map)
        {
            var origin = map(Origin);
            return new Plane(origin, map(Normal.From(Origin)).Minus(origin));
        }

        internal override double DistanceFrom(Point point) { return Math.Abs(point.Minus(Origin).Dot(Normal)); }
    }

    // A planar polygon.
    public class Surface : Geometry
    {
        private readonly List<Point> points;

        private Surface(IEnumerable<Point> points) { this.points = points.ToList(); }

        public static Surface ByPerimeterPoints(IEnumerable<Point> points)
        {
            return new Surface(points);
        }

        /// <summary>
        /// u and v are ignored, so every parameter gets the polygon's one normal; Dynamo instead
        /// evaluates the surface at (u, v).
        /// </summary>
        public Vector NormalAtParameter(double u = 0.5, double v = 0.5)
        {
            // Newell's method: the normal of a planar polygon from its corners in order.
            double x = 0, y = 0, z = 0;
            for (var i = 0; i < points.Count; i++)
            {
                Point a = points[i], b = points[(i + 1) % points.Count];
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            return Vector.ByCoordinates(x, y, z).Normalized();
        }

        public Curve[] PerimeterCurves() { return PolyCurve.Segments(points, true).ToArray(); }

        internal override Geometry Map(Func<Point, Point> map) { return new Surface(points.Select(map)); }
    }

    // A closed set of planar surfaces.
    public class Solid : Geometry
    {
        private readonly Surface[] surfaces;

        private Solid(IEnumerable<Surface> surfaces) { this.surfaces = surfaces.ToArray(); }

        public static Solid ByJoinedSurfaces(IEnumerable<Surface> surfaces)
        {
            return new Solid(surfaces);
        }

        public override Geometry[] Explode() { return surfaces.ToArray<Geometry>(); }

        internal override Geometry Map(Func<Point, Point> map) { return new Solid(surfaces.Select(s => (Surface)s.Map(map))); }
    }

    public class BoundingBox
    {
        private BoundingBox(Point min, Point max) { MinPoint = min; MaxPoint = max; }

        public Point MinPoint { get; }
        public Point MaxPoint { get; }

        public static BoundingBox ByCorners(Point min, Point max)
        {
            return new BoundingBox(min, max);
        }
    }

    public class CoordinateSystem
    {
        private CoordinateSystem(Point origin, Vector x, Vector y, Vector z) { Origin = origin; XAxis = x; YAxis = y; ZAxis = z; }

        public Point Origin { get; }
        public Vector XAxis { get; }
        public Vector YAxis { get; }
        public Vector ZAxis { get; }

        public static CoordinateSystem ByOriginVectors(Point origin, Vector xAxis, Vector yAxis, Vector zAxis)
        {
            return new CoordinateSystem(origin, xAxis, yAxis, zAxis);
        }
    }
}
