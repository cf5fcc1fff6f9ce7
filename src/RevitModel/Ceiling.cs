/*
 * Reads a ceiling's slope by searching its dependent curve elements for one named "Slope Arrow"
 * and returning that element's slope parameter as a formatted string, or null when none is found.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RevitServices.Persistence;

namespace RevitModel
{
	public static class Ceiling
	{
		public static string Sloop(Revit.Elements.Element element )
		{
			// Uses the element's own document and falls back to the active Dynamo document.
			var doc = (element.InternalElement.Document) ?? RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
			Autodesk.Revit.DB.Ceiling ceiling = element.InternalElement as Autodesk.Revit.DB.Ceiling;
			ElementClassFilter filter = new ElementClassFilter(typeof(CurveElement));
			var dependentIds = ceiling.GetDependentElements(filter);
			foreach (var id in dependentIds)
			{
				var dependent = doc.GetElement(id);
				// The name must match exactly, and the first matching dependent wins.
				if (dependent.Name == "Slope Arrow")
				{
					return dependent.get_Parameter(BuiltInParameter.ROOF_SLOPE).AsValueString();

				}

			}
			return null;

		}
	}
}
