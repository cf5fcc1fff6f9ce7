using System.Collections.Generic;
using Autodesk.Revit.DB;
using RevitServices.Persistence;

namespace RevitModel
{
	public static class Ceiling
	{
		public static string Sloop(Revit.Elements.Element element )
		{
			var doc = (element.InternalElement.Document) ?? RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
			Autodesk.Revit.DB.Ceiling sel_ceiling = element.InternalElement as Autodesk.Revit.DB.Ceiling;
			ElementClassFilter filter = new ElementClassFilter(typeof(CurveElement));
			var elementid = sel_ceiling.GetDependentElements(filter);
			List<Autodesk.Revit.DB.Element> sloop = new List<Autodesk.Revit.DB.Element>();
			foreach (var idsloop in elementid)
			{
				var element2 = doc.GetElement(idsloop);
				if (element2.Name == "Slope Arrow")
				{
					var a = element2.get_Parameter(BuiltInParameter.ROOF_SLOPE).AsValueString();

					return a;

				}

			}
			return null;

		}
	}
}
