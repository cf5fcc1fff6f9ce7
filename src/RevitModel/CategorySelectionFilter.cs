/*
 * Selection filter for Revit picking that accepts an element only when its category name equals
 * the string given to the constructor, and refuses every reference.
 */
namespace RevitModel
{
	using Autodesk.DesignScript.Runtime;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI.Selection;
	[IsVisibleInDynamoLibrary(false)]
	public class CategorySelectionFilter : ISelectionFilter
	{
		string category;
		public CategorySelectionFilter(string cat)
		{
			category = cat;
		}
		public bool AllowElement(Autodesk.Revit.DB.Element element)
		{
							
			// The comparison is exact and case-sensitive. An element without a category gives
			// null, which matches only a null category string.
			return element.Category?.Name == category;
		}
		public bool AllowReference(Reference refer, XYZ point)
		{
			return false;
		}
	}
}
