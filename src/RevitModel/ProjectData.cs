/*
 * Dynamo nodes for project-level data: renaming the active project location, reading its north
 * rotation, listing schedules, and copying a schedule between views. Each node resolves a null doc
 * to the current document, and edits run inside the Dynamo TransactionManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Revit.Elements;
using Revit.GeometryConversion;
using Autodesk.Revit.DB;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Autodesk.Revit.DB.Mechanical;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;
using Dynamo.Graph.Nodes;
using Autodesk.DesignScript.Runtime;
using Element = Autodesk.Revit.DB.Element;

namespace RevitModel
{
    // Node ProjectLocation
    public class ProjectLocation
    {
        /// <summary>
        /// The private constructor leaves only the static nodes usable.
        /// </summary>
        private ProjectLocation()
        {

        }

        /// <summary>
        /// Returns both names under the MultiReturn keys so Dynamo shows two outputs. The old name
        /// is read before the transaction renames the location.
        /// </summary>
        [MultiReturn("Old Name", "New Name")]
        [NodeCategory("Action")]
        public static IDictionary Rename([DefaultArgument("null")]Document doc, string str)
        {
            var revitDoc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var oldName = revitDoc.ActiveProjectLocation.Name;
            TransactionManager.Instance.EnsureInTransaction(revitDoc);
            revitDoc.ActiveProjectLocation.Name = str;
            TransactionManager.Instance.TransactionTaskDone();
            return new Dictionary<string, Object>
            {
                {"Old Name", oldName},
                { "New Name", str }
            };
        }

        /// <summary>
        /// The angle is the project position's rotation at the origin, converted from radians to
        /// degrees. The vector is (sin θ, cos θ, 0), the +Y axis turned by that angle; for example,
        /// θ = π/6 gives 30 and about (0.5, 0.866, 0).
        /// </summary>
        [MultiReturn("angle", "vector")]
        [NodeCategory("Query")]
        public static Dictionary<string, object> North([DefaultArgument("null")] Autodesk.Revit.DB.Document doc)
        {
            var revitDoc = doc ?? Documents.Current();
            var projectLocation = revitDoc.ActiveProjectLocation;
            var projectPosition = projectLocation.GetProjectPosition(Autodesk.Revit.DB.XYZ.Zero);
            return new Dictionary<string, object>
            {
                {"angle", projectPosition.Angle / Math.PI * 180},
                {"vector", Autodesk.DesignScript.Geometry.Vector.ByCoordinates(Math.Sin(projectPosition.Angle), Math.Cos(projectPosition.Angle), 0) }
            };
        }
    }

    // Node Schedule
    public static class Schedule
    {
        /// <summary>
        /// Lists schedules sorted by name, skipping title-block revision schedules, view templates
        /// and schedules whose headers are hidden. Each is wrapped with ToDSType(true), which marks
        /// it as Revit-owned.
        /// </summary>
        [NodeCategory("Action")]
        public static List<Revit.Elements.Element> GetAllSchedule([DefaultArgument("null")]Document doc, bool fresh = true)
        {
            var revitDoc = doc ?? Documents.Current();

            return new FilteredElementCollector(revitDoc)
             .OfClass(typeof(ViewSchedule))
             .OfType<ViewSchedule>()
             .Where(x => !x.IsTitleblockRevisionSchedule)
             .Where(x => !x.IsTemplate)
             .Where(x => x.Definition.ShowHeaders)
             .OrderBy(x => x.Name)
             .Select(x => x.ToDSType(true))
             .ToList();
         }
         
         /// <summary>
         /// Copies the schedule element from vsource to vtarget with an identity transform and
         /// returns the input wrapper rather than the new copy, or null if copying throws. Both
         /// paths end the task and force-close the transaction before returning.
         /// </summary>
         public static Revit.Elements.Element CopyElement(View vsource, View vtarget, Revit.Elements.Element schedule)
        {
            var doc = DocumentManager.Instance.CurrentDBDocument;
            var id = schedule.InternalElement.Id;
            TransactionManager.Instance.EnsureInTransaction(doc);
            try
            {           
            
                   CopyPasteOptions cpo = new CopyPasteOptions();

                   ICollection<ElementId> elems = new List<ElementId>() { id };

                   ElementTransformUtils.CopyElements(vsource, elems, vtarget, Autodesk.Revit.DB.Transform.Identity, cpo);
                
            }
            catch (Exception ex)
            {
                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();

                return null;
            }


            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();
            return schedule;
        }

    }

    
}
