/*
 * Dynamo nodes that query and build Revit sheets: they list title block types and sheets in a
 * document, and read the title blocks, size, viewports, placed views and schedules of a given
 * sheet. They also create new sheets and place views on sheets. Queries that take a document use
 * the current Dynamo document when it is null, and the others use the document of the element they
 * are given. Each of the two methods that change the model calls EnsureInTransaction before its
 * edits and TransactionTaskDone after them. Revit elements are handed back wrapped by
 * ToDSType(true).
 */
using Autodesk.DesignScript.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Dynamo.Graph.Nodes;
using Revit.Elements;

using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using DynaMEP.Systems;
using Element = Autodesk.Revit.DB.Element;
using Point = Autodesk.DesignScript.Geometry.Point;
using Viewport = Autodesk.Revit.DB.Viewport;
namespace RevitModel
{
    public static class Sheets
    {
        /// <summary>
        /// Returns title block family types (FamilySymbol), not placed title block instances.
        /// </summary>
        public static IEnumerable<Revit.Elements.Element> AllTitleblock([DefaultArgument("null")]Document doc)
        {
            Document m_doc = doc == null ? DocumentManager.Instance.CurrentDBDocument : doc;
            IList<Autodesk.Revit.DB.Element> elements = new FilteredElementCollector(m_doc)
       .OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_TitleBlocks)
       .ToElements();
            return elements.Select(x => x.ToDSType(true));
        }

        public static IEnumerable<Revit.Elements.Element> Titleblock(Revit.Elements.Element viewsheet)
        {
            View v = viewsheet.InternalElement as View;
            Document m_doc = v.Document;
            // Passing the sheet's id as the view limits the collector to elements owned by that
            // sheet, so only its placed title blocks come back, or an empty sequence when it has
            // none.
            IList<Autodesk.Revit.DB.Element> elements = new FilteredElementCollector(m_doc, v.Id).OfCategory(BuiltInCategory.OST_TitleBlocks)
                .ToElements();
            return elements.Select(x => x.ToDSType(true));
        }

        /// <summary>
        /// Uses only the first title block found on the sheet and returns null when there is none.
        /// Width and height are raw AsDouble values, so they are in Revit internal units.
        /// </summary>
        [MultiReturn("width", "height")]
        [NodeCategory("Query")]
        public static IDictionary Size(Revit.Elements.Element viewsheet)
        {
            ViewSheet v = viewsheet.InternalElement as ViewSheet;
            Document m_doc = v.Document;
            Autodesk.Revit.DB.Element titleblock = new FilteredElementCollector(m_doc, v.Id).OfCategory(BuiltInCategory.OST_TitleBlocks)
            .ToElements().FirstOrDefault();
            if (titleblock == null)
                return null;
            double width = titleblock.get_Parameter(BuiltInParameter.SHEET_WIDTH).AsDouble();

            double height = titleblock.get_Parameter(BuiltInParameter.SHEET_HEIGHT).AsDouble();


            return new Dictionary<string, object> { { "width", width }, { "height", height } };
        }

        public static IEnumerable<Revit.Elements.Element> All([DefaultArgument("null")]Document doc)
        {
            Document m_doc = doc == null ? DocumentManager.Instance.CurrentDBDocument : doc;
            IList<Autodesk.Revit.DB.Element> elements = new FilteredElementCollector(m_doc)
       .OfCategory(BuiltInCategory.OST_Sheets)
       .ToElements();
            return elements.Select(x => x.ToDSType(true));
        }

        /// <summary>
        /// Pairs sheetNames[i] with sheetNumbers[i], one new sheet per name. If any step throws,
        /// the loop stops and Message holds the exception text. Sheets made before the failure are
        /// still returned, and the transaction task is closed either way.
        /// </summary>
        [MultiReturn("Sheets", "Message")]
        [NodeCategory("Create")]
        public static IDictionary Create(List<string> sheetNames, List<string>sheetNumbers, Revit.Elements.Element titleBlock)
        {
            Document m_doc = titleBlock.InternalElement.Document;
            TransactionManager.Instance.EnsureInTransaction(m_doc);
            string strReport = "";
            var listElements = new List<Revit.Elements.Element>();
            // The title block element is fetched again by its unique id. Its type id is then used
            // for every sheet created below.
            ElementId currentType = m_doc.GetElement(titleBlock.UniqueId).GetTypeId();
            try
            {
                var i = 0;

                foreach (var sheetName in sheetNames)
                {
                    // Only the name is cleaned before it is set. The sheet number is assigned
                    // exactly as given.
                    string name = List.String.RemoveInvalidChars(sheetName);
                    var sheet = ViewSheet.Create(m_doc, currentType);
                    sheet.Name = name;
                    sheet.SheetNumber = sheetNumbers[i];
                    i++;
                    listElements.Add(sheet.ToDSType(true));
                }
                strReport = "Executed";
            }
            catch (Exception ex)
            {
                strReport = ex.Message;
            }
            TransactionManager.Instance.TransactionTaskDone();
            return new Dictionary<string, object> { { "Sheets", listElements }, { "Message", strReport} };
        }

