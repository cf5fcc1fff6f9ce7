/*
 * Checks the sheet side of the nodes: title blocks and sheet sizes, sheet creation from name and
 * number lists, viewports, and text notes with their leaders. It also covers schedules placed on
 * sheets and exported to CSV, and the project location's name and north. Each test builds a
 * project, a sheet through NewSheet and plan views through Host helpers. It then compares the
 * nodes' dictionaries and wrapped elements with values derived from the input. Results are read by
 * fixed string keys, so renaming a key in a node breaks these tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using static Tests.Host;
using DS = Autodesk.DesignScript.Geometry;

namespace Tests
{
    public class SheetTests
    {
        // A sheet with an A1 title block, 2.76 by 1.95 feet.
        private static ViewSheet NewSheet(Document doc)
        {
            // Width and height are stored as double parameters on the title block type, and both
            // the sheet and the title block Size nodes must read them back.
            var symbol = new FamilySymbol(new Family(doc, "A1 Metric", BuiltInCategory.OST_TitleBlocks), "A1");
            new Parameter(symbol, BuiltInParameter.SHEET_WIDTH, StorageType.Double).Set(2.76);
            new Parameter(symbol, BuiltInParameter.SHEET_HEIGHT, StorageType.Double).Set(1.95);
            return ViewSheet.Create(doc, symbol.Id);
        }

        [Fact]
        public void SheetAndTitleBlockNodesListSizeAndCreateSheets()
        {
            var doc = NewProject();
            var sheet = (Revit.Elements.Views.Sheet)NewSheet(doc).Wrap();
            var plan = (Revit.Elements.Views.View)NewPlan(doc).Wrap();

            // Passing null as the document still finds the A1 type made by NewSheet.
            Assert.Equal("A1", RevitModel.Sheets.AllTitleblock(null).Single().Name);
            var titleBlock = RevitModel.Sheets.Titleblock(sheet).Single();
            var size = RevitModel.Sheets.Size(sheet);
            Assert.Equal(new object[] { 2.76, 1.95 }, new[] { size["width"], size["height"] });
            var blockSize = RevitModel.Titleblock.Size(titleBlock);
            Assert.Equal(new object[] { 2.76, 1.95 }, new[] { blockSize["width"], blockSize["height"] });

            // Names and numbers are paired by index, and every new sheet uses the title block
            // found on the first sheet.
            var created = RevitModel.Sheets.Create(new List<string> { "Plan", "M/Sections" }, new List<string> { "M101", "M102" }, titleBlock);
            Assert.Equal("Executed", created["Message"]);
            var sheets = ((List<Revit.Elements.Element>)created["Sheets"]).Select(s => (ViewSheet)s.InternalElement).ToList();
            // The slash in "M/Sections" is dropped from the sheet name, while the numbers are kept
            // as given.
            Assert.Equal(new[] { "Plan", "MSections" }, sheets.Select(s => s.Name));
            Assert.Equal(new[] { "M101", "M102" }, sheets.Select(s => s.SheetNumber));
            Assert.Single(RevitModel.Sheets.Titleblock(sheets[1].Wrap()));
            // Three sheets: the first one plus the two just created.
            Assert.Equal(3, RevitModel.Sheets.All(null).Count());

            // Places the plan with its viewport centered at (1, 0.5, 0), which ViewportLocations
            // reads back.
            var viewport = RevitModel.Sheets.AddView(sheet, plan, DS.Point.ByCoordinates(1, 0.5, 0));
            Assert.IsType<Viewport>(viewport.InternalElement);
            Near(1, 0.5, 0, RevitModel.Sheets.ViewportLocations(sheet).Single());
            Assert.Equal(plan.Id, ((Revit.Elements.Element)RevitModel.Sheets.PlacedViews(sheet).Single()).Id);
        }

        [Fact]
        public void SheetsCreateWithFewerNumbersThanNamesReportsWhyItStopped()
        {
            var doc = NewProject();
            var titleBlock = RevitModel.Sheets.Titleblock(NewSheet(doc).Wrap()).Single();

            // Two names but one number: the node makes the first sheet, then stops at the missing
            // number and reports an out-of-range message instead of "Executed", keeping the sheet
            // it already made.
            var created = RevitModel.Sheets.Create(new List<string> { "Plan", "Sections" }, new List<string> { "M101" }, titleBlock);

            Assert.Single((List<Revit.Elements.Element>)created["Sheets"]);
            Assert.Contains("out of range", (string)created["Message"]);
        }

        [Fact]
        public void ViewportNodesGiveOutlinesScaleViewAndLocation()
        {
            var doc = NewProject();
            var sheet = NewSheet(doc);
            var plan = NewPlan(doc);
            var viewport = Viewport.Create(doc, sheet.Id, plan.Id, new XYZ(2, 1, 0)).Wrap();

            // The box is centered on the placement point (2, 1); min (1.5, 0.75) and max (2.5,
            // 1.25) make it 1 by 0.5, so the four lines form a rectangle with perimeter 2 × (1 +
            // 0.5) = 3.
            var box = RevitModel.ViewPort.BoxOutLine(viewport);
            Near(1.5, 0.75, 0, (DS.Point)box["minpoint"]);
            Near(2.5, 1.25, 0, (DS.Point)box["maxpoint"]);
            Assert.Equal(4, ((IList)box["lines"]).Count);
            Assert.Equal(3, ((DS.Rectangle)box["rectangle"]).Length, 9);
            // The label outline sits under the box: it has the same X span, its top is the box
            // bottom at 0.75, and it is 1/48 foot high.
            var label = RevitModel.ViewPort.LabelOutLine(viewport);
            Near(1.5, 0.75 - 1 / 48.0, 0, (DS.Point)label["minpoint"]);
            Near(2.5, 0.75, 0, (DS.Point)label["maxpoint"]);
            // The viewport reports the plan's scale, 100.
            Assert.Equal(100, RevitModel.ViewPort.Scale(viewport));
            Assert.Equal(plan.Id.IntegerValue, RevitModel.ViewPort.View(viewport).Id);
            Near(2, 1, 0, RevitModel.ViewPort.Location(viewport));
            // SetLocation moves the box center, as GetBoxCenter shows.
            RevitModel.ViewPort.SetLocation(viewport, DS.Point.ByCoordinates(3, 3, 0));
            Near(3, 3, 0, ((Viewport)viewport.InternalElement).GetBoxCenter());
        }

        [Fact]
        public void TextNoteNodesReadSetLeadAndCopyNotes()
        {
            var doc = NewProject();
            var plan = NewPlan(doc);
            var other = NewPlan(doc, 10);
            var note = TextNote.Create(doc, plan.Id, new XYZ(1, 2, 0), "AB", new TextNoteOptions()).Wrap();

            // A fresh note reads up (0,1,0), base (1,0,0) and angle 0.
            Near(0, 1, 0, RevitModel.TextNote.UpDirection(note));
            Near(1, 0, 0, RevitModel.TextNote.BaseDirection(note));
            Near(1, 2, 0, RevitModel.TextNote.Coord(note));
            Assert.Equal(0, RevitModel.TextNote.Angle(note));
            RevitModel.TextNote.SetText(note, "CD");
            Assert.Equal("CD", RevitModel.TextNote.Text(note));
            // A note without leaders gives null, not an empty dictionary.
            Assert.Null(RevitModel.TextNote.Leaders(note));
            // Adds a straight leader with elbow (3,2) and end (4,3), then an arc leader ending at
            // (4,0); the result lists keep that order.
            RevitModel.TextNote.CreateLeaderStraight(note, DS.Point.ByCoordinates(3, 2, 0), DS.Point.ByCoordinates(4, 3, 0));
            RevitModel.TextNote.CreateLeaderArc(note, DS.Point.ByCoordinates(3, 1, 0), DS.Point.ByCoordinates(4, 0, 0));
            var leaders = RevitModel.TextNote.Leaders(note);
            Assert.Equal(new[] { "Straight", "Arc" }, (IEnumerable<string>)leaders["LeaderShape"]);
            Near(4, 3, 0, ((IEnumerable<DS.Point>)leaders["End"]).First());

            // Copying with true into the other plan keeps the text, the coordinate and both
            // leaders in order.
            var copy = (TextNote)RevitModel.TextNote.Copy(note, other.Wrap(), true).InternalElement;
            Assert.Equal(new object[] { "CD", other.Id }, new object[] { copy.Text, copy.OwnerViewId });
            Near(1, 2, 0, copy.Coord);
            Assert.Equal(new[] { "Straight", "Arc" }, copy.GetLeaders().Select(l => l.LeaderShape.ToString()));
            Near(4, 0, 0, copy.GetLeaders()[1].End);

            // The box of "CD" at 1:100 is two characters of 3/32 inch wide and one high, about the note.
            var outline = (DS.PolyCurve)RevitModel.TextNote.OutLine(note);
            // At 1:100, 3/32 inch becomes 9.375 inches, or 0.78125 foot, so the outline is 1.5625
            // wide by 0.78125 high around (1,2); it starts at (1 - 0.78125, 2 - 0.390625) and its
            // perimeter is 2 × (1.5625 + 0.78125).
            Near(1 - 0.78125, 2 - 0.390625, 0, outline.StartPoint);
            Assert.Equal(2 * (1.5625 + 0.78125), outline.Length, 9);
            Near(1, 0, 0, RevitModel.TextNote.BaseDirection(note));
            // Rotating by 90 turns the base direction from X to Y while the coordinate stays at
            // (1, 2), so the note turns about its own position.
            RevitModel.TextNote.Rotate(note, 90);
            Near(0, 1, 0, RevitModel.TextNote.BaseDirection(note));
            Near(1, 2, 0, RevitModel.TextNote.Coord(note));
        }

        [Theory]
        [InlineData(30)]
        [InlineData(120)]
        [InlineData(210)]
        [InlineData(300)]
        public void TextNoteAngleIsTheTurnOfTheNoteInEachQuadrant(double degrees)
        {
            var doc = NewProject();
            var note = TextNote.Create(doc, NewPlan(doc).Id, new XYZ(1, 2, 0), "AB", new TextNoteOptions()).Wrap();

            RevitModel.TextNote.Rotate(note, degrees);

            // With true, the angle must come back as the same degrees passed to Rotate; there is
            // one case per quadrant, all between 0 and 360.
            Assert.Equal(degrees, RevitModel.TextNote.Angle(note, true));
        }

        [Fact]
        public void ScheduleNodesListCopyPlaceAndExportSchedules()
        {
            var doc = NewProject();
            var sheet = NewSheet(doc);
            var otherSheet = ViewSheet.Create(doc, ElementId.InvalidElementId);
            foreach (var mark in new[] { "P1", "P2" })
                new Parameter(NewPipe(doc, XYZ.Zero, XYZ.BasisX), BuiltInParameter.ALL_MODEL_MARK, StorageType.String).Set(mark);
            var schedule = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_PipeCurves));
            schedule.Name = "Pipe Schedule";
            schedule.Definition.AddField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ALL_MODEL_MARK)).ColumnHeading = "Mark";
            schedule.Definition.AddField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)).ColumnHeading = "Comments";
            var hidden = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_PipeCurves));
            // A second, unnamed schedule has its headers hidden; GetAllSchedule is expected to
            // return only the named one.
            hidden.Definition.ShowHeaders = false;
            var placed = ScheduleSheetInstance.Create(doc, sheet.Id, schedule.Id, XYZ.Zero).Wrap();

            Assert.Equal(schedule.Id.IntegerValue, RevitModel.Schedule.GetAllSchedule(null).Single().Id);
            // With the default argument no schedule is listed for the sheet; with false the placed
            // Pipe Schedule is returned.
            Assert.Empty(RevitModel.Sheets.Schedule(sheet.Wrap()));
            Assert.Equal(schedule.Id.IntegerValue, RevitModel.Sheets.Schedule(sheet.Wrap(), false).Single().Id);
            // CopyElement returns the instance it was given, while a copy showing the same
            // schedule appears on the other sheet.
            Assert.Same(placed, RevitModel.Schedule.CopyElement(sheet, otherSheet, placed));
            Assert.Equal(schedule.Id, new FilteredElementCollector(doc, otherSheet.Id).OfType<ScheduleSheetInstance>().Single().ScheduleId);

            // A fresh temporary folder per run keeps earlier exports from affecting the file
            // checks.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var csv = RevitModel.Export.ScheduleToCsv(schedule.Wrap(), folder);
            // The file is named after the schedule, every field is quoted, and the empty Comments
            // cells are written as "".
            Assert.Equal(Path.Combine(folder, "Pipe Schedule.csv"), csv);
            Assert.Equal(new[] { "\"Mark\",\"Comments\"", "\"P1\",\"\"", "\"P2\",\"\"" }, File.ReadAllLines(csv));
            // A folder that does not exist gives null instead of a path.
            Assert.Null(RevitModel.Export.ScheduleToCsv(schedule.Wrap(), Path.Combine(folder, "missing")));
        }

        [Fact]
        public void ProjectLocationNodesRenameAndFindNorth()
        {
            var doc = NewProject();
            // Turns true north by π/6 radians about the origin.
            doc.ActiveProjectLocation.SetProjectPosition(XYZ.Zero, new ProjectPosition(0, 0, 0, Math.PI / 6));

            var renamed = RevitModel.ProjectLocation.Rename(null, "Site A");
            var north = RevitModel.ProjectLocation.North(null);

            // Rename returns the old and new names and renames the active location itself.
            Assert.Equal(new object[] { "Internal", "Site A" }, new[] { renamed["Old Name"], renamed["New Name"] });
            Assert.Equal("Site A", doc.ActiveProjectLocation.Name);
            // π/6 reads back as 30 degrees, and the north vector is (sin 30°, cos 30°) = (0.5,
            // √3/2).
            Assert.Equal(30, (double)north["angle"], 9);
            Near(0.5, Math.Sqrt(3) / 2, 0, (DS.Vector)north["vector"]);
        }
    }
}
