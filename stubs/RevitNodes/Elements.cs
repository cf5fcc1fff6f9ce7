// Stand-in for Dynamo for Revit's RevitNodes (Revit.Elements): the wrappers that carry Revit elements
// through a Dynamo graph. Dynamo for Revit is not served by any registry.
using System.Linq;
using RevitServices.Persistence;
using DB = Autodesk.Revit.DB;

namespace Revit.Elements
{
    public class Element
    {
        internal Element(DB.Element element) { InternalElement = element; }

        public DB.Element InternalElement { get; }
        public int Id { get { return InternalElement.Id.IntegerValue; } }
        public string UniqueId { get { return InternalElement.UniqueId; } }
        public string Name { get { return InternalElement.Name; } }
        public Category GetCategory { get { return InternalElement.Category == null ? null : new Category(InternalElement.Category); } }

        public override string ToString() { return GetType().Name + "(Id = " + Id + ")"; }
    }

    public class Level : Element
    {
        internal Level(DB.Level level) : base(level) { }
        public double Elevation { get { return ((DB.Level)InternalElement).Elevation; } }
    }

    public class FamilyType : Element
    {
        internal FamilyType(DB.FamilySymbol symbol) : base(symbol) { }
    }

    public class Category
    {
        private readonly DB.Category category;

        internal Category(DB.Category category) { this.category = category; }

        public string Name { get { return category.Name; } }
        public int Id { get { return category.Id.IntegerValue; } }

        public static Category ById(int id)
        {
            var category = DB.Category.GetCategory(DocumentManager.Instance.CurrentDBDocument, new DB.ElementId(id));
            return category == null ? null : new Category(category);
        }
    }

    public class Parameter
    {
        internal Parameter(int id) { Id = id; }
        public int Id { get; }
    }

    public static class ElementSelector
    {
        public static Element ByElementId(int elementId, bool isRevitOwned = true)
        {
            return DocumentManager.Instance.CurrentDBDocument.GetElement(new DB.ElementId(elementId)).ToDSType(isRevitOwned);
        }
    }

    public static class ElementWrapper
    {
        // Wraps a Revit element in the wrapper of its kind; null stays null.
        public static Element ToDSType(this DB.Element element, bool isRevitOwned)
        {
            if (element == null) return null;
            if (element is DB.Level) return new Level((DB.Level)element);
            if (element is DB.FamilySymbol) return new FamilyType((DB.FamilySymbol)element);
            if (element is DB.ViewSheet) return new Views.Sheet((DB.ViewSheet)element);
            if (element is DB.View) return new Views.View((DB.View)element);
            // Any element kind not listed above becomes a plain Element in this stub, while
            // RevitNodes wraps many more kinds, such as walls and floors, in classes of their own.
            // The isRevitOwned flag is also ignored here, while RevitNodes records it on the
            // wrapper it returns.
            return new Element(element);
        }
    }
}

namespace Revit.Elements.Views
{
    public class View : Element
    {
        internal View(Autodesk.Revit.DB.View view) : base(view) { }
    }

    public class Sheet : View
    {
        internal Sheet(Autodesk.Revit.DB.ViewSheet sheet) : base(sheet) { }
    }
}
