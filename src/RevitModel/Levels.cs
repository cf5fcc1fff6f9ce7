/*
 * Finds levels in a Revit document and relates them to views and elevations, for use as Dynamo
 * nodes. Each query builds a new FilteredElementCollector over the given document or the level's
 * own document. It wraps the Revit levels as Dynamo Level objects, and the elevation searches sort
 * them in memory before scanning. Two methods use the active document when none is passed. No
 * state is kept between calls, so the methods can be called in any order.
 */
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System;


using DS = Autodesk.DesignScript.Geometry;

using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Revit.GeometryConversion;
using Revit.Elements;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Mechanical;

using DynRevitServices = RevitServices.Persistence;

using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB.Electrical;
using DynaMEP.Systems;

using DynaMEP;
using Level = Revit.Elements.Level;

namespace RevitModel
{
    public static class Levels
    {
        /// <summary>
        /// 检索与标高相关联的平面图视图
        /// </summary>
        /// <param name="Level"></param>
        /// <returns></returns>
        public static bool LevelHasView(Revit.Elements.Level Level)
        {
            Document doc = Level.InternalElement.Document;
            var col = new FilteredElementCollector(doc);
            try
            {
                // Only non-template plan views count. A view matches when the integer id of its
                // generating level equals the Dynamo level's Id.
                return col.OfClass(typeof(ViewPlan))
                          .Cast<ViewPlan>()
                          .Where((v) => v.IsTemplate == false)
                          .Where((v) => v.GenLevel.Id.IntegerValue.Equals(Level.Id))
                          .Any();
            }
            catch(Exception)
            {
                // Any exception raised by the query is reported as false instead of being passed
                // on.
                return false;
            }
        }

        /// <summary>
        /// 返回文档中所有标高
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="fresh"></param>
        /// <returns></returns>
        [MultiReturn(new[] { "Level", "LevelName", "Elevation" })]
        public static Dictionary<string, Object> GetAllLevel([DefaultArgument("null")] Autodesk.Revit.DB.Document doc, bool fresh = true)
        {
            // A null document, the DefaultArgument, selects DocumentManager's current database
            // document.
            Document _doc = doc ?? DocumentManager.Instance.CurrentDBDocument;

            // Only instances are kept, not types, so each element can be read as a level for its
            // elevation.
            IList<Autodesk.Revit.DB.Element> levels = new FilteredElementCollector(_doc).OfCategory(BuiltInCategory.OST_Levels)
                                                                      .WhereElementIsNotElementType()
                                                                      .ToElements();
            List<double> elevation = new List<double>();
            foreach (Autodesk.Revit.DB.Element e in levels)
            {
                var level = e as Autodesk.Revit.DB.Level;
                elevation.Add(level.Elevation);

            }
            // The three entries are parallel: index i in each refers to the same collected level,
            // and the keys match the MultiReturn names. Level and LevelName are LINQ queries, so
            // they are evaluated only when they are enumerated.
            Dictionary<string, Object> dict = new Dictionary<string, object>
            {
                {"Level",levels.Select(x=>x.ToDSType(true))},
                {"Elevation", elevation},

                {"LevelName",levels.Select(x=>x.Name)}

                

            };
            return dict;

        }

        /// <summary>
        /// 返回标高在视图中的曲线
        /// </summary>
        /// <param name="level"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public static IEnumerable<Autodesk.DesignScript.Geometry.Curve> Curve(Revit.Elements.Element level, Revit.Elements.Element view)
        {
            var _view = view.InternalElement as Autodesk.Revit.DB.View;
            var _level = level.InternalElement as Autodesk.Revit.DB.Level;

            // GetCurvesInView with ViewSpecific returns the level line's extents as they are set
            // in that view. Each curve is converted to Dynamo geometry only when the result is
            // enumerated.
            var enumerator = _level.GetCurvesInView(DatumExtentType.ViewSpecific, _view);
            return enumerator.Select(x => x.ToProtoType(true));


        }