        public static Revit.Elements.Element AddView(Revit.Elements.Views.Sheet sheet, Revit.Elements.Views.View view, Point point)
        {
            Document m_doc = sheet.InternalElement.Document;
            TransactionManager.Instance.EnsureInTransaction(m_doc);
            ElementId vsheetId = sheet.InternalElement.Id;
            ElementId vviewId = view.InternalElement.Id;
            XYZ location = new XYZ(point.X, point.Y, point.Z);
            // The Dynamo point's coordinates are copied unchanged, so they are read in internal
            // units as the viewport's center on the sheet.
            Viewport viewport = Viewport.Create(m_doc, vsheetId, vviewId, location);
            TransactionManager.Instance.TransactionTaskDone();
            return viewport.ToDSType(true);
        }

        public static IEnumerable<Point> ViewportLocations(Revit.Elements.Views.Sheet sheet)
        {
            Document m_doc = sheet.InternalElement.Document;
            ViewSheet viewSheet = sheet.InternalElement as ViewSheet;
            IEnumerable<Viewport> views = viewSheet.GetAllViewports()
                .Select(x => m_doc.GetElement(x) as Viewport);
              // GetBoxCenter gives the center of each viewport's outline on the sheet. This yields
              // one point per viewport, in the order GetAllViewports returns them.
              return views.Select(x=>x.GetBoxCenter())
                .Select(x => Point.ByCoordinates(x.X, x.Y, x.Z));
        }

        public static List<object> PlacedViews(Revit.Elements.Views.Sheet sheet)
        {
            Document m_doc = sheet.InternalElement.Document;
            ViewSheet viewSheet = sheet.InternalElement as ViewSheet;
            ISet<ElementId> views = viewSheet?.GetAllPlacedViews();
            
            List<object> ret = new List<object>();
            // Each placed view id is resolved to its element and wrapped. The list keeps the set's
            // enumeration order.
            foreach (var view in views)
            {
                ret.Add((m_doc.GetElement(view).ToDSType(true)));

            }
            return ret.ToList();
        }

        /// <summary>
        /// With revision true, returns only title block revision schedules placed on the sheet.
        /// With false, returns the other placed schedules that are not templates and show headers,
        /// sorted by name.
        /// </summary>
        public static IEnumerable<Revit.Elements.Element> Schedule(Revit.Elements.Element sheet, bool revision = true)
        {
            Document doc = sheet.InternalElement.Document;
            List<Revit.Elements.Element> revisionSchedules = new List<Revit.Elements.Element>();
            List<ViewSchedule> otherSchedules = new List<ViewSchedule>();

            IEnumerable<ScheduleSheetInstance> scheduleSheetInstances = new FilteredElementCollector(doc, sheet.ToRevitType().Id)
                .OfClass(typeof(ScheduleSheetInstance)).ToElements().OfType<ScheduleSheetInstance>();

            foreach (ScheduleSheetInstance inst in scheduleSheetInstances)
            {
                var scheduleId = inst.ScheduleId;
                // Schedule instances with no valid schedule id are skipped.
                if (scheduleId == ElementId.InvalidElementId) continue;
                if (revision)
                {
                    if (doc.GetElement(scheduleId) is ViewSchedule schedule && schedule.IsTitleblockRevisionSchedule)
                    {
                        revisionSchedules.Add(schedule.ToDSType(true));
                    }
                }
                if (!revision)
                {
                    if (doc.GetElement(scheduleId) is ViewSchedule schedule)
                    {
                        otherSchedules.Add(schedule);
                    }
                }

            }
            if (!revision)
            {
                // The filter is applied after the loop, because non-revision schedules were
                // collected without checking these conditions.
                return otherSchedules.Where(x => x.IsTitleblockRevisionSchedule == false && !x.IsTemplate && x.Definition.ShowHeaders)
                    .OrderBy(x => x.Name).Select(x => x.ToDSType(true)).ToList();
            }
            return revisionSchedules;
        }

    }
}
