// Stand-in for Autodesk Revit's API, geometry: points, vectors, transforms, lines, planes, boxes and
// solids whose faces are planar polygons, computed directly with no geometry kernel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ() : this(0, 0, 0) { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero { get; } = new XYZ();
        public static XYZ BasisX { get; } = new XYZ(1, 0, 0);
        public static XYZ BasisY { get; } = new XYZ(0, 1, 0);
        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator -(XYZ a) { return a.Negate(); }
        public static XYZ operator *(XYZ a, double s) { return a.Multiply(s); }
        public static XYZ operator *(double s, XYZ a) { return a.Multiply(s); }
        public static XYZ operator /(XYZ a, double s) { return a.Multiply(1 / s); }

        public double DotProduct(XYZ o) { return X * o.X + Y * o.Y + Z * o.Z; }
        public XYZ CrossProduct(XYZ o) { return new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X); }
        public XYZ Multiply(double s) { return new XYZ(X * s, Y * s, Z * s); }
        public XYZ Negate() { return Multiply(-1); }
        public double GetLength() { return Math.Sqrt(DotProduct(this)); }
        public XYZ Normalize() { var length = GetLength(); return length == 0 ? this : this / length; }
        public double DistanceTo(XYZ o) { return (this - o).GetLength(); }
        public bool IsAlmostEqualTo(XYZ o) { return DistanceTo(o) < 1e-9; }

        public override string ToString()
        {
            // Adding zero turns a negative zero into zero, so that equal directions print alike.
            return string.Format(CultureInfo.InvariantCulture, "({0:F9}, {1:F9}, {2:F9})", X + 0.0, Y + 0.0, Z + 0.0);
        }
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;

        public static Transform Identity { get { return new Transform(); } }

        public static Transform CreateTranslation(XYZ vector) { return new Transform { Origin = vector }; }

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var k = axis.Normalize();
            Func<XYZ, XYZ> turn = v => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            return new Transform { BasisX = turn(XYZ.BasisX), BasisY = turn(XYZ.BasisY), BasisZ = turn(XYZ.BasisZ), Origin = origin - turn(origin) };
        }

        public XYZ get_Basis(int index) { return new[] { BasisX, BasisY, BasisZ }[index]; }

        public XYZ OfVector(XYZ v) { return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z; }
        public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }

        public double Determinant { get { return BasisX.DotProduct(BasisY.CrossProduct(BasisZ)); } }
        public double Scale { get { return BasisX.GetLength(); } }

        public Transform Inverse
        {
            get
            {
                // The rows of the inverse matrix are the cross products of the columns over the determinant.
                var rows = new[] { BasisY.CrossProduct(BasisZ), BasisZ.CrossProduct(BasisX), BasisX.CrossProduct(BasisY) }
                    .Select(r => r / Determinant).ToArray();
                Func<Func<XYZ, double>, XYZ> column = part => new XYZ(part(rows[0]), part(rows[1]), part(rows[2]));
                return new Transform
                {
                    BasisX = column(r => r.X), BasisY = column(r => r.Y), BasisZ = column(r => r.Z),
                    Origin = -column(r => r.DotProduct(Origin))
                };
            }
        }

        public bool IsIdentity { get { return AlmostEqual(Identity); } }
        public bool IsTranslation { get { return AlmostEqual(CreateTranslation(Origin)); } }

        public bool IsConformal
        {
            get
            {
                return Math.Abs(BasisX.DotProduct(BasisY)) < 1e-9 && Math.Abs(BasisY.DotProduct(BasisZ)) < 1e-9 && Math.Abs(BasisZ.DotProduct(BasisX)) < 1e-9
                    && Math.Abs(BasisY.GetLength() - Scale) < 1e-9 && Math.Abs(BasisZ.GetLength() - Scale) < 1e-9;
            }
        }

        public bool AlmostEqual(Transform other)
        {
            return Origin.IsAlmostEqualTo(other.Origin) && BasisX.IsAlmostEqualTo(other.BasisX)
                && BasisY.IsAlmostEqualTo(other.BasisY) && BasisZ.IsAlmostEqualTo(other.BasisZ);
        }
    }

    public abstract class GeometryObject
    {
    }

    public abstract class Curve : GeometryObject
    {
        /// <summary>
        /// Always true here, since this stub has no unbound curves; in Revit an unbound line
        /// reports false.
        /// </summary>
        public bool IsBound { get { return true; } }
        public abstract XYZ GetEndPoint(int index);
        public abstract Curve CreateTransformed(Transform transform);
        public double Length { get { return GetEndPoint(0).DistanceTo(GetEndPoint(1)); } }
    }

    public class Line : Curve
    {
        private readonly XYZ start, end;

        private Line(XYZ start, XYZ end) { this.start = start; this.end = end; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // Revit refuses any line shorter than its short-curve tolerance, which is far larger
            // than the 1e-9 distance checked here.
            if (endpoint1.IsAlmostEqualTo(endpoint2)) throw new Exceptions.ArgumentException("Curve length is too small");
            return new Line(endpoint1, endpoint2);
        }

        public XYZ Origin { get { return start; } }
        public XYZ Direction { get { return (end - start).Normalize(); } }
        public override XYZ GetEndPoint(int index) { return index == 0 ? start : end; }
        public override Curve CreateTransformed(Transform transform) { return new Line(transform.OfPoint(start), transform.OfPoint(end)); }
    }

    public class CurveLoop : ItemSet<Curve>
    {
        private CurveLoop(IEnumerable<Curve> curves) : base(curves) { }

        public static CurveLoop Create(IList<Curve> curves)
        {
            for (var i = 1; i < curves.Count; i++)
                if (!curves[i - 1].GetEndPoint(1).IsAlmostEqualTo(curves[i].GetEndPoint(0)))
                    throw new Exceptions.ArgumentException("The curves do not form a contiguous loop");
            return new CurveLoop(curves);
        }
    }

    public abstract class Surface : GeometryObject
    {
    }

    public class Plane : Surface
    {
        private Plane(XYZ normal, XYZ origin) { Normal = normal.Normalize(); Origin = origin; }

        public XYZ Normal { get; }
        public XYZ Origin { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) { return new Plane(normal, origin); }

        public static Plane CreateByThreePoints(XYZ point1, XYZ point2, XYZ point3)
        {
            var normal = (point2 - point1).CrossProduct(point3 - point1);
            if (normal.GetLength() < 1e-9) throw new Exceptions.ArgumentException("The points are collinear");
            return new Plane(normal, point1);
        }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }

        public XYZ MinimumPoint { get; }
        public XYZ MaximumPoint { get; }

        public bool Intersects(Outline other, double tolerance)
        {
            return MinimumPoint.X <= other.MaximumPoint.X + tolerance && other.MinimumPoint.X <= MaximumPoint.X + tolerance
                && MinimumPoint.Y <= other.MaximumPoint.Y + tolerance && other.MinimumPoint.Y <= MaximumPoint.Y + tolerance
                && MinimumPoint.Z <= other.MaximumPoint.Z + tolerance && other.MinimumPoint.Z <= MaximumPoint.Z + tolerance;
        }
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }

        public ElementId ElementId { get; }
        internal GeometryObject GeometryObject { get; set; }
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
    }

    public class GeometryElement : ItemSet<GeometryObject>
    {
        internal GeometryElement(IEnumerable<GeometryObject> objects) : base(objects) { }
    }

    public class Point : GeometryObject
    {
        private Point(XYZ coord) { Coord = coord; }

        public XYZ Coord { get; }
        public Reference Reference { get; internal set; }

        public static Point Create(XYZ coord) { return new Point(coord); }
    }

    public class Solid : GeometryObject
    {
        internal Solid(IEnumerable<Face> faces) { Faces = new FaceArray(faces); }

        public FaceArray Faces { get; }
    }

    public class FaceArray : ItemSet<Face>
    {
        internal FaceArray(IEnumerable<Face> faces) : base(faces) { }
    }

    public abstract class Face : GeometryObject
    {
        public Reference Reference { get; internal set; }
        public ElementId MaterialElementId { get; set; } = ElementId.InvalidElementId;
    }

    // A planar polygon face, its corners in order around its normal.
    public class PlanarFace : Face
    {
        internal PlanarFace(IEnumerable<XYZ> vertices) { Vertices = vertices.ToList(); }

        internal List<XYZ> Vertices { get; }

        public XYZ Origin { get { return Vertices[0]; } }
        public XYZ XVector { get { return (Vertices[1] - Vertices[0]).Normalize(); } }
        public XYZ YVector { get { return FaceNormal.CrossProduct(XVector); } }
        public XYZ FaceNormal { get { return AreaVector.Normalize(); } }
        public double Area { get { return AreaVector.GetLength(); } }

        private XYZ AreaVector
        {
            get { return Enumerable.Range(0, Vertices.Count).Aggregate(XYZ.Zero, (sum, i) => sum + Vertices[i].CrossProduct(Vertices[(i + 1) % Vertices.Count])) * 0.5; }
        }

        public EdgeArrayArray EdgeLoops
        {
            get { return new EdgeArrayArray(new EdgeArray(Enumerable.Range(0, Vertices.Count).Select(i => new Edge(Vertices[i], Vertices[(i + 1) % Vertices.Count])))); }
        }

        /// <summary>
        /// The triangles fan out from the first corner, so they cover the face only when it is
        /// convex; Revit's Triangulate follows the face whatever its shape.
        /// </summary>
        public Mesh Triangulate() { return new Mesh(Vertices); }

        public Surface GetSurface() { return Plane.CreateByNormalAndOrigin(FaceNormal, Origin); }

        private UV ToUV(XYZ point)
        {
            var v = point - Origin;
            return new UV(v.DotProduct(XVector), v.DotProduct(YVector));
        }

        // The point projected onto the face, or null where it falls outside the face.
        public IntersectionResult Project(XYZ point)
        {
            var uv = ToUV(point);
            if (!IsInside(uv)) return null;
            var projected = Origin + XVector * uv.U + YVector * uv.V;
            return new IntersectionResult(projected, uv);
        }

        public bool IsInside(UV point)
        {
            var corners = Vertices.Select(ToUV).ToList();
            var inside = false;
            for (int i = 0, j = corners.Count - 1; i < corners.Count; j = i++)
            {
                UV a = corners[i], b = corners[j];
                if ((a.V > point.V) != (b.V > point.V) && point.U < (b.U - a.U) * (point.V - a.V) / (b.V - a.V) + a.U)
                    inside = !inside;
            }
            return inside;
        }
    }

    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point, UV uv) { XYZPoint = point; UVPoint = uv; }

        public XYZ XYZPoint { get; }
        public UV UVPoint { get; }
    }

    public class Edge : GeometryObject
    {
        private readonly XYZ start, end;

        internal Edge(XYZ start, XYZ end) { this.start = start; this.end = end; }

        public XYZ Evaluate(double param) { return start + (end - start) * param; }
        public IList<XYZ> Tessellate() { return new List<XYZ> { start, end }; }
    }

    public class EdgeArray : ItemSet<Edge>
    {
        internal EdgeArray(IEnumerable<Edge> edges) : base(edges) { }
    }

    public class EdgeArrayArray : ItemSet<EdgeArray>
    {
        internal EdgeArrayArray(params EdgeArray[] loops) : base(loops) { }
    }

    // A fan of triangles over a face's corners.
    public class Mesh
    {
        private readonly List<XYZ> vertices;

        internal Mesh(List<XYZ> vertices) { this.vertices = vertices.ToList(); }

        public IList<XYZ> Vertices { get { return vertices; } }
        public int NumTriangles { get { return vertices.Count - 2; } }
        public MeshTriangle get_Triangle(int index) { return new MeshTriangle(vertices[0], vertices[index + 1], vertices[index + 2]); }
    }

    public class MeshTriangle
    {
        private readonly XYZ[] vertices;

        internal MeshTriangle(params XYZ[] vertices) { this.vertices = vertices; }

        public XYZ get_Vertex(int index) { return vertices[index]; }
    }

    public static class GeometryCreationUtilities
    {
        // A prism: the outer loop swept along the direction by the distance.
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            // Only the first loop is read here, so inner loops that Revit would cut out as holes
            // are ignored.
            if (extrusionDist <= 0) throw new Exceptions.ArgumentException("The extrusion distance must be positive");
            var loop = profileLoops[0].Select(c => c.GetEndPoint(0)).ToList();
            var offset = extrusionDir.Normalize() * extrusionDist;
            if (new PlanarFace(loop).FaceNormal.DotProduct(offset) < 0) loop.Reverse();
            var faces = new List<Face> { new PlanarFace(Enumerable.Reverse(loop)), new PlanarFace(loop.Select(p => p + offset)) };
            for (var i = 0; i < loop.Count; i++)
            {
                XYZ a = loop[i], b = loop[(i + 1) % loop.Count];
                faces.Add(new PlanarFace(new[] { a, b, b + offset, a + offset }));
            }
            return new Solid(faces);
        }
    }

    public static class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform)
        {
            return new Solid(solid.Faces.OfType<PlanarFace>().Select(f => new PlanarFace(f.Vertices.Select(transform.OfPoint))));
        }
    }

    // An element whose shape the program gives it.
    public class DirectShape : Element
    {
        private List<GeometryObject> shape = new List<GeometryObject>();

        private DirectShape(Document document, BuiltInCategory category) : base(document, category, "") { }

        /// <summary>
        /// No transaction or category check is made here, whereas Revit refuses to create an
        /// element outside an open transaction or in a category not allowed for direct shapes.
        /// </summary>
        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            return new DirectShape(document, (BuiltInCategory)categoryId.IntegerValue);
        }

        /// <summary>
        /// The objects are kept as given, with no validation, where Revit rejects a shape that
        /// fails its checks.
        /// </summary>
        public void SetShape(IList<GeometryObject> shape)
        {
            this.shape = shape.ToList();
            foreach (var face in shape.OfType<Solid>().SelectMany(s => s.Faces))
                face.Reference = new Reference(this) { GeometryObject = face };
        }

        internal override IEnumerable<GeometryObject> Geometry() { return shape; }
    }
}
