// Stand-in for Autodesk Revit's API, views and annotation: views, sheets, viewports, schedules, text
// notes, levels, grids, groups, sketch planes and model curves, ceilings and the project location.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Imitates Revit's views, sheets, schedules, annotation, datums and groups with in-memory
    /// objects: sheets find their viewports by scanning the document's elements, schedules export
    /// rows built from elements of their category, and boxes for viewports, text notes and groups
    /// are computed from crop boxes, view scale, text length and member boxes.
    /// </summary>
    public enum ViewFamily { FloorPlan, CeilingPlan, Section, ThreeDimensional, Sheet, Schedule, Drafting }

    public enum PlanViewPlane { TopClipPlane, CutPlane, BottomClipPlane, ViewDepthPlane }

    public class View : Element
    {
        protected View(Document document, BuiltInCategory category, string name) : base(document, category, name) { }

        public int Scale { get; set; } = 100;
        /// <summary>
        /// In this stub, IsTemplate always gives false. In Revit, it is true for a view template.
        /// </summary>
        public bool IsTemplate { get { return false; } }
        public SketchPlane SketchPlane { get; protected set; }

        // The part of the model that the view shows.
        public BoundingBoxXYZ CropBox { get; set; }

        public override BoundingBoxXYZ get_BoundingBox(View view) { return CropBox; }
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamilyType(Document document, string name, ViewFamily viewFamily)
            : base(document, BuiltInCategory.INVALID, viewFamily.ToString(), name)
        {
            ViewFamily = viewFamily;
        }

        public ViewFamily ViewFamily { get; }
    }

    public class PlanViewRange
    {
        // Revit's default cut plane is four feet above the level.
        private readonly Dictionary<PlanViewPlane, double> offsets = new Dictionary<PlanViewPlane, double> { { PlanViewPlane.CutPlane, 4 } };

        public double GetOffset(PlanViewPlane plane) { double offset; return offsets.TryGetValue(plane, out offset) ? offset : 0; }
        public void SetOffset(PlanViewPlane plane, double offset) { offsets[plane] = offset; }
    }

    public class ViewPlan : View
    {
        private readonly PlanViewRange viewRange = new PlanViewRange();

        private ViewPlan(Document document, Level level) : base(document, BuiltInCategory.OST_Views, level.Name)
        {
            GenLevel = level;
            SketchPlane = SketchPlane.Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, level.Elevation)));
        }

        /// <summary>
        /// The view family type id is ignored here, and the plan is named after its level. Revit
        /// applies the given view family type to the new plan.
        /// </summary>
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            return new ViewPlan(document, (Level)document.GetElement(levelId));
        }

        public Level GenLevel { get; }
        public PlanViewRange GetViewRange() { return viewRange; }
    }

    public class View3D : View
    {
        private View3D(Document document) : base(document, BuiltInCategory.OST_Views, "{3D}")
        {
            new Parameter(this, BuiltInParameter.VIEW_PHASE_FILTER, StorageType.ElementId);
        }

        /// <summary>
        /// The view family type id is ignored, and every new 3D view gets the same name. Revit uses
        /// the given type for the new view.
        /// </summary>
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId) { return new View3D(document); }
    }

    public class ViewSet : ItemSet<View>
    {
        public ViewSet() : base(new View[0]) { }

        public bool Insert(View view) { Items.Add(view); return true; }
    }

    public class ViewSheet : View
    {
        private string sheetNumber;

        private ViewSheet(Document document) : base(document, BuiltInCategory.OST_Sheets, "Unnamed")
        {
            sheetNumber = Id.ToString();
        }

        // A new sheet, with a title block of the given type placed on it unless the id is invalid.
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            var sheet = new ViewSheet(document);
            if (titleBlockTypeId != ElementId.InvalidElementId)
                new FamilyInstance(document, (FamilySymbol)document.GetElement(titleBlockTypeId), XYZ.Zero) { OwnerViewId = sheet.Id };
            return sheet;
        }

        public string SheetNumber
        {
            get { return sheetNumber; }
            set
            {
                if (Document.Elements.OfType<ViewSheet>().Any(s => s != this && s.SheetNumber == value))
                    throw new Exceptions.ArgumentException("Sheet number " + value + " is already in use");
                sheetNumber = value;
            }
        }

        private IEnumerable<Viewport> Viewports { get { return Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id); } }

        public ISet<ElementId> GetAllViewports() { return new HashSet<ElementId>(Viewports.Select(v => v.Id)); }
        public ISet<ElementId> GetAllPlacedViews() { return new HashSet<ElementId>(Viewports.Select(v => v.ViewId)); }
    }

    public class Viewport : Element
    {
        // The height of the title under a viewport, a quarter inch on the sheet.
        private const double LabelHeight = 0.25 / 12;
        private XYZ center;

        private Viewport(Document document, ElementId sheetId, ElementId viewId, XYZ center)
            : base(document, BuiltInCategory.OST_Viewports, "Viewport")
        {
            SheetId = sheetId;
            ViewId = viewId;
            OwnerViewId = sheetId;
            this.center = center;
        }

        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            return new Viewport(document, viewSheetId, viewId, point);
        }

        public ElementId SheetId { get; }
        public ElementId ViewId { get; }

        public XYZ GetBoxCenter() { return center; }
        public void SetBoxCenter(XYZ point) { center = point; }

        // The view's extent at the view's scale, centred on the box centre.
        public Outline GetBoxOutline()
        {
            var view = (View)Document.GetElement(ViewId);
            var box = view.CropBox;
            var half = new XYZ(box.Max.X - box.Min.X, box.Max.Y - box.Min.Y, 0) / (2.0 * view.Scale);
            return new Outline(new XYZ(center.X, center.Y, 0) - half, new XYZ(center.X, center.Y, 0) + half);
        }

        public Outline GetLabelOutline()
        {
            var box = GetBoxOutline();
            return new Outline(new XYZ(box.MinimumPoint.X, box.MinimumPoint.Y - LabelHeight, 0), new XYZ(box.MaximumPoint.X, box.MinimumPoint.Y, 0));
        }

        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var box = GetBoxOutline();
            return new BoundingBoxXYZ { Min = box.MinimumPoint, Max = box.MaximumPoint };
        }
    }

    public class ScheduleSheetInstance : Element
    {
        private ScheduleSheetInstance(Document document, ElementId sheetId, ElementId scheduleId, XYZ origin)
            : base(document, BuiltInCategory.OST_ScheduleGraphics, document.GetElement(scheduleId).Name)
        {
            ScheduleId = scheduleId;
            OwnerViewId = sheetId;
            Location = new LocationPoint(origin);
        }

        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin)
        {
            return new ScheduleSheetInstance(document, viewSheetId, scheduleId, origin);
        }

        public ElementId ScheduleId { get; }
    }

    public enum ScheduleFieldType { Instance, ElementType }

    public class ScheduleField
    {
        internal ScheduleField(ElementId parameterId, string columnHeading) { ParameterId = parameterId; ColumnHeading = columnHeading; }

        public ElementId ParameterId { get; }
        public string ColumnHeading { get; set; }
    }

    public class ScheduleDefinition
    {
        private readonly Document document;
        internal readonly List<ScheduleField> Fields = new List<ScheduleField>();

        internal ScheduleDefinition(Document document, ElementId categoryId) { this.document = document; CategoryId = categoryId; }

        public ElementId CategoryId { get; }
        public bool ShowHeaders { get; set; } = true;

        // A column of a built-in parameter (its id made from the BuiltInParameter) or of a project or shared parameter.
        public ScheduleField AddField(ScheduleFieldType fieldType, ElementId parameterId)
        {
            // The field type argument plays no part in this stub. Revit uses it to choose whether
            // the column reads an instance or a type parameter.
            var heading = parameterId.IntegerValue < 0 ? ((BuiltInParameter)parameterId.IntegerValue).ToString() : document.GetElement(parameterId).Name;
            var field = new ScheduleField(parameterId, heading);
            Fields.Add(field);
            return field;
        }

        internal Parameter ValueOf(Element element, ScheduleField field)
        {
            var id = field.ParameterId.IntegerValue;
            return id < 0 ? element.get_Parameter((BuiltInParameter)id) : element.LookupParameter(document.GetElement(field.ParameterId).Name);
        }
    }

    public enum ExportColumnHeaders { None, OneRow, MultipleRows }

    public enum ExportTextQualifier { None, Quote, DoubleQuote }

    public class ViewScheduleExportOptions
    {
        public ExportColumnHeaders ColumnHeaders { get; set; } = ExportColumnHeaders.OneRow;
        public bool Title { get; set; } = true;
        public string FieldDelimiter { get; set; } = "\t";
        public ExportTextQualifier TextQualifier { get; set; } = ExportTextQualifier.DoubleQuote;
    }

    public class ViewSchedule : View
    {
        private ViewSchedule(Document document, ElementId categoryId)
            : base(document, BuiltInCategory.OST_Schedules, Category.GetCategory(document, categoryId).Name + " Schedule")
        {
            Definition = new ScheduleDefinition(document, categoryId);
        }

        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId) { return new ViewSchedule(document, categoryId); }

        public ScheduleDefinition Definition { get; }
        public bool IsTitleblockRevisionSchedule { get { return false; } }

        // Writes the schedule's table: its title, a header row of its fields, then a row for each element of its category.
        public void Export(string folder, string name, ViewScheduleExportOptions options)
        {
            var quote = options.TextQualifier == ExportTextQualifier.DoubleQuote ? "\"" : options.TextQualifier == ExportTextQualifier.Quote ? "'" : "";
            Func<IEnumerable<string>, string> row = cells => string.Join(options.FieldDelimiter, cells.Select(c => quote + c + quote));
            var lines = new List<string>();
            if (options.Title) lines.Add(row(new[] { Name }));
            if (options.ColumnHeaders != ExportColumnHeaders.None) lines.Add(row(Definition.Fields.Select(f => f.ColumnHeading)));
            var rows = new FilteredElementCollector(Document).WherePasses(new ElementCategoryFilter(Definition.CategoryId)).WhereElementIsNotElementType();
            lines.AddRange(rows.Select(e => row(Definition.Fields.Select(f => Definition.ValueOf(e, f)?.AsValueString() ?? ""))));
            File.WriteAllLines(Path.Combine(folder, name), lines);
        }
    }

    public enum HorizontalTextAlignment { Left, Center, Right }

    public enum VerticalTextAlignment { Top, Middle, Bottom }

    public enum TextNoteLeaderTypes { TNLT_STRAIGHT_L, TNLT_STRAIGHT_R, TNLT_ARC_L, TNLT_ARC_R }

    public enum LeaderShape { Straight, Kinked, Arc }

    public class TextNoteOptions
    {
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public HorizontalTextAlignment HorizontalAlignment { get; set; }
        public VerticalTextAlignment VerticalAlignment { get; set; }
    }

    public class Leader
    {
        internal Leader(XYZ anchor, LeaderShape shape) { Anchor = anchor; Elbow = anchor; End = anchor; LeaderShape = shape; }

        public XYZ Anchor { get; }
        public XYZ Elbow { get; set; }
        public XYZ End { get; set; }
        public LeaderShape LeaderShape { get; }
    }

    public class TextNote : Element
    {
        // Revit's default text is 3/32 inch high on paper; here each character is as wide as it is high.
        private const double TextSize = 3.0 / 32 / 12;
        private readonly List<Leader> leaders = new List<Leader>();

        private TextNote(Document document, ElementId viewId, XYZ position, string text, TextNoteOptions options)
            : base(document, BuiltInCategory.OST_TextNotes, "Text")
        {
            OwnerViewId = viewId;
            Coord = position;
            Text = text;
            HorizontalAlignment = options.HorizontalAlignment;
            VerticalAlignment = options.VerticalAlignment;
            ChangeTypeId(options.TypeId);
        }

        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, TextNoteOptions options)
        {
            return new TextNote(document, viewId, position, text, options);
        }

        public XYZ Coord { get; set; }
        public string Text { get; set; }
        public XYZ BaseDirection { get; private set; } = XYZ.BasisX;
        public XYZ UpDirection { get; private set; } = XYZ.BasisY;
        public HorizontalTextAlignment HorizontalAlignment { get; set; }
        public VerticalTextAlignment VerticalAlignment { get; set; }

        public IList<Leader> GetLeaders() { return leaders.ToList(); }

        public Leader AddLeader(TextNoteLeaderTypes leaderType)
        {
            var arc = leaderType == TextNoteLeaderTypes.TNLT_ARC_L || leaderType == TextNoteLeaderTypes.TNLT_ARC_R;
            var leader = new Leader(Coord, arc ? LeaderShape.Arc : LeaderShape.Straight);
            leaders.Add(leader);
            return leader;
        }

        // The box around the text, one line high and as wide as its characters, at the scale of its view.
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var size = TextSize * ((Document.GetElement(OwnerViewId) as View)?.Scale ?? 1);
            var across = BaseDirection * (Text.Length * size / 2);
            var up = UpDirection * (size / 2);
            var corners = new[] { Coord - across - up, Coord + across - up, Coord + across + up, Coord - across + up };
            return new BoundingBoxXYZ
            {
                Min = new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), Coord.Z),
                Max = new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), Coord.Z)
            };
        }

        internal override void Apply(Transform transform)
        {
            Coord = transform.OfPoint(Coord);
            BaseDirection = transform.OfVector(BaseDirection);
            UpDirection = transform.OfVector(UpDirection);
        }
    }

    public enum DatumEnds { End0, End1 }

    public enum DatumExtentType { Model, ViewSpecific }

    public class DatumPlane : Element
    {
        private readonly Dictionary<string, DatumExtentType> extents = new Dictionary<string, DatumExtentType>();
        private readonly HashSet<string> bubbles = new HashSet<string>();
        private readonly Dictionary<ElementId, Curve> viewCurves = new Dictionary<ElementId, Curve>();

        protected DatumPlane(Document document, BuiltInCategory category, string name) : base(document, category, name) { }

        internal Curve ModelCurve { get; set; }

        private static string Key(DatumEnds end, View view) { return view.Id + "/" + end; }

        public void SetDatumExtentType(DatumEnds datumEnd, View view, DatumExtentType extentMode) { extents[Key(datumEnd, view)] = extentMode; }

        public DatumExtentType GetDatumExtentTypeInView(DatumEnds datumEnd, View view)
        {
            DatumExtentType extent;
            return extents.TryGetValue(Key(datumEnd, view), out extent) ? extent : DatumExtentType.Model;
        }

        public void ShowBubbleInView(DatumEnds datumEnd, View view) { bubbles.Add(Key(datumEnd, view)); }
        public void HideBubbleInView(DatumEnds datumEnd, View view) { bubbles.Remove(Key(datumEnd, view)); }
        public bool IsBubbleVisibleInView(DatumEnds datumEnd, View view) { return bubbles.Contains(Key(datumEnd, view)); }

        public void SetCurveInView(DatumExtentType extentMode, View view, Curve curve)
        {
            if (extentMode == DatumExtentType.Model) ModelCurve = curve; else viewCurves[view.Id] = curve;
        }

        public IList<Curve> GetCurvesInView(DatumExtentType extentMode, View view)
        {
            Curve curve;
            if (extentMode == DatumExtentType.Model || !viewCurves.TryGetValue(view.Id, out curve)) curve = ModelCurve;
            return curve == null ? new List<Curve>() : new List<Curve> { curve };
        }
    }

    public class Level : DatumPlane
    {
        private Level(Document document, double elevation)
            : base(document, BuiltInCategory.OST_Levels, "Level " + (document.Elements.OfType<Level>().Count() + 1))
        {
            Elevation = elevation;
        }

        public static Level Create(Document document, double elevation) { return new Level(document, elevation); }

        public double Elevation { get; set; }
    }

    public class Grid : DatumPlane
    {
        private Grid(Document document, Line line)
            : base(document, BuiltInCategory.OST_Grids, (document.Elements.OfType<Grid>().Count() + 1).ToString())
        {
            ModelCurve = line;
        }

        public static Grid Create(Document document, Line line) { return new Grid(document, line); }
    }

    public class GroupType : ElementType
    {
        internal GroupType(Document document, string name) : base(document, BuiltInCategory.OST_IOSModelGroups, "Model Group", name) { }
    }

    public class Group : Element
    {
        private readonly List<ElementId> memberIds;

        // The group stands at the centre of its members' boxes.
        internal Group(Document document, ICollection<ElementId> memberIds)
            : base(document, BuiltInCategory.OST_IOSModelGroups, "")
        {
            this.memberIds = memberIds.ToList();
            GroupType = new GroupType(document, "Group " + (document.Elements.OfType<GroupType>().Count() + 1));
            ChangeTypeId(GroupType.Id);
            var boxes = memberIds.Select(id => document.GetElement(id).get_BoundingBox(null)).Where(b => b != null).ToList();
            Location = new LocationPoint(boxes.Aggregate(XYZ.Zero, (sum, b) => sum + (b.Min + b.Max) / 2) / boxes.Count);
        }

        public GroupType GroupType { get; }
        public override string Name { get { return GroupType.Name; } set { GroupType.Name = value; } }

        internal override void Apply(Transform transform)
        {
            base.Apply(transform);
            foreach (var id in memberIds) Document.GetElement(id).Apply(transform);
        }
    }

    public class SketchPlane : Element
    {
        private readonly Plane plane;

        private SketchPlane(Document document, Plane plane) : base(document, BuiltInCategory.INVALID, "") { this.plane = plane; }

        public static SketchPlane Create(Document document, Plane plane) { return new SketchPlane(document, plane); }

        public Plane GetPlane() { return plane; }
    }

    public class CurveElement : Element
    {
        internal CurveElement(Document document, Curve curve, string name) : base(document, BuiltInCategory.OST_Lines, name)
        {
            Location = new LocationCurve(curve);
        }

        public Curve GeometryCurve { get { return ((LocationCurve)Location).Curve; } }
    }

    public class ModelCurve : CurveElement
    {
        internal ModelCurve(Document document, Curve curve) : base(document, curve, "Model Lines") { }
    }

    public class Ceiling : Element
    {
        private Ceiling(Document document, ElementId ceilingTypeId) : base(document, BuiltInCategory.OST_Ceilings, "Ceiling")
        {
            ChangeTypeId(ceilingTypeId);
        }

        /// <summary>
        /// The profile and level are ignored, so the ceiling has no boundary or level here. Revit
        /// builds the ceiling from the given curve loops on that level.
        /// </summary>
        public static Ceiling Create(Document document, IList<CurveLoop> profile, ElementId ceilingTypeId, ElementId levelId)
        {
            return new Ceiling(document, ceilingTypeId);
        }

        // A sloped ceiling: its slope arrow is a dependent line whose ROOF_SLOPE is the slope (rise over run).
        public static Ceiling Create(Document document, IList<CurveLoop> profile, ElementId ceilingTypeId, ElementId levelId, Line slopeArrow, double slope)
        {
            var ceiling = Create(document, profile, ceilingTypeId, levelId);
            var arrow = new CurveElement(document, slopeArrow, "Slope Arrow") { DependsOn = ceiling.Id };
            new Parameter(arrow, BuiltInParameter.ROOF_SLOPE, StorageType.Double).Set(slope);
            return ceiling;
        }
    }

    public class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest; NorthSouth = northSouth; Elevation = elevation; Angle = angle;
        }

        public double EastWest { get; }
        public double NorthSouth { get; }
        public double Elevation { get; }
        public double Angle { get; }
    }

    public class ProjectLocation : Element
    {
        private ProjectPosition position = new ProjectPosition(0, 0, 0, 0);

        internal ProjectLocation(Document document) : base(document, BuiltInCategory.INVALID, "Internal") { }

        /// <summary>
        /// The point is ignored, and the one stored position is returned. Revit reports the project
        /// position as it applies at the given point.
        /// </summary>
        public ProjectPosition GetProjectPosition(XYZ point) { return position; }
        /// <summary>
        /// The point is ignored here; the position simply replaces the stored one.
        /// </summary>
        public void SetProjectPosition(XYZ point, ProjectPosition position) { this.position = position; }
    }

    public class PhaseFilter : Element
    {
        private PhaseFilter(Document document, string name) : base(document, BuiltInCategory.INVALID, name) { }

        public static PhaseFilter Create(Document document, string name) { return new PhaseFilter(document, name); }
    }
}
