/*
 * Calls each geometry node with small hand-built inputs and compares the result with values worked
 * out by hand. Dynamo points, vectors and lines come from the P, V and L helpers. Revit faces come
 * from Host's Box, whose faces are bottom, top, then sides, so Face(1) is the 2 by 2 top at height
 * 3. Coordinates are compared through Near to six decimal places. Tests that touch a document call
 * NewProject first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using static Tests.Host;
using DS = Autodesk.DesignScript.Geometry;

namespace Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Z defaults to 0, so points in plan need only two numbers.
        /// </summary>
        private static DS.Point P(double x, double y, double z = 0) { return DS.Point.ByCoordinates(x, y, z); }
        private static DS.Vector V(double x, double y, double z) { return DS.Vector.ByCoordinates(x, y, z); }
        private static DS.Line L(DS.Point a, DS.Point b) { return DS.Line.ByStartPointEndPoint(a, b); }
        /// <summary>
        /// A Face that is not a PlanarFace, used to show that PlanarFaces filters by type.
        /// </summary>
        private class CylindricalFace : Face { }

        [Fact]
        public void VectorNodesComputeWithVectors()
        {
            // v is a 3-4-5 vector and w lies on Z, so the two are perpendicular; most expected
            // values below follow from this pair.
            DS.Vector v = V(3, 4, 0), w = V(0, 0, 2);
            Near(-3, -4, 0, Geometry.Vector.Negate(v));
            Near(6, 8, 0, Geometry.Vector.Multiply(v, 2));
            Assert.Equal(0, Geometry.Vector.Dot(v, w));
            // Cross product: (4·2 − 0·0, 0·0 − 3·2, 3·0 − 4·0) = (8, −6, 0).
            Near(8, -6, 0, Geometry.Vector.Cross(v, w));
            Assert.Equal(5, Geometry.Vector.Length(v));
            // Average halves the sum in each component: (3+0)/2, (4+0)/2, (0+2)/2.
            Near(1.5, 2, 1, Geometry.Vector.Average(v, w));
            Near(3, 4, -2, Geometry.Vector.Subtract(v, w));
            Near(3, 4, 2, Geometry.Vector.Add(v, w));
            // Multiply and Divide of two vectors work component by component: 3·0, 4·0, 0·2 are
            // all 0, and below 3/1, 4/2, 0/4 give (3, 2, 0).
            Near(0, 0, 0, Geometry.Vector.Multiply(v, w));
            Near(3, 2, 0, Geometry.Vector.Divide(v, V(1, 2, 4)));
            Near(0.6, 0.8, 0, Geometry.Vector.Normalized(v));
            Assert.Equal(90, Geometry.Vector.AngleTo(v, w), 9);
            // The second vector is 0.3 times the first, so the two are parallel. The assertion
            // gives no precision, so the angle must be exactly 0 even though the scaled components
            // carry rounding.
            Assert.Equal(0, Geometry.Vector.AngleTo(V(0.1, 0.1, 0.3), V(0.1 * 0.3, 0.1 * 0.3, 0.3 * 0.3)));
            // A difference of 0.000001 in Z must fall inside IsAlmostEqualTo's tolerance.
            Assert.True(Geometry.Vector.IsAlmostEqualTo(v, V(3, 4, 0.000001)));
            Assert.False(Geometry.Vector.IsZero(v));
            Assert.True(Geometry.Vector.Equals(v, V(3, 4, 0)));
            Near(1, 2, 3, Geometry.Vector.ByPoint(P(1, 2, 3)));
            // Normalizing the zero vector is expected to return the zero vector, not throw or give
            // NaN.
            Near(0, 0, 0, Geometry.Vector.Normalized(V(0, 0, 0)));
        }

        [Fact]
        public void PointNodesComputeWithPoints()
        {
            Assert.Equal(new Dictionary<string, double> { { "X", 1 }, { "Y", 2 }, { "Z", 3 } }, Geometry.Points.PointToXyz(P(1, 2, 3)));
            Near(1, 2, 3, Geometry.Points.ToPoint(new XYZ(1, 2, 3)));
            Near(1, 2, 3, Geometry.Points.Midpoint(P(0, 0, 0), P(2, 4, 6)));
            var transform = Transform.CreateTranslation(new XYZ(0, 0, 5));
            transform.BasisX = XYZ.BasisY;
            transform.BasisY = -XYZ.BasisX;
            // The basis maps X to Y and Y to −X, then the origin lifts by 5: (1, 2, 0) becomes
            // 1·(0,1,0) + 2·(−1,0,0) + (0,0,5) = (−2, 1, 5).
            Near(-2, 1, 5, Geometry.Points.TransformPoint(new XYZ(1, 2, 0), transform));
            var top = Box().Face(1);
            // The test point is at height 10, not 3, so only its X and Y place it inside the face;
            // X = 5 lies outside the face's 0 to 2.
            Assert.True(Geometry.Points.PointInsidePlane(top, new XYZ(1, 1, 10)));
            Assert.False(Geometry.Points.PointInsidePlane(top, new XYZ(5, 1, 10)));
            // A null face is expected to give false rather than throw.
            Assert.False(Geometry.Points.PointInsidePlane(null, XYZ.Zero));
            // Point arithmetic is done component by component: (1−2, 4−2, 5−3) = (−1, 2, 2).
            Near(-1, 2, 2, Geometry.Points.SubPoint(P(1, 4, 5), P(2, 2, 3)));
            Near(3, 6, 8, Geometry.Points.PlusPoint(P(1, 4, 5), P(2, 2, 3)));
            Near(3, 6, 8, Geometry.Points.Sum(P(1, 4, 5), P(2, 2, 3)));
            Near(2, 8, 15, Geometry.Points.MultiplyPoint(P(1, 4, 5), P(2, 2, 3)));
            Near(2, 8, 10, Geometry.Points.Multiply(P(1, 4, 5), 2));
            Near(0.5, 2, 2, Geometry.Points.DivPoint(P(1, 4, 6), P(2, 2, 3)));
            // Height 2 lies between the ends 0 and 5; height 6 lies past the end, so only the
            // bounded segment counts.
            Assert.True(Geometry.Points.IsPointOnLine(new XYZ(1, 1, 2), new XYZ(1, 1, 0), new XYZ(1, 1, 5)));
            Assert.False(Geometry.Points.IsPointOnLine(new XYZ(1, 1, 6), new XYZ(1, 1, 0), new XYZ(1, 1, 5)));
            // Each line runs from one point to the next in list order.
            var lines = Geometry.Points.Toline(new[] { P(0, 0), P(1, 0), P(1, 1) });
            Near(1, 0, 0, lines[0].EndPoint);
            Near(1, 1, 0, lines[1].EndPoint);
            Near(1, 2, 3, Geometry.Points.DynamoPointToRevitPoint(P(1, 2, 3)));
            Near(1, 2, 3, Geometry.Points.RevitPointToDynamoPoint(new XYZ(1, 2, 3)));
            Assert.True(Geometry.Points.IsSamePoint(P(1, 2), P(1, 2)));
            Assert.False(Geometry.Points.IsSamePoint(P(1, 2), P(1, 3)));
            // The top face's corners come back in loop order, with X running 0, 2, 2, 0.
            Assert.Equal(new[] { 0.0, 2, 2, 0 }, Geometry.Points.GetPoint(top).Select(p => p.X));
            Near(2, 3, 1, Geometry.Points.ProjectOnto(DS.Plane.ByOriginNormal(P(0, 0, 1), V(0, 0, 1)), P(2, 3, 5)));
            var square = new List<DS.Line> { L(P(0, 0), P(4, 0)), L(P(4, 0), P(4, 4)), L(P(4, 4), P(0, 4)), L(P(0, 4), P(0, 0)) };
            Assert.True(Geometry.Points.IsInner(new XYZ(1, 1, 0), square));
            Assert.False(Geometry.Points.IsInner(new XYZ(5, 1, 0), square));
            // Distance 5 passes with limit 5 but fails with limit 4, so the limit itself is
            // included; two equal points pass with limit 0.
            Assert.True(Geometry.Points.CompareByDistance(P(0, 0), P(3, 4), 5));
            Assert.False(Geometry.Points.CompareByDistance(P(0, 0), P(3, 4), 4));
            Assert.True(Geometry.Points.CompareByDistance(P(1, 1), P(1, 1), 0));
            Near(3, 0, 0, Geometry.Points.Move(P(0, 0), V(1, 0, 0), 3));
            var cloud = new List<DS.Point> { P(1, 5, 2), P(4, 0, 3), P(2, 2, -1) };
            // Each coordinate's extreme is taken separately, so (4, 5, 3) and (1, 0, −1) are not
            // points of the cloud.
            Near(4, 5, 3, Geometry.Points.MaxPoint(cloud));
            Near(1, 0, -1, Geometry.Points.Minpoint(cloud));
            // (2, 2, −1) is 1 away; the other two points are farther.
            Near(2, 2, -1, Geometry.Points.ClosestPointTo(P(2, 2, 0), cloud));
        }

        [Fact]
        public void LineAndCurveNodesMeasureAndSortCurves()
        {
            // Neither line lies on an axis. Their directions (4, 2) and (−2, 4) have dot product
            // −8 + 8 = 0, and IsVertical is expected to report this perpendicular pair as true.
            DS.Line alongX = L(P(0, 0), P(4, 2)), alongY = L(P(0, 0), P(-2, 4));
            Assert.True(Geometry.Line.IsVertical(alongX, alongY));
            Near(2, 1, 0, Geometry.Line.Midpoint(alongX));
            Assert.True(Geometry.Line.IsRectangular(new[] { L(P(0, 0), P(2, 0)), L(P(2, 0), P(2, 1)), L(P(2, 1), P(0, 1)), L(P(0, 1), P(0, 0)) }));

            Near(4, 2, 0, Geometry.Curves.ToLine(alongX).EndPoint);
            // The polycurve is closed, so three points give three segments, the last running back
            // to the start.
            var parts = Geometry.Curves.DeconstructPolyCurve(DS.PolyCurve.ByPoints(new[] { P(0, 0), P(1, 0), P(1, 1) }, true));
            Assert.Equal(3, ((DS.Curve[])parts["Segments"]).Length);
            Near(1, 1, 0, ((List<DS.Point>)parts["Vertex"])[2]);
            var top = Box().Face(1);
            // A horizontal line at the top's height counts as parallel; a vertical line does not,
            // whichever way it runs.
            Assert.True(Geometry.Curves.IsParallel(top, L(P(0, 0, 3), P(1, 0, 3))));
            Assert.False(Geometry.Curves.IsParallel(top, L(P(0, 0, 0), P(0, 0, 1))));
            Assert.False(Geometry.Curves.IsParallel(top, L(P(0, 0, 1), P(0, 0, 0))));
            // (2, 1) is the midpoint of (0,0)–(4,2); (2, 2) is off the line.
            Assert.True(Geometry.Curves.PointOnCurve(P(2, 1), alongX));
            Assert.False(Geometry.Curves.PointOnCurve(P(2, 2), alongX));
            Assert.True(Geometry.Curves.PointOnPlane(P(5, 5, 1), DS.Plane.ByOriginNormal(P(0, 0, 1), V(0, 0, 1))));
            Near(1, 1, 0, Geometry.Curves.Intersection(L(P(0, 0), P(2, 2)), L(P(0, 2), P(2, 0))));
            // For a line along +X the expected normal is −Y, its right side in plan.
            Near(0, -1, 0, Geometry.Curves.Normal(L(P(0, 0), P(2, 0))));
            // The lines are given out of order and must chain end to start: (0,0)→(1,0),
            // (1,0)→(1,1), (1,1)→(0,1). The X and Y lists below encode these start points.
            var sorted = Geometry.Curves.SortCurves(new List<DS.Curve> { L(P(0, 0), P(1, 0)), L(P(1, 1), P(0, 1)), L(P(1, 0), P(1, 1)) }).ToList();
            Assert.Equal(new[] { 0.0, 1, 1 }, sorted.Select(c => c.StartPoint.X));
            Assert.Equal(new[] { 0.0, 0, 1 }, sorted.Select(c => c.StartPoint.Y));

            // Points act as vectors here: X × Y = Z, and 1·3 + 2·1 + 3·2 = 11.
            Near(0, 0, 1, Geometry.Geometry.CrossMatrix(P(1, 0, 0), P(0, 1, 0)));
            Assert.Equal(11, Geometry.Geometry.DotMatrix(P(1, 2, 3), P(3, 1, 2)));
            var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, 1));
            // The plane is z = 1 with normal +Z, so the point at height 5 is +4 from it and
            // projects to (7, 8, 1).
            Assert.Equal(4, Geometry.Geometry.SignedDistanceTo(plane, new XYZ(7, 8, 5)));
            Near(7, 8, 1, Geometry.Geometry.ProjectOnto(plane, new XYZ(7, 8, 5)));
            Assert.Equal(new[] { 0.0, 2, 2, 0 }, Geometry.Geometry.GetPolygon(top.EdgeLoops.First()).Select(p => p.X));
        }

        [Fact]
        public void LineAndCurveRulesRefuseOrGiveNothing()
        {
            // Each case breaks the rectangle in a different way: only three lines, a slanted side
            // from (2,0) to (3,1), and four lines that form no closed loop.
            Assert.False(Geometry.Line.IsRectangular(new[] { L(P(0, 0), P(2, 0)), L(P(2, 0), P(2, 1)), L(P(2, 1), P(0, 1)) }));
            Assert.False(Geometry.Line.IsRectangular(new[] { L(P(0, 0), P(2, 0)), L(P(2, 0), P(3, 1)), L(P(3, 1), P(0, 1)), L(P(0, 1), P(0, 0)) }));
            Assert.False(Geometry.Line.IsRectangular(new[] { L(P(0, 0), P(2, 0)), L(P(0, 0), P(0, 1)), L(P(1, 0), P(1, 1)), L(P(2, 0), P(2, 1)) }));
            // The two lines share no end, so they cannot be chained. ToList runs the whole sort
            // inside the lambda, so Assert.Throws sees the exception even if the result is
            // produced lazily.
            Assert.Throws<InvalidOperationException>(() => Geometry.Curves.SortCurves(new List<DS.Curve> { L(P(0, 0), P(1, 0)), L(P(5, 5), P(6, 5)) }).ToList());
            // Parallel lines have no intersection, and the result is expected to be null.
            Assert.Null(Geometry.Curves.Intersection(L(P(0, 0), P(1, 0)), L(P(0, 1), P(1, 1))));
        }

        [Fact]
        public void SurfaceNodesSortTheSurfacesOfASolidAndFindTheirRevitFaces()
        {
            // The box goes into a DirectShape and its solid is read back and converted, so the
            // surfaces tested come from a Revit solid.
            var doc = NewProject();
            var shape = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
            var box = Box();
            shape.SetShape(new List<GeometryObject> { box });
            var solid = Revit.GeometryConversion.RevitToProtoSolid.ToProtoType(shape.get_Geometry(new Options()).OfType<Solid>().Single());

            var top = Geometry.Surface.Top(solid).Single();
            Assert.All(Geometry.Surface.Vertices(top), p => Assert.Equal(3, p.Z));
            Assert.All(Geometry.Surface.Vertices(Geometry.Surface.Bottom(solid).Single()), p => Assert.Equal(0, p.Z));
            Assert.Equal(4, Geometry.Surface.Vertical(solid).Count);
            // One quad rises 1 while shifting 0.05 in Y, about 2.9 degrees off vertical. It has no
            // bottom and must still count as vertical.
            var leaning = DS.Solid.ByJoinedSurfaces(new[] { DS.Surface.ByPerimeterPoints(new[] { P(0, 0, 0), P(0, 0.05, 1), P(1, 0.05, 1), P(1, 0, 0) }) });
            Assert.Empty(Geometry.Surface.Bottom(leaning));
            Assert.Single(Geometry.Surface.Vertical(leaning));
            // Assert.Same requires the very PlanarFace object of the box.
            Assert.Same(box.Face(1), Geometry.Surface.ToFaces(top));
            // A triangle built only in Dynamo maps to no Revit face.
            Assert.Null(Geometry.Surface.ToFaces(DS.Surface.ByPerimeterPoints(new[] { P(0, 0), P(1, 0), P(1, 1) })));
        }

        [Fact]
        public void FaceNodesDescribeAPlanarFace()
        {
            var doc = NewProject();
            var box = Box();
            var top = box.Face(1);
            var steel = new Material(doc, "Steel");
            top.MaterialElementId = steel.Id;

            Assert.Equal(6, Geometry.Face.PlanarFaces(box.Faces.ToList()).Count);
            // The CylindricalFace is dropped and only the planar top remains.
            Assert.Equal(new[] { top }, Geometry.Face.PlanarFaces(new List<Face> { new CylindricalFace(), top }));
            // Expected values for the top: origin at its first corner (0, 0, 3), area 2·2 = 4,
            // normal +Z.
            Near(0, 0, 3, Geometry.Face.Origin(top));
            Assert.Equal(4, Geometry.Face.Area(top));
            Near(0, 0, 1, Geometry.Face.Normal(top));
            Near(0, 0, 1, ((Plane)Geometry.Face.Surface(top)).Normal);
            Assert.Equal(steel.Id.IntegerValue, Geometry.Face.MaterialElement(top).Id);
            var edges = Geometry.Face.Line(top);
            Assert.Equal(4, edges.Count);
            // The edges follow the loop from the first corner, so the first ends at (2, 0, 3).
            Near(2, 0, 3, edges[0].EndPoint);
            Assert.Equal(4, Geometry.Face.Vertex(top).Count);
            // The point is 0.5 below the top and 2.5 above the bottom, so the top is nearest.
            Assert.Same(top, Geometry.Face.DistanceMinToPoint(new List<PlanarFace> { box.Face(0), top }, new XYZ(1, 1, 2.5)));
            Near(1, 1, 3, Geometry.Face.MidPoint(top));
            var transform = Geometry.Face.CreateTransformFromPlanarFace(top);
            Near(0, 0, 3, transform.Origin);
            Near(0, 1, 0, transform.BasisY);
        }

        [Fact]
        public void FaceIsVerticalForAWallFaceAndHorizontalForAFloorFace()
        {
            var box = Box();
            Assert.True(Geometry.Face.IsVertical(box.Face(2)));
            Assert.False(Geometry.Face.IsHorizontal(box.Face(2)));
            Assert.True(Geometry.Face.IsHorizontal(box.Face(0)));
            Assert.False(Geometry.Face.IsVertical(box.Face(0)));
            // The corners (0,0), (2,1), (1,3), (−1,2) form a square turned off the axes; its side
            // must still read as vertical.
            Assert.True(Geometry.Face.IsVertical(Box(new XYZ(0, 0, 0), new XYZ(2, 1, 0), new XYZ(1, 3, 0), new XYZ(-1, 2, 0)).Face(2)));
        }

        [Fact]
        public void CreateCutPlaneSolidRisesFromTheLevelToTheCutPlane()
        {
            var doc = NewProject();
            // The level is at elevation 10. The crop box is reset to 4 by 6 in plan, with Z from
            // −5 to 20.
            var plan = NewPlan(doc, 10);
            plan.CropBox = new BoundingBoxXYZ { Min = new XYZ(0, 0, -5), Max = new XYZ(4, 6, 20) };

            var solid = Geometry.Geometry.CreateCutPlaneSolid(plan.Wrap());

            // The base takes the crop box's X and Y but sits at the level's elevation 10, not at
            // the crop box's −5.
            var bottom = Geometry.Surface.Vertices(Geometry.Surface.Bottom(solid).Single()).ToList();
            Assert.Equal(new[] { 0.0, 4 }, bottom.Select(p => p.X).Distinct().OrderBy(x => x));
            Assert.Equal(new[] { 0.0, 6 }, bottom.Select(p => p.Y).Distinct().OrderBy(y => y));
            Assert.All(bottom, p => Assert.Equal(10, p.Z));
            // The top is 4 above the level, at 14; the crop box's top of 20 does not set it.
            Assert.All(Geometry.Surface.Vertices(Geometry.Surface.Top(solid).Single()), p => Assert.Equal(14, p.Z));
        }

        [Fact]
        public void CadConvertTurnsDxfPointsAndLinesIntoDynamoGeometry()
        {
            Near(1, 2, 3, DynaMEP.Lib.CadConvert.ToGeometryPoint(new netDxf.Vector3(1, 2, 3)));
            // A DXF Vector2 gets Z = 0.
            Near(4, 5, 0, DynaMEP.Lib.CadConvert.ToGeometryPoint(new netDxf.Vector2(4, 5)));
            var line = DynaMEP.Lib.CadConvert.ToGeometryLine(new netDxf.Entities.Line(new netDxf.Vector3(0, 0, 0), new netDxf.Vector3(3, 4, 0)));
            Assert.Equal(5, line.Length);
        }
    }
}
