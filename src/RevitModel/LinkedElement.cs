/*
 * 功能说明：
 * 关联文档管理节点
 * 
 */


using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.DesignScript.Geometry;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Autodesk.DesignScript.Runtime;

using Dynamo.Graph.Nodes;
using Revit.Elements;
using Revit.GeometryConversion;

using View = Revit.Elements.Views.View;
using Level = Revit.Elements.Level;
using Revit;

using DynaMEP.Systems;
using Document = Autodesk.Revit.DB.Document;
using RevitLinkInstance = Autodesk.Revit.DB.RevitLinkInstance;

namespace RevitModel
{
    /// <summary>
    /// Dynamo nodes for Revit links: listing them, checking their load state, unloading, inserting,
    /// moving them to host reference points, reading their transforms and moving them. Insert,
    /// ToProjectBasePoint, ToInternalOrigin and Move open a transaction through TransactionManager
    /// before they edit the model.
    /// </summary>
    public class LinkedElement
    {
        /// <summary>
        /// The private constructor keeps the class from being instantiated, so only its static
        /// methods are used.
        /// </summary>
        private LinkedElement()
        {

        }

        /// <summary>
        /// 得到与模型交互的关联文档
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="fresh"></param>
        /// <returns></returns>
        [NodeCategory("Action")]
        [MultiReturn(new[] { "Revitlinkinstance", "Revitlinktype", "LinkedName" })]
        public static Dictionary<string, Object> GetLinkInstance([DefaultArgument("null")] Autodesk.Revit.DB.Document doc, bool fresh = true)
        {
            // A null document, the DefaultArgument, means the current database document.
            Document _doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            List<Revit.Elements.Element> types = new List<Revit.Elements.Element>();
            List<Revit.Elements.Element> instances = new List<Revit.Elements.Element>();
            List<string> LinkedName = new List<string>();

            // The non-type elements in the link category are the placed link instances. Each one's
            // type is then fetched by its type id.
            IList<Autodesk.Revit.DB.Element> links = new FilteredElementCollector(_doc).OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_RvtLinks)
                                                                          .WhereElementIsNotElementType()
                                                                          .ToElements();
            // The three lists grow together, so index i in each describes the same link instance.
            // LinkedName holds the name of the wrapped type element.
            foreach (Autodesk.Revit.DB.Element e in links)
            {
                instances.Add(e.ToDSType(true));
                types.Add(_doc.GetElement(e.GetTypeId()).ToDSType(true));
                LinkedName.Add(_doc.GetElement(e.GetTypeId()).ToDSType(true).Name);
            }
            return new Dictionary<string, Object>() {
                {"Revitlinkinstance", instances},
                {"Revitlinktype", types },
                {"LinkedName",LinkedName }
            };
        }

        /// <summary>
        /// 判断关联文档是否已经加载
        /// </summary>
        /// <param name="RevitLinkInstance"></param>
        /// <returns></returns>
        public static Boolean IsLoaded(Revit.Elements.Element RevitLinkInstance)
        {

            Document doc = RevitLinkInstance.InternalElement.Document;

            // The load state is kept on the link type, so the type is found from the instance. Its
            // Revit id is then passed to the static RevitLinkType.IsLoaded.
            Revit.Elements.Element linkType = Element.GetType(doc, RevitLinkInstance);
            ElementId linkTypeId = DynaMEP.Systems.Convert.ToRevitType(linkType).Id;
            return RevitLinkType.IsLoaded(doc, linkTypeId);

        }