        /// <summary>
        /// 传入文档或不传入文档，
        /// 传入模型当前的文档名称将在文档内提取低于传入标高高度的标高名称
        /// 如果不传入文档则将在当前交互的模型文档中提取
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elevation"></param>
        /// <returns></returns>
        public static Level LowLevel([DefaultArgument("null")] Autodesk.Revit.DB.Document doc, double elevation)
        {

            Document _doc = doc ?? DocumentManager.Instance.CurrentDBDocument;


            // Every level in the document is wrapped for Dynamo, so Elevation is read from the
            // wrapper.
            List<Level> level = new FilteredElementCollector(_doc)
                                                    .OfClass(typeof(Autodesk.Revit.DB.Level))
                                                    .Cast<Autodesk.Revit.DB.Level>().Select(x => (Level)x.ToDSType(true))
                                                    .ToList();
            if (level == null || level.Count == 0)
            {
                return null;
            }
            // The sort is descending, highest first, so the scan below meets the nearest level at
            // or below the input first.
            level.Sort((x, y) => y.Elevation.CompareTo(x.Elevation));

            double firstVal = level.First().Elevation;
            // An input within 1e-6 of the highest level returns that level at once.
            if (Math.Abs(elevation - firstVal) < 0.000001)
            {
                return level.First();
            }

            for (int j = 0; j < level.Count; ++j)
            {
                firstVal = level[j].Elevation;
                // Both values are rounded to three decimals before comparing. With levels 6, 3 and
                // 0 and an input of 4: 4 >= 6 fails and 4 >= 3 holds, so the level at 3 is
                // returned.
                if (Math.Round(elevation, 3, MidpointRounding.AwayFromZero) >= Math.Round(firstVal, 3, MidpointRounding.AwayFromZero))
                    return level[j];
            }


            // This is reached only when the input is below every level, for example -1 with the
            // levels above, and then the lowest level is returned.
            return level.Last();

        }

        /// <summary>
        /// 传入文档或不传入文档，
        /// 传入模型当前的文档名称将在文档内提取高于传入标高高度的标高名称
        /// 如果不传入文档则将在当前交互的模型文档中提取
        /// </summary>
        /// <param name="document"></param>
        /// <param name="elevation"></param>
        /// <returns></returns>
        public static Level HighLevel(this Document document, double elevation)
        {

            // This is an extension on Document, so the document must be supplied; there is no
            // fallback to the active document here.
            var level = new FilteredElementCollector(document)
                .OfClass(typeof(Autodesk.Revit.DB.Level))
                .Cast<Autodesk.Revit.DB.Level>().Select(x => (Level)x.ToDSType(true))
                .ToList();

            if (level == null || level.Count == 0)
            {
                return null;
            }
            // The sort is ascending, lowest first, so the scan finds the nearest level at or above
            // the input.
            level.Sort((x, y) => x.Elevation.CompareTo(y.Elevation));

            double firstVal = level.First().Elevation;
            // The tolerance here is 1e-5, wider than the 1e-6 used in the elevation overload of
            // LowLevel.
            if (Math.Abs(elevation - firstVal) < 0.00001)
            {
                return level.First();
            }

            for (int j = 0; j < level.Count; ++j)
            {
                firstVal = level[j].Elevation;
                // With levels 0, 3 and 6 and an input of 4: 4 <= 0 and 4 <= 3 fail, and 4 <= 6
                // holds, giving the level at 6.
                if (Math.Round(elevation, 3, MidpointRounding.AwayFromZero) <= Math.Round(firstVal, 3, MidpointRounding.AwayFromZero))
                    return level[j];
            }
            // This is reached only when the input lies above every level, and then the highest
            // level is returned.
            return level.Last();
        }

        /// <summary>
        /// 得到低于当前标高的下一个标高
        /// 此时必须传入当班标高,而非获取当前标高
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public static Level LowLevel(this Level level)
        {
            // A null level yields null instead of throwing.
            if (level == null)
            {
                return null;
            }

            // Levels come from the given level's own document.
            List<Level> levelList = new FilteredElementCollector(level.InternalElement.Document)
                                                          .OfClass(typeof(Autodesk.Revit.DB.Level))
                                                          .Cast<Autodesk.Revit.DB.Level>().Select(x => (Level)x.ToDSType(true))
                                                          .ToList();
            levelList.Sort((x, y) => x.Elevation.CompareTo(y.Elevation));

            // A level at or below the lowest elevation has nothing beneath it, and null marks that
            // case.
            if (level.Elevation <= levelList.First().Elevation)
            {
                return null;
            }

            // The scan starts at index 1. The first level whose elevation is at or above the given
            // one marks the boundary, and the entry before it is the next lower level. With levels
            // 0, 3 and 6 and a given level at 6: 6 <= 3 fails and 6 <= 6 holds at j = 2, so the
            // level at 3 is returned. Elevations are compared exactly, without rounding.
            for (int j = 1; j < levelList.Count; ++j)
            {
                if (level.Elevation <= levelList[j].Elevation)
                    return levelList[j - 1];
            }

            // This is reached only when the given level is above every collected level, and then
            // the lowest level is returned.
            return levelList[0];
        }


    }
}
