using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Revit.Elements;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Xunit;
using DS = Autodesk.DesignScript.Geometry;

// DocumentManager is one shared instance: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Plays Dynamo for Revit's part: a running Revit with a new project as the current document.
    public static class Host
    {
        public static Document NewProject()
        {
            var application = new Autodesk.Revit.ApplicationServices.Application();
            var document = application.NewProjectDocument("");
            // Commits and drops any transaction left open by an earlier test before the new
            // document becomes current.
            TransactionManager.Instance.ForceCloseTransaction();
            DocumentManager.Instance.CurrentDBDocument = document;
            DocumentManager.Instance.CurrentUIApplication = new UIApplication(application) { ActiveUIDocument = new UIDocument(document) };
            return document;
        }

        /// <summary>
        /// true marks the element as owned by Revit, so the wrapper does not delete it.
        /// </summary>
        public static Revit.Elements.Element Wrap(this Autodesk.Revit.DB.Element element) { return element.ToDSType(true); }

        // A pipe of the document's one pipe type and cold water system, both made the first time.
        public static Pipe NewPipe(Document document, XYZ start, XYZ end)
        {
            // The first type and system found are reused, so all pipes in one document share them.
            var type = new FilteredElementCollector(document).OfClass(typeof(PipeType)).FirstOrDefault() ?? new PipeType(document, "Copper");
            var system = new FilteredElementCollector(document).OfClass(typeof(PipingSystemType)).FirstOrDefault()
                ?? new PipingSystemType(document, "Cold Water", PipeSystemType.DomesticColdWater);
            // No level is given for the pipe.
            return Pipe.Create(document, system.Id, type.Id, ElementId.InvalidElementId, start, end);
        }

        // A plan of a new level at the elevation, showing 100 by 50 feet.
        public static ViewPlan NewPlan(Document document, double elevation = 0)
        {
            var plan = ViewPlan.Create(document, new ViewFamilyType(document, "Floor Plan", ViewFamily.FloorPlan).Id, Autodesk.Revit.DB.Level.Create(document, elevation).Id);
            // The crop box is flat, with both corners at z 0.
            plan.CropBox = new BoundingBoxXYZ { Min = new XYZ(0, 0, 0), Max = new XYZ(100, 50, 0) };
            return plan;
        }

        // A 2 x 2 box, 3 high, from the origin, or one on the four corners: faces bottom, top, then the sides from the first corner.
        public static Solid Box(params XYZ[] corners)
        {
            if (corners.Length == 0) corners = new[] { new XYZ(0, 0, 0), new XYZ(2, 0, 0), new XYZ(2, 2, 0), new XYZ(0, 2, 0) };
            // (i + 1) % 4 joins the fourth corner back to the first, closing the loop.
            var loop = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])).ToList());
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, 3);
        }

        /// <summary>
        /// The cast throws if the face at that index is not planar.
        /// </summary>
        public static PlanarFace Face(this Solid solid, int index) { return (PlanarFace)solid.Faces.ElementAt(index); }

        public static void Near(double x, double y, double z, DS.Point point) { Near(x, y, z, new XYZ(point.X, point.Y, point.Z)); }
        public static void Near(double x, double y, double z, DS.Vector vector) { Near(x, y, z, new XYZ(vector.X, vector.Y, vector.Z)); }

        public static void Near(double x, double y, double z, XYZ xyz)
        {
            // Equal to 6 decimal places, which leaves room for rounding in the geometry.
            Assert.Equal(x, xyz.X, 6);
            Assert.Equal(y, xyz.Y, 6);
            Assert.Equal(z, xyz.Z, 6);
        }
    }
}
