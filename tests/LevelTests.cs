/*
 * Checks the level, grid and group nodes on fresh projects made by NewProject and NewPlan.
 * Elements reach the nodes through Wrap, and results are read back from the returned dictionaries
 * and strings or from the Revit elements. The expected values follow from the coordinates and
 * elevations each test sets up.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using static Tests.Host;
using DS = Autodesk.DesignScript.Geometry;

namespace Tests
{
    public class LevelTests
    {
        [Fact]
        public void LevelNodesListLevelsTheirViewsAndCurves()
        {
            var doc = NewProject();
            var plan = NewPlan(doc);
            var ground = plan.GenLevel;
            var roof = Level.Create(doc, 10.4);
            ground.SetCurveInView(DatumExtentType.ViewSpecific, plan, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(30, 0, 0)));

            // The document argument is null. The test expects the current project's levels in
            // elevation order: the plan's level at 0, then the roof at 10.4.
            var all = RevitModel.Levels.GetAllLevel(null);

            Assert.Equal(new[] { "Level 1", "Level 2" }, (IEnumerable<string>)all["LevelName"]);
            Assert.Equal(new List<double> { 0, 10.4 }, all["Elevation"]);
            Assert.All((IEnumerable<Revit.Elements.Element>)all["Level"], l => Assert.IsType<Revit.Elements.Level>(l));
            // Only the ground level has a plan, the one made by NewPlan.
            Assert.True(RevitModel.Levels.LevelHasView((Revit.Elements.Level)ground.Wrap()));
            Assert.False(RevitModel.Levels.LevelHasView((Revit.Elements.Level)roof.Wrap()));
            Assert.Equal(30, RevitModel.Levels.Curve(ground.Wrap(), plan.Wrap()).Single().Length);
        }

        [Fact]
        public void LowAndHighLevelFindTheLevelBelowAndAboveAnElevation()
        {
            var doc = NewProject();
            var levels = new[] { 0.0, 10, 20 }.Select(e => Level.Create(doc, e)).ToList();
            // Maps a returned level to its place in levels by id, so 0, 1 and 2 stand for
            // elevations 0, 10 and 20.
            System.Func<Revit.Elements.Level, int> index = l => levels.FindIndex(x => x.Id.IntegerValue == l.Id);

            // At 10 both LowLevel and HighLevel return the level at 10 itself. At 15, LowLevel
            // gives 10 and HighLevel gives 20. Below every level both give the lowest, and above
            // every level both give the highest.
            Assert.Equal(new[] { 1, 1, 0, 2 }, new[] { 10.0, 15, -5, 25 }.Select(e => index(RevitModel.Levels.LowLevel(doc, e))));
            Assert.Equal(new[] { 1, 2, 0, 2 }, new[] { 10.0, 15, -5, 25 }.Select(e => index(RevitModel.Levels.HighLevel(doc, e))));
            // Given a level, LowLevel returns the next level down, and null for the lowest.
            Assert.Equal(1, index(RevitModel.Levels.LowLevel((Revit.Elements.Level)levels[2].Wrap())));
            Assert.Equal(0, index(RevitModel.Levels.LowLevel((Revit.Elements.Level)levels[1].Wrap())));
            Assert.Null(RevitModel.Levels.LowLevel((Revit.Elements.Level)levels[0].Wrap()));
        }

        [Fact]
        public void GridNodesSwitchExtentsAndGiveCurves()
        {
            var doc = NewProject();
            var plan = NewPlan(doc);
            var grid = Grid.Create(doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, 20, 0)));
            var grids = new List<Revit.Elements.Element> { grid.Wrap() };
            var view = (Revit.Elements.Views.View)plan.Wrap();

            // 3D to 2D makes the grid's ends view specific in the plan; 2D to 3D makes them model
            // extents again.
            Assert.Equal("Execute", RevitModel.Grid.Convert3DTo2D(view, grids));
            Assert.Equal(DatumExtentType.ViewSpecific, grid.GetDatumExtentTypeInView(DatumEnds.End1, plan));
            Assert.Equal("Execute", RevitModel.Grid.Convert2DTo3D(view, grids));
            Assert.Equal(DatumExtentType.Model, grid.GetDatumExtentTypeInView(DatumEnds.End0, plan));
            Near(0, 20, 0, RevitModel.Grid.Curve(grid.Wrap(), plan.Wrap()).Single().EndPoint);
        }

        /// <summary>
        /// Both bubbles start shown. Code −1 hides End1, 0 hides End0, 1 keeps both and 2 hides
        /// both. The text "null" returns "null" and changes nothing.
        /// </summary>
        [Theory]
        [InlineData("-1", "Execute", true, false)]
        [InlineData("0", "Execute", false, true)]
        [InlineData("1", "Execute", true, true)]
        [InlineData("2", "Execute", false, false)]
        [InlineData("null", "null", true, true)]
        public void GridBubbleShowsAndHidesTheEndsByCode(string code, string respond, bool end0, bool end1)
        {
            var doc = NewProject();
            var plan = NewPlan(doc);
            var grid = Grid.Create(doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, 20, 0)));
            grid.ShowBubbleInView(DatumEnds.End0, plan);
            grid.ShowBubbleInView(DatumEnds.End1, plan);

            Assert.Equal(respond, RevitModel.Grid.Bubble(code, new List<Revit.Elements.Element> { grid.Wrap() }, (Revit.Elements.Views.View)plan.Wrap()));
            Assert.Equal(new[] { end0, end1 }, new[] { grid.IsBubbleVisibleInView(DatumEnds.End0, plan), grid.IsBubbleVisibleInView(DatumEnds.End1, plan) });
        }

        [Fact]
        public void GroupNodesGroupElementsAndTurnTheGroup()
        {
            var doc = NewProject();
            var pipes = new[] { NewPipe(doc, new XYZ(30, 0, 0), new XYZ(40, 0, 0)), NewPipe(doc, new XYZ(30, 10, 0), new XYZ(40, 10, 0)) };

            // The two pipes span X 30 to 40 and Y 0 to 10, and the group is placed at their centre
            // (35, 5, 0).
            var group = RevitModel.Group.Create("Risers", pipes.Select(p => p.Wrap()).ToList());

            Assert.Equal("Risers", group.Name);
            var location = (LocationPoint)group.InternalElement.Location;
            Near(35, 5, 0, location.Point);
            // Rotate returns the same group and turns it 90 degrees about Z through its location,
            // which stays put. Pipe 0's start (30,0) sits at (−5,−5) from the centre and moves to
            // (5,−5), that is (40,0); its end (40,0) moves to (40,10).
            Assert.Same(group, RevitModel.Group.Rotate(group, DS.Vector.ByCoordinates(0, 0, 1), 90));
            Near(35, 5, 0, location.Point);
            Near(40, 0, 0, ((LocationCurve)pipes[0].Location).Curve.GetEndPoint(0));
            Near(40, 10, 0, ((LocationCurve)pipes[0].Location).Curve.GetEndPoint(1));
        }
    }
}
