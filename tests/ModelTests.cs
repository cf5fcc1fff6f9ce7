/*
 * Checks the model nodes against a fresh project from the Host helpers: bounding box measures and
 * queries, document, type and category lookups, the selection filters, link insertion and
 * placement, point cloud readings and ceiling slope. Each test builds its own project and elements
 * first. It then calls the node methods and compares their results with values worked out by hand
 * from the input geometry. Calls that pass null for the document still see the elements built in
 * the project NewProject returns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Xunit;
using static Tests.Host;
using DS = Autodesk.DesignScript.Geometry;

namespace Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Builds an axis-aligned Dynamo box from its minimum corner (x0, y0, z0) and its maximum
        /// corner (x1, y1, z1).
        /// </summary>
        private static DS.BoundingBox Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            return DS.BoundingBox.ByCorners(DS.Point.ByCoordinates(x0, y0, z0), DS.Point.ByCoordinates(x1, y1, z1));
        }

        [Fact]
        public void BoundingBoxNodesMeasureCrossScaleAndFindElements()
        {
            var doc = NewProject();
            // This pipe runs from x 0.5 to 1.5 at y 1, z 1, so it lies wholly inside the 2 by 3 by
            // 4 box; the second pipe at x 10 lies outside, and ElementInside must leave it out.
            var inside = NewPipe(doc, new XYZ(0.5, 1, 1), new XYZ(1.5, 1, 1));
            NewPipe(doc, new XYZ(10, 10, 10), new XYZ(12, 10, 10));
            var box = Box(0, 0, 0, 2, 3, 4);

            // The four corners come back with X 0, 2, 2, 0, so they go round the rectangle rather
            // than in min/max order, and all of them sit at Z 0.
            Assert.Equal(new[] { 0.0, 2, 2, 0 }, RevitModel.BoundingBox.Corners(box).Select(p => p.X));
            Assert.All(RevitModel.BoundingBox.Corners(box), p => Assert.Equal(0, p.Z));
            Assert.Equal(inside.Id.IntegerValue, RevitModel.BoundingBox.ElementInside(box).Single().Id);
            // Crossing takes the larger of the minima and the smaller of the maxima:
            // (0,0,0)-(2,3,4) against (1,1,1)-(5,5,5) gives (1,1,1)-(2,3,4).
            var crossing = RevitModel.BoundingBox.GetCrossingBox(box, Box(1, 1, 1, 5, 5, 5));
            Near(1, 1, 1, crossing.MinPoint);
            Near(2, 3, 4, crossing.MaxPoint);
            Near(1, 1.5, 2, RevitModel.BoundingBox.Center(box));
            Assert.Equal(new[] { 2.0, 3, 4 }, new[] { RevitModel.BoundingBox.Length(box), RevitModel.BoundingBox.Width(box), RevitModel.BoundingBox.Height(box) });
            // Scaling by 2 about the center (1, 1.5, 2) doubles the half sizes (1, 1.5, 2) to (2,
            // 3, 4), which gives min (-1, -1.5, -2) and max (3, 4.5, 6).
            var scaled = RevitModel.BoundingBox.Scale(box, 2);
            Near(-1, -1.5, -2, scaled.MinPoint);
            Near(3, 4.5, 6, scaled.MaxPoint);
            Assert.True(RevitModel.BoundingBox.IsOverlap(box, Box(1, 1, 1, 5, 5, 5)));

            // One model curve is made per box edge; the 12 edges are four each of lengths 2, 3 and
            // 4, so they add to 36, checked to 9 decimal places, and the collector confirms they
            // are stored in the document.
            var edges = RevitModel.BoundingBox.MakeModelCurve(box);
            Assert.Equal(12, edges.Count);
            Assert.Equal(12, new FilteredElementCollector(doc).OfClass(typeof(ModelCurve)).Count());
            Assert.Equal(4 * (2 + 3 + 4), edges.Sum(e => ((ModelCurve)e.InternalElement).GeometryCurve.Length), 9);
        }

        [Fact]
        public void BoundingBoxesApartDoNotOverlap()
        {
            // The X ranges 0 to 1 and 2 to 3 leave a gap, so boxes that share only their Y and Z
            // ranges must not count as overlapping.
            Assert.False(RevitModel.BoundingBox.IsOverlap(Box(0, 0, 0, 1, 1, 1), Box(2, 0, 0, 3, 1, 1)));
        }

        [Fact]
        public void DocumentAndElementQueriesFindElementsTypesAndCategories()
        {
            var doc = NewProject();
            var level = Level.Create(doc, 0);
            var pipe = NewPipe(doc, XYZ.Zero, XYZ.BasisX);
            // A link instance is needed for ElementlinkFilter, which must accept it and reject the
            // pipe.
            var link = RevitLinkInstance.Create(doc, RevitLinkType.Create(doc, ModelPathUtils.ConvertUserVisiblePathToModelPath("/models/arch.rvt"), new RevitLinkOptions(true)).ElementId);

            Assert.Same(doc, RevitModel.Documents.Current());
            // The node lists element instances: the pipe is found, but the pipe's type is not.
            Assert.Contains(pipe.Id.IntegerValue, RevitModel.Documents.ElementIndocument(null).Select(e => e.Id));
            Assert.DoesNotContain(pipe.GetTypeId().IntegerValue, RevitModel.Documents.ElementIndocument(null).Select(e => e.Id));
            Assert.Contains(BuiltInCategory.OST_PipeCurves, RevitModel.Documents.BuiltInCategory(null).Cast<BuiltInCategory>());
            // Returns one list per requested category, in the order given, so index 0 holds the
            // pipes and index 1 the Levels result.
            var found = RevitModel.Documents.ElementFromBuiltInCategory(null, new[] { BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_Levels });
            Assert.Equal(pipe.Id.IntegerValue, found[0].Single().Id);
            Assert.Empty(found[1]);
            // Given a type, the node returns an element of that type; after the second pipe is
            // switched to Steel, asking with Steel must return that pipe.
            Assert.Equal(pipe.Id.IntegerValue, RevitModel.ElementType.Element(doc.GetElement(pipe.GetTypeId()).Wrap()).Id);
            var steel = new PipeType(doc, "Steel");
            var steelPipe = NewPipe(doc, XYZ.Zero, XYZ.BasisY);
            steelPipe.ChangeTypeId(steel.Id);
            Assert.Equal(steelPipe.Id.IntegerValue, RevitModel.ElementType.Element(steel.Wrap()).Id);
            var valve = new FamilySymbol(new Family(doc, "Valve", BuiltInCategory.OST_MechanicalEquipment), "Small");
            valve.Activate();
            doc.Create.NewFamilyInstance(XYZ.Zero, valve, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            doc.Create.NewFamilyInstance(XYZ.BasisX, valve, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            // Two instances of the one Valve family still give a single family, so families are
            // not repeated per instance.
            Assert.Equal(valve.Family.Id.IntegerValue, RevitModel.Documents.GetAllFamilies(null).Single().Id);
            Assert.Equal("PipeCurves", DynaMEP.RevitElements.GetCategory(pipe.Wrap()).Name);
            Assert.Equal(pipe.Id, DynaMEP.RevitElements.GetId(pipe.Wrap()));

            Assert.True(new DynaMEP.Revit.ElementFilter().AllowElement(pipe));
            Assert.False(new DynaMEP.Revit.ElementFilter().AllowElement(null));
            Assert.True(new DynaMEP.Revit.Pipesfilter().AllowElement(pipe));
            Assert.False(new DynaMEP.Revit.Pipesfilter().AllowElement(level));
            // The filter takes its category from the public categories field; it accepts elements
            // of that category but rejects every reference, even one to the pipe itself.
            var byCategory = new DynaMEP.Revit.CategoryFilter { categories = Revit.Elements.Category.ById((int)BuiltInCategory.OST_PipeCurves) };
            Assert.True(byCategory.AllowElement(pipe));
            Assert.False(byCategory.AllowElement(level));
            Assert.False(byCategory.AllowReference(new Reference(pipe), XYZ.Zero));
            Assert.True(new DynaMEP.Revit.ElementlinkFilter().AllowElement(link));
            Assert.False(new DynaMEP.Revit.ElementlinkFilter().AllowElement(pipe));
            // Takes the category as a name string and matches the level but not the pipe.
            Assert.True(new RevitModel.CategorySelectionFilter("Levels").AllowElement(level));
            Assert.False(new RevitModel.CategorySelectionFilter("Levels").AllowElement(pipe));
        }

        [Fact]
        public void LinkedModelNodesInsertLoadUnloadAndPlaceLinks()
        {
            var doc = NewProject();

            // The placement is passed as text; the theory below expects "-1" to place a pinned
            // link.
            var link = RevitModel.LinkedElement.Insert(null, "/models/arch.rvt", true, "-1");

            var links = RevitModel.LinkedElement.GetLinkInstance(null);
            // The result is a dictionary keyed "Revitlinkinstance" for the wrapped instances and
            // "LinkedName" for the names, and the name is only the file part of the path.
            Assert.Equal(link.Id, ((IEnumerable<Revit.Elements.Element>)links["Revitlinkinstance"]).Single().Id);
            Assert.Equal(new[] { "arch.rvt" }, (IEnumerable<string>)links["LinkedName"]);
            Assert.True(RevitModel.LinkedElement.IsLoaded(link));
            // Unload returns the link's type rather than the instance, and IsLoaded reads false
            // afterwards.
            Assert.Equal(link.InternalElement.GetTypeId().IntegerValue, RevitModel.LinkedElement.Unload(link).Id);
            Assert.False(RevitModel.LinkedElement.IsLoaded(link));

            Assert.True(RevitModel.LinkedElement.Move(link, DS.Point.ByCoordinates(3, 4, 0)));
            // After moving the link by (3, 4, 0), the transform read back has origin (-3, -4, 0)
            // and an unchanged X axis, so it is the inverse of the move with no rotation.
            var inverse = RevitModel.LinkedElement.GetTransform(link);
            Near(-3, -4, 0, RevitModel.LinkedElement.GetOrigin(inverse));
            Near(1, 0, 0, RevitModel.LinkedElement.GetCoordinateSystem(inverse).XAxis);
            // Returns the string "true" rather than a bool; afterwards the link is unpinned and
            // its transform is identity again.
            Assert.Equal("true", RevitModel.LinkedElement.ToProjectBasePoint(link));
            Assert.False(link.InternalElement.Pinned);
            Assert.True(RevitModel.LinkedElement.GetTransform(link).IsIdentity);
            // A second move gives ToInternalOrigin a nonzero offset to undo, so the identity check
            // that follows is not left over from the previous reset.
            RevitModel.LinkedElement.Move(link, DS.Point.ByCoordinates(1, 0, 0));
            Assert.Equal("true", RevitModel.LinkedElement.ToInternalOrigin(link));
            Assert.True(RevitModel.LinkedElement.GetTransform(link).IsIdentity);
        }

        [Theory]
        [InlineData("null", false)]
        [InlineData("-1", true)]
        [InlineData("0", true)]
        [InlineData("1", true)]
        [InlineData("2", true)]
        public void LinkedElementInsertPinsTheLinkForEachPlacement(string placement, bool pinned)
        {
            var doc = NewProject();

            // Every placement listed in the data places a link; only "null" leaves it unpinned.
            var link = RevitModel.LinkedElement.Insert(null, "/models/arch.rvt", true, placement);

            Assert.IsType<RevitLinkInstance>(link.InternalElement);
            Assert.Equal(pinned, link.InternalElement.Pinned);
        }

        [Fact]
        public void LinkedElementInsertWithAnUnknownPlacementPlacesNoLink()
        {
            var doc = NewProject();

            // A placement outside the accepted values returns null and adds no link instance at
            // all.
            Assert.Null(RevitModel.LinkedElement.Insert(null, "/models/arch.rvt", true, "3"));
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)));
        }

        [Fact]
        public void PointCloudNodesReadScansAndTransforms()
        {
            var doc = NewProject();
            // The cloud is shifted 5 feet along X and has two scans, each with its own origin.
            var cloud = new PointCloudInstance(doc, "Plant room", Transform.CreateTranslation(new XYZ(5, 0, 0)), new Dictionary<string, XYZ> { { "B-01", new XYZ(1, 2, 3) }, { "B-02", new XYZ(4, 5, 6) } });
            var clouds = new List<Revit.Elements.Element> { cloud.Wrap() };

            var all = PointCloud.PointCloud.GetAllPointCloud();
            Assert.Equal(cloud.Id.IntegerValue, ((List<Revit.Elements.Element>)all["PointCloudInstance"]).Single().Id);
            Assert.Equal(new[] { "Plant room" }, (List<string>)all["NamePointCloud"]);
            Assert.Same(cloud, ((List<PointCloudInstance>)PointCloud.PointCloud.GetAll()["PointClouds"]).Single());
            var scans = PointCloud.PointCloud.GetScanPC(clouds);
            // The scan names of one cloud are joined into a single comma-separated string, and
            // ScanOrigin holds one point per cloud: that of the first scan, B-01.
            Assert.Equal(new[] { "B-01, B-02" }, (IList<string>)scans["GetScans"]);
            Near(1, 2, 3, ((List<XYZ>)scans["ScanOrigin"]).Single());
            Near(5, 0, 0, PointCloud.PointCloud.Origin(clouds).Single());
            // A pure translation keeps the determinant and scale at 1 and the Z basis at (0, 0,
            // 1), yet it is not identity because of the 5 foot shift.
            Assert.Equal(1, PointCloud.PointCloud.Determinant(clouds).Single(), 9);
            Assert.False(PointCloud.PointCloud.Isidentity(clouds).Single());
            Assert.True(PointCloud.PointCloud.IsConformal(clouds).Single());
            Assert.True(PointCloud.PointCloud.IsTranslation(clouds).Single());
            Assert.Equal(1, PointCloud.PointCloud.Scale(clouds).Single(), 9);
            Near(0, 0, 1, ((List<XYZ>)PointCloud.PointCloud.Basis(clouds)["BasisZ"]).Single());
        }

        [Fact]
        public void CeilingSloopReadsTheSlopeOfTheSlopeArrow()
        {
            var doc = NewProject();
            var level = Level.Create(doc, 0);
            var corners = new[] { new XYZ(0, 0, 3), new XYZ(4, 0, 3), new XYZ(4, 4, 3), new XYZ(0, 4, 3) };
            var profile = new List<CurveLoop> { CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])).ToList()) };

            // The slope arrow runs along the first edge of the profile, with slope 0.25.
            var sloped = Ceiling.Create(doc, profile, ElementId.InvalidElementId, level.Id, Line.CreateBound(corners[0], corners[1]), 0.25);
            var flat = Ceiling.Create(doc, profile, ElementId.InvalidElementId, level.Id);

            // Sloop returns the slope as a string, and null for a ceiling made without a slope
            // arrow.
            Assert.Equal("0.25", RevitModel.Ceiling.Sloop(sloped.Wrap()));
            Assert.Null(RevitModel.Ceiling.Sloop(flat.Wrap()));
        }
    }
}