        /// <summary>
        /// 将给定的关联文档替换成 已卸载 模式
        /// </summary>
        /// <param name="RevitLinkInstance"></param>
        /// <returns></returns>
        public static Revit.Elements.Element Unload(Revit.Elements.Element RevitLinkInstance)
        {
            try
            {
                Document doc = RevitLinkInstance.InternalElement.Document;

                RevitLinkInstance link =
                    (RevitLinkInstance)DynaMEP.Systems.Convert.ToRevitType(RevitLinkInstance);
                RevitLinkType linkType =
                    (RevitLinkType)doc.GetElement(link.GetTypeId());

                // In a workshared document UnloadLocally unloads the link for the current user
                // only. Otherwise Unload is used.
                if (doc.IsWorkshared)
                {
                    linkType.UnloadLocally(null);
                }
                else
                {
                    linkType.Unload(null);
                }

                // The wrapped link type is returned. Any exception, including a failed cast,
                // returns null.
                return linkType.ToDSType(true);

            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// 按照给定的路径文档插入关联文件
        /// 'null'，默认放置;
        /// '-1'，按原点到原点;
        /// '0'，按共享坐标;
        /// '1'，自动置中;
        /// '2'，按项目基点到项目基点;
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="path"></param>
        /// <param name="pin"></param>
        /// <param name="linkoptions"></param>
        /// <returns></returns>
        public static Revit.Elements.Element Insert([DefaultArgument("null")] Autodesk.Revit.DB.Document doc, string path, bool pin = true, string linkoptions = "null")
        {
            RevitLinkInstance link = null;

            Document _doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            // Any option other than the five listed strings returns null before a transaction is
            // opened or a link type is created.
            if (Array.IndexOf(new[] { "null", "-1", "0", "1", "2" }, linkoptions) < 0)
                return null;
            TransactionManager.Instance.EnsureInTransaction(_doc);

            // The user-visible path is converted to a model path, and RevitLinkOptions(true) asks
            // for the path to be stored as relative.
            ModelPath linkPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(path);
            var opt = new RevitLinkOptions(true);
            // Each call creates one new link type, and the branch that matches linkoptions then
            // places one instance of it.
            var linkType = RevitLinkType.Create(_doc, linkPath, opt);

            if (linkoptions == "null")
            {

                // This branch uses the default placement and does not apply pin, unlike the other
                // four options.
                link = RevitLinkInstance.Create(_doc, linkType.ElementId);

            }
            // The options map to placements as follows: -1 is Origin, 0 is Shared, 1 is Centered
            // and 2 is Site. For example, "0" with pin set to true gives a pinned instance placed
            // by shared coordinates.
            if (linkoptions == "-1")
            {

                link = RevitLinkInstance.Create(_doc, linkType.ElementId, ImportPlacement.Origin);
                link.Pinned = pin;
            }

            if (linkoptions == "0")
            {
                link = RevitLinkInstance.Create(_doc, linkType.ElementId, ImportPlacement.Shared);
                link.Pinned = pin;
            }

            if (linkoptions == "1")
            {
                link = RevitLinkInstance.Create(_doc, linkType.ElementId, ImportPlacement.Centered);
                link.Pinned = pin;
            }

            if (linkoptions == "2")
            {
                link = RevitLinkInstance.Create(_doc, linkType.ElementId, ImportPlacement.Site);
                link.Pinned = pin;
            }
            // The option was checked earlier, so exactly one branch above has assigned link by
            // this point.
            TransactionManager.Instance.TransactionTaskDone();

            return link.ToDSType(true);

        }

        /// <summary>
        /// 将关联文档的基准点重置到项目基点
        /// </summary>
        /// <param name="RevitLinkInstance"></param>
        /// <returns></returns>
        public static string ToProjectBasePoint(Revit.Elements.Element RevitLinkInstance)
        {
            try
            {
                Document doc = RevitLinkInstance.InternalElement.Document;

                Autodesk.Revit.DB.RevitLinkInstance link = (Autodesk.Revit.DB.RevitLinkInstance)RevitLinkInstance.InternalElement;
                TransactionManager.Instance.EnsureInTransaction(doc);
                // A pinned element cannot be moved, so the link is unpinned first, and it is left
                // unpinned afterwards.
                link.Pinned = false;
                // The true argument also resets the link's rotation.
                link.MoveBasePointToHostBasePoint(true);
                // ForceCloseTransaction closes the transaction at once, before "true" is returned.
                TransactionManager.Instance.ForceCloseTransaction();
                return "true";
            }
            catch (Exception ex)
            {
                // Failures return the exception's text instead of throwing, so the result is
                // either "true" or that text.
                return ex.ToString();
            }

        }

        /// <summary>
        /// 将关联文档的基准点重置到自身原点
        /// </summary>
        /// <param name="RevitLinkInstance"></param>
        /// <returns></returns>
        public static string ToInternalOrigin(Revit.Elements.Element RevitLinkInstance)
        {
            try
            {
                Document doc = RevitLinkInstance.InternalElement.Document;

                Autodesk.Revit.DB.RevitLinkInstance link = (Autodesk.Revit.DB.RevitLinkInstance)RevitLinkInstance.InternalElement;
                TransactionManager.Instance.EnsureInTransaction(doc);
                // The link is unpinned so it can move, and it stays unpinned.
                link.Pinned = false;
                link.MoveOriginToHostOrigin(true);
                // The transaction is closed at once, as in ToProjectBasePoint.
                TransactionManager.Instance.ForceCloseTransaction();
                return "true";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

        }

        /// <summary>
        /// 返回关联文档插入的变换信息
        /// </summary>
        /// <param name="linkedDocInstance"></param>
        /// <returns></returns>
        public static Transform GetTransform(Revit.Elements.Element linkedDocInstance)
        {
            var instance = linkedDocInstance.InternalElement as RevitLinkInstance;

            // The instance transform maps link coordinates into host coordinates, and its inverse
            // maps host coordinates back into the link.
            Transform transform = instance.GetTransform();
            // A non-identity transform is inverted. For example, a link shifted by (10, 0, 0)
            // gives a transform that shifts by (-10, 0, 0). An identity transform comes back as
            // Transform.Identity.
            if (transform.AlmostEqual(Transform.Identity) == false)
            {
                return transform.Inverse;
            }
            return Transform.Identity;
        }

        /// <summary>
        /// 得到变换的原点
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static Autodesk.DesignScript.Geometry.Point GetOrigin(Transform transform)
        {

            // Only the translation part is returned, converted to a Dynamo point.
            return transform.Origin.ToPoint();

        }

        /// <summary>
        /// 得到变换的坐标系
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static CoordinateSystem GetCoordinateSystem(Transform transform)
        {
            // The origin and the three basis vectors carry both the translation and the rotation
            // into the Dynamo coordinate system.
            return CoordinateSystem.ByOriginVectors(transform.Origin.ToPoint(), transform.BasisX.ToVector(), transform.BasisY.ToVector(), transform.BasisZ.ToVector());

        }

        /// <summary>
        /// 按点移动模型
        /// </summary>
        /// <param name="revitlinkinstance"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool? Move(Revit.Elements.Element revitlinkinstance, Autodesk.DesignScript.Geometry.Point point)
        {
            try
            {
                Document doc = revitlinkinstance.InternalElement.Document;

                // For an element that is not a link instance this gives null, and moved then
                // becomes false.
                var instance = revitlinkinstance.InternalElement as RevitLinkInstance;

                TransactionManager.Instance.EnsureInTransaction(doc);
                // The point is used as a translation vector, not a destination, so Location.Move
                // shifts the instance by the point's coordinates.
                var moved = instance?.Location.Move(point.ToXyz()) ?? false;
                TransactionManager.Instance.TransactionTaskDone();
                return moved;
            }
            catch (Exception)
            {
                // A caught exception gives null, so the result has three states: true, false or
                // null.
                return null;
            }
        }
    }
}
