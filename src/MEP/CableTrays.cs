using Dynamo.Graph.Nodes;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Electrical;
using Autodesk.DesignScript.Runtime;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Revit.Elements;
using Revit.GeometryConversion;
using Autodesk.Revit.DB;
using Autodesk.DesignScript.Geometry;
using Curve = Autodesk.Revit.DB.Curve;
using Document = Autodesk.Revit.DB.Document;
using Line = Autodesk.DesignScript.Geometry.Line;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace MEP
{
    /// <summary>
    /// Creates cable trays in the document that owns the given type element.
    /// </summary>
    public static class CableTrays
    {
        [NodeCategory("Create")]
        public static Revit.Elements.Element ByTwoPoints(Autodesk.DesignScript.Geometry.Point startPoint, Autodesk.DesignScript.Geometry.Point endPoint, Revit.Elements.Element cabletrayType, Autodesk.Revit.DB.Level level)
        {
            // Determines the current document
            Document doc = cabletrayType.InternalElement.Document;

            // Determines the level of the references element
            ElementId levelId = level.Id;

            // Determines the id of the specified family type
            ElementId typeId = new ElementId(cabletrayType.Id);

            // Determines the units of the current document
            Units units = doc.GetUnits();

            //Cable Tray creation
            XYZ pt1 = startPoint.ToXyz();
            // Points are converted with ToXyz before being passed to Revit.
            XYZ pt2 = endPoint.ToXyz();

            // Start of the transaction to create the element
            //-----------------------------------------------

            TransactionManager.Instance.EnsureInTransaction(doc);
            // Creation must run between EnsureInTransaction and TransactionTaskDone so that it
            // joins Dynamo's transaction.
            CableTray cableTray = CableTray.Create(doc, typeId, pt1, pt2, levelId);
            TransactionManager.Instance.TransactionTaskDone();

            // Return the created element
            return cableTray.ToDSType(true);
        }

        [NodeCategory("Create")]
        public static Revit.Elements.Element ByCurve(Autodesk.Revit.DB.Curve curve, Revit.Elements.Element cabletrayType, Autodesk.Revit.DB.Level level)
        {
            // Determines the current document
            Document doc = cabletrayType.InternalElement.Document;

            // Determines the level of the references element
            ElementId levelId = level.Id;

            // Determines the id of the specified family type
            ElementId typeId = new ElementId(cabletrayType.Id);

            // Determines the units of the current document
            Units units = doc.GetUnits();

            //Cable Tray creation
            XYZ pt1 = curve.GetEndPoint(0);
            // Only the curve's endpoints are used, so the tray is always straight between them
            // even when the curve is an arc.
            XYZ pt2 = curve.GetEndPoint(1);

            // Start of the transaction to create the element
            //-----------------------------------------------

            TransactionManager.Instance.EnsureInTransaction(doc);
            CableTray cableTray = CableTray.Create(doc, typeId, pt1, pt2, levelId);
            TransactionManager.Instance.TransactionTaskDone();

            // Return the created element
            return cableTray.ToDSType(true);
        }
    }
}
