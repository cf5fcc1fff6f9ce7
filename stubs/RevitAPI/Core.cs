// Stand-in for Autodesk Revit's API (RevitAPI.dll), core: documents, elements, ids, categories,
// parameters, collectors, filters, transactions and locations. Revit is a CAD system that no registry
// serves; this holds only what DynaMEP calls, each member doing the simplest real work for it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory id) : this((int)id) { }
        public ElementId(BuiltInParameter id) : this((int)id) { }

        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public int IntegerValue { get; }

        public bool Equals(ElementId other) { return !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue; }
        public override bool Equals(object obj) { return Equals(obj as ElementId); }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(CultureInfo.InvariantCulture); }
        public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
    }

    public class Category
    {
        internal Category(BuiltInCategory category)
        {
            BuiltInCategory = category;
            Id = new ElementId(category);
            // Revit names categories by their display names, such as Pipes for OST_PipeCurves.
            // Here the name is the enum member without its OST_ prefix, so OST_PipeCurves gives
            // PipeCurves.
            Name = category.ToString().Replace("OST_", "");
        }

        internal BuiltInCategory BuiltInCategory { get; }
        public ElementId Id { get; }
        public string Name { get; }

        public static Category GetCategory(Document document, ElementId categoryId)
        {
            return document.Settings.Categories.FirstOrDefault(c => c.Id == categoryId);
        }
    }

    public class Categories : IEnumerable<Category>
    {
        private readonly List<Category> categories = Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>()
            .Where(c => c != BuiltInCategory.INVALID).Select(c => new Category(c)).ToList();

        public Category get_Item(BuiltInCategory category) { return categories.First(c => c.BuiltInCategory == category); }
        public IEnumerator<Category> GetEnumerator() { return categories.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class Units
    {
    }

    public partial class Document
    {
        private readonly List<Element> elements = new List<Element>();
        private int nextId = 1;

        internal Document(ApplicationServices.Application application)
        {
            Application = application;
            Create = new Creation.Document(this);
            ParameterBindings = new BindingMap(this);
            ActiveProjectLocation = new ProjectLocation(this);
            application.OpenDocuments.Add(this);
        }

        public ApplicationServices.Application Application { get; }
        public Creation.Document Create { get; }
        public Settings Settings { get; } = new Settings();
        public BindingMap ParameterBindings { get; }
        public ProjectLocation ActiveProjectLocation { get; }
        /// <summary>
        /// Always false in this stub; Revit reports whether worksharing is enabled for the
        /// document.
        /// </summary>
        public bool IsWorkshared { get { return false; } }
        public bool IsModifiable { get; internal set; }

        // Refuses, as Revit does, to close a document with a transaction open.
        public bool Close(bool saveModified)
        {
            if (IsModifiable) throw new InvalidOperationException("The document is currently modifiable! Close the transaction before closing the document.");
            // saveModified is never read and nothing is saved, whereas Revit saves a modified
            // document when it is true.
            return Application.OpenDocuments.Remove(this);
        }

        internal IEnumerable<Element> Elements { get { return elements; } }

        internal ElementId Add(Element element)
        {
            elements.Add(element);
            return new ElementId(nextId++);
        }

        public Element GetElement(ElementId id) { return elements.FirstOrDefault(e => e.Id == id); }
        public Element GetElement(string uniqueId) { return elements.FirstOrDefault(e => e.UniqueId == uniqueId); }
        public Element GetElement(Reference reference) { return GetElement(reference.ElementId); }

        // Deletes the element and the elements that depend on it, and returns all their ids.
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            // Deletes with or without an open transaction, whereas Revit throws when the document
            // is not modifiable.
            var element = GetElement(elementId);
            if (element == null) throw new Exceptions.ArgumentException("The element does not exist in the document");
            var deleted = new List<ElementId> { elementId };
            elements.Remove(element);
            foreach (var dependent in elements.Where(e => e.DependsOn == elementId).Select(e => e.Id).ToList())
                deleted.AddRange(Delete(dependent));
            return deleted;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            return elementIds.Where(id => GetElement(id) != null).SelectMany(Delete).ToList();
        }

        /// <summary>
        /// Empty body: nothing is recomputed, whereas Revit regenerates the model here.
        /// </summary>
        public void Regenerate() { }

        /// <summary>
        /// Gives a new Units with no settings on each call, whereas Revit returns the document's
        /// unit settings.
        /// </summary>
        public Units GetUnits() { return new Units(); }
    }

    public class Element
    {
        private List<Parameter> parameters = new List<Parameter>();
        private string name;
        private ElementId typeId = ElementId.InvalidElementId;

        protected Element(Document document, BuiltInCategory category, string name)
        {
            Document = document;
            Category = category == BuiltInCategory.INVALID ? null : document.Settings.Categories.get_Item(category);
            this.name = name;
            UniqueId = Guid.NewGuid().ToString();
            Id = document.Add(this);
        }

        public Document Document { get; }
        public ElementId Id { get; private set; }
        public string UniqueId { get; private set; }
        public Category Category { get; }
        public virtual string Name { get { return name; } set { name = value; } }
        private Location location;

        public Location Location
        {
            get { return location; }
            protected set { location = value; if (value != null) value.Owner = this; }
        }
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
        public bool Pinned { get; set; }
        public ParameterSet Parameters { get { return new ParameterSet(parameters); } }

        // The element this one is dependent on (a host, an owner), deleted with it.
        internal ElementId DependsOn { get; set; }
        internal List<Parameter> ParameterList { get { return parameters; } }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId);
        }

        public Parameter get_Parameter(Definition definition) { return LookupParameter(definition.Name); }

        public Parameter LookupParameter(string name) { return parameters.FirstOrDefault(p => p.Definition.Name == name); }

        public ElementId GetTypeId() { return typeId; }

        /// <summary>
        /// Stores any id unchecked, with no transaction needed; Revit rejects a type that does not
        /// suit the element and needs an open transaction.
        /// </summary>
        public virtual ElementId ChangeTypeId(ElementId typeId)
        {
            this.typeId = typeId;
            return Id;
        }

        /// <summary>
        /// The view is ignored, whereas Revit gives a view-specific box when a view is passed.
        /// </summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view)
        {
            var points = Extent().ToList();
            if (points.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
            };
        }

        // The points that the element takes up in the model.
        internal virtual IEnumerable<XYZ> Extent()
        {
            var point = Location as LocationPoint;
            var curve = Location as LocationCurve;
            var ends = point != null ? new[] { point.Point } : curve != null ? new[] { curve.Curve.GetEndPoint(0), curve.Curve.GetEndPoint(1) } : new XYZ[0];
            var faces = Geometry().OfType<Solid>().SelectMany(s => s.Faces).OfType<PlanarFace>();
            return ends.Concat(faces.SelectMany(f => f.Vertices));
        }

        internal virtual IEnumerable<GeometryObject> Geometry() { return Enumerable.Empty<GeometryObject>(); }

        /// <summary>
        /// options are ignored, whereas Revit uses them for detail level, view and whether
        /// references are computed.
        /// </summary>
        public GeometryElement get_Geometry(Options options) { return new GeometryElement(Geometry()); }

        public GeometryObject GetGeometryObjectFromReference(Reference reference) { return reference.GeometryObject; }

        public ICollection<ElementId> GetDependentElements(ElementFilter filter)
        {
            return Document.Elements.Where(e => e.DependsOn == Id && (filter == null || filter.PassesFilter(e))).Select(e => e.Id).ToList();
        }

        // Moves or turns the element as a whole.
        internal virtual void Apply(Transform transform) { Location?.Apply(transform); }

        internal Element Copy()
        {
            var copy = (Element)MemberwiseClone();
            copy.parameters = new List<Parameter>();
            foreach (var parameter in parameters) parameter.CopyFor(copy);
            copy.Location = Location?.Copy();
            copy.UniqueId = Guid.NewGuid().ToString();
            copy.Id = Document.Add(copy);
            return copy;
        }
    }

    public class ElementType : Element
    {
        private readonly string familyName;

        protected ElementType(Document document, BuiltInCategory category, string familyName, string name)
            : base(document, category, name)
        {
            this.familyName = familyName;
        }

        public virtual string FamilyName { get { return familyName; } }

        // Refuses, as Revit does, a change to a document with no transaction open.
        public virtual ElementType Duplicate(string name)
        {
            if (!Document.IsModifiable) throw new InvalidOperationException("The document has no transaction open");
            // The new name is not checked for uniqueness: Revit throws when another type already
            // uses it, while this stub makes a second type with the same name.
            var copy = (ElementType)Copy();
            copy.Name = name;
            return copy;
        }
    }

    public class Material : Element
    {
        public Material(Document document, string name) : base(document, BuiltInCategory.OST_Materials, name) { }
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public abstract class Definition
    {
        protected Definition(string name, StorageType storageType) { Name = name; StorageType = storageType; }
        public string Name { get; }
        internal StorageType StorageType { get; }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, BuiltInParameter parameter, StorageType storageType = StorageType.String)
            : base(name, storageType)
        {
            BuiltInParameter = parameter;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    public class Parameter
    {
        private object value;

        internal Parameter(Element element, Definition definition, StorageType storageType, bool isReadOnly)
        {
            Element = element;
            Definition = definition;
            StorageType = storageType;
            IsReadOnly = isReadOnly;
            element.ParameterList.Add(this);
        }

        // A parameter that the element's family or template gives it.
        public Parameter(Element element, BuiltInParameter parameterId, StorageType storageType, bool isReadOnly = false)
            : this(element, new InternalDefinition(parameterId.ToString(), parameterId, storageType), storageType, isReadOnly) { }

        public Parameter(Element element, string name, StorageType storageType, bool isReadOnly = false)
            : this(element, new InternalDefinition(name, BuiltInParameter.INVALID, storageType), storageType, isReadOnly) { }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; }
        public bool IsShared { get { return Definition is ExternalDefinition; } }

        public double AsDouble() { return value is double ? (double)value : 0; }
        public int AsInteger() { return value is int ? (int)value : 0; }
        public string AsString() { return value as string; }
        public ElementId AsElementId() { return value as ElementId ?? ElementId.InvalidElementId; }

        /// <summary>
        /// Gives the bare stored number in invariant culture, with no unit conversion or symbol,
        /// whereas Revit formats the value by the document's display units.
        /// </summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double: return AsDouble().ToString(CultureInfo.InvariantCulture);
                case StorageType.Integer: return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId: return Element.Document.GetElement(AsElementId())?.Name;
                default: return AsString();
            }
        }

        /// <summary>
        /// No open transaction is needed here, whereas Revit throws when a parameter is set outside
        /// one.
        /// </summary>
        public bool Set(double value) { return Assign(StorageType.Double, value); }
        public bool Set(int value) { return Assign(StorageType.Integer, value); }
        public bool Set(string value) { return Assign(StorageType.String, value); }
        public bool Set(ElementId value) { return Assign(StorageType.ElementId, value); }

        /// <summary>
        /// Reads only a plain invariant-culture number for Double parameters, whereas Revit parses
        /// text with units by the document's settings.
        /// </summary>
        public bool SetValueString(string text)
        {
            double number;
            if (StorageType == StorageType.Double)
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && Set(number);
            return Assign(StorageType == StorageType.None ? StorageType.None : StorageType.String, text);
        }

        private bool Assign(StorageType type, object newValue)
        {
            if (IsReadOnly) throw new InvalidOperationException("The parameter is read-only.");
            if (type != StorageType) return false;
            value = newValue;
            return true;
        }

        internal void CopyFor(Element owner)
        {
            new Parameter(owner, Definition, StorageType, IsReadOnly).value = value;
        }
    }

    // A collection of API objects that knows its size, as Revit's sets and arrays do.
    public class ItemSet<T> : IEnumerable<T>
    {
        internal ItemSet(IEnumerable<T> items) { Items = items.ToList(); }

        internal List<T> Items { get; }
        public int Size { get { return Items.Count; } }
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class DocumentSet : ItemSet<Document>
    {
        internal DocumentSet(IEnumerable<Document> documents) : base(documents) { }
    }

    public class ParameterSet : ItemSet<Parameter>
    {
        internal ParameterSet(IEnumerable<Parameter> parameters) : base(parameters) { }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        /// <summary>
        /// Revit refuses to iterate or extract from a collector with no filter applied; this stub
        /// yields every element of the document.
        /// </summary>
        public FilteredElementCollector(Document document) { elements = document.Elements.ToList(); }

        // The elements that belong to one view, such as what is placed on a sheet.
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            elements = document.Elements.Where(e => e.OwnerViewId == viewId).ToList();
        }

        public FilteredElementCollector OfClass(Type type) { return WherePasses(new ElementClassFilter(type)); }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { return WherePasses(new ElementCategoryFilter(category)); }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            elements = elements.Where(e => !(e is ElementType)).ToList();
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            elements = elements.Where(filter.PassesFilter).ToList();
            return this;
        }

        public IList<Element> ToElements() { return elements.ToList(); }
        public ICollection<ElementId> ToElementIds() { return elements.Select(e => e.Id).ToList(); }
        public IEnumerator<Element> GetEnumerator() { return elements.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId categoryId;

        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category)) { }
        public ElementCategoryFilter(ElementId categoryId) { this.categoryId = categoryId; }

        public override bool PassesFilter(Element element) { return element.Category?.Id == categoryId; }
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type type;

        public ElementClassFilter(Type type)
        {
            if (!typeof(Element).IsAssignableFrom(type))
                throw new Exceptions.ArgumentException("The type " + type.FullName + " is not a Revit element class");
            this.type = type;
        }

        public override bool PassesFilter(Element element) { return type.IsInstanceOfType(element); }
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline outline;

        public BoundingBoxIntersectsFilter(Outline outline) { this.outline = outline; }

        public override bool PassesFilter(Element element)
        {
            var box = element.get_BoundingBox(null);
            return box != null && outline.Intersects(new Outline(box.Min, box.Max), 0);
        }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    // While started, it makes its document modifiable; disposed unfinished, it rolls back, as in Revit.
    public class Transaction : IDisposable
    {
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private string name;
        private readonly Document document;

        public Transaction(Document document) { this.document = document; }
        public Transaction(Document document, string name) : this(document) { this.name = name; }

        // Refuses, as Revit does, a transaction that has no name yet.
        public TransactionStatus Start()
        {
            if (string.IsNullOrEmpty(name)) throw new InvalidOperationException("The transaction has no name");
            // Unlike Revit, nothing stops a second Start while this or another transaction is
            // already open; the document is just marked modifiable again.
            document.IsModifiable = true;
            return status = TransactionStatus.Started;
        }
        public TransactionStatus Start(string name) { this.name = name; return Start(); }
        /// <summary>
        /// Commit and RollBack accept a transaction that was never started, whereas Revit throws in
        /// that case.
        /// </summary>
        public TransactionStatus Commit() { document.IsModifiable = false; return status = TransactionStatus.Committed; }
        public TransactionStatus RollBack() { document.IsModifiable = false; return status = TransactionStatus.RolledBack; }
        public bool HasStarted() { return status == TransactionStatus.Started; }
        public void Dispose() { if (HasStarted()) RollBack(); }
    }

    // Where an element stands; moving or turning it moves or turns the element.
    public abstract class Location
    {
        internal Element Owner { get; set; }
        internal abstract void Apply(Transform transform);
        internal abstract Location Copy();

        public bool Move(XYZ translation)
        {
            Owner.Apply(Transform.CreateTranslation(translation));
            return true;
        }

        public bool Rotate(Line axis, double angle)
        {
            Owner.Apply(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
            return true;
        }
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; set; }
        internal override void Apply(Transform transform) { Point = transform.OfPoint(Point); }
        internal override Location Copy() { return new LocationPoint(Point); }
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; set; }
        internal override void Apply(Transform transform) { Curve = Curve.CreateTransformed(transform); }
        internal override Location Copy() { return new LocationCurve(Curve); }
    }

    public class CopyPasteOptions
    {
    }

    public static class ElementTransformUtils
    {
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            document.GetElement(elementId).Apply(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
        }

        // Copies elements that belong to one view into another.
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy,
            View destinationView, Transform additionalTransform, CopyPasteOptions options)
        {
            var sources = elementsToCopy.Select(id => sourceView.Document.GetElement(id)).ToList();
            if (sources.Any(e => e == null || e.OwnerViewId != sourceView.Id))
                throw new Exceptions.ArgumentException("Some of the elements do not belong to the source view");
            return sources.Select(e =>
            {
                var copy = e.Copy();
                copy.OwnerViewId = destinationView.Id;
                copy.Apply(additionalTransform);
                return copy.Id;
            }).ToList();
        }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Levels = -2000001, OST_Grids, OST_Views, OST_Sheets, OST_TitleBlocks, OST_Viewports, OST_Schedules,
        OST_ScheduleGraphics, OST_TextNotes, OST_IOSModelGroups, OST_Lines, OST_Ceilings, OST_GenericModel,
        OST_Materials, OST_RvtLinks, OST_PointClouds, OST_PipeCurves, OST_PipeFitting, OST_PipeInsulations,
        OST_PipingSystem, OST_DuctCurves, OST_DuctFitting, OST_DuctInsulations, OST_DuctSystem, OST_DuctTerminal,
        OST_CableTray, OST_CableTrayFitting, OST_Conduit, OST_ConduitFitting, OST_FabricationPipework,
        OST_MechanicalEquipment
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_INSTANCE_COMMENTS = -1000001, ALL_MODEL_MARK, SHEET_WIDTH, SHEET_HEIGHT, VIEW_PHASE_FILTER,
        ROOF_SLOPE, FAMILY_SHARED, OMNICLASS_CODE, OMNICLASS_DESCRIPTION, FAMILY_CONTENT_PART_TYPE,
        RBS_CURVETYPE_MULTISHAPE_TRANSITION_OVALROUND_PARAM, RBS_CURVETYPE_MULTISHAPE_TRANSITION_RECTOVAL_PARAM,
        RBS_CURVETYPE_MULTISHAPE_TRANSITION_PARAM
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1, PG_TEXT = -5000001, PG_DATA, PG_IDENTITY_DATA, PG_GEOMETRY, PG_CONSTRAINTS, PG_MECHANICAL,
        PG_PLUMBING, PG_ELECTRICAL, PG_GENERAL
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    // Creates elements in a document (Revit's Document.Create).
    public partial class Document
    {
        private readonly DB.Document document;

        internal Document(DB.Document document) { this.document = document; }

        public Group NewGroup(ICollection<ElementId> elementIds) { return new Group(document, elementIds); }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            var plane = sketchPlane.GetPlane();
            if (new[] { 0, 1 }.Any(i => Math.Abs(plane.Normal.DotProduct(geometryCurve.GetEndPoint(i) - plane.Origin)) > 1e-9))
                throw new Exceptions.ArgumentException("The curve is not in the plane of the sketch plane");
            return new ModelCurve(document, geometryCurve);
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }
}
