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
    public static class CableTrays
    {
        [NodeCategory("Create")]
        public static Revit.Elements.Element ByTwoPoints(Autodesk.DesignScript.Geometry.Point startPoint, Autodesk.DesignScript.Geometry.Point endPoint, Revit.Elements.Element cabletrayType, Autodesk.Revit.DB.Level level)
        {
            // Determines the current document
            Document doc = cabletrayType.InternalElement.Document;

            // Determines the level of the references element
            ElementId levelId = ((Autodesk.Revit.DB.Element)level).Id;

            // Determines the id of the specified family type
            ElementId typeId = new ElementId(cabletrayType.Id);

            // Determines the units of the current document
            Units units = doc.GetUnits();

            //Cable Tray creation
            double xl1 = startPoint.X;
            double yl1 = startPoint.Y;
            double zl1 = startPoint.Z;
            double xl2 = endPoint.X;
            double yl2 = endPoint.Y;
            double zl2 = endPoint.Z;
            XYZ pt1 = new XYZ(xl1, yl1, zl1);
            XYZ pt2 = new XYZ(xl2, yl2, zl2);

            // Start of the transaction to create the element
            //-----------------------------------------------

            TransactionManager.Instance.EnsureInTransaction(doc);
            CableTray textNote = CableTray.Create(doc, typeId, pt1, pt2, levelId);
            TransactionManager.Instance.TransactionTaskDone();

            // Return the created element
            return textNote.ToDSType(true);
        }

        [NodeCategory("Create")]
        public static Revit.Elements.Element ByCurve(Autodesk.Revit.DB.Curve curve, Revit.Elements.Element cabletrayType, Autodesk.Revit.DB.Level level)
        {
            // Determines the current document
            Document doc = cabletrayType.InternalElement.Document;

            // Determines the level of the references element
            ElementId levelId = ((Autodesk.Revit.DB.Element)level).Id;

            // Determines the id of the specified family type
            ElementId typeId = new ElementId(cabletrayType.Id);

            // Determines the units of the current document
            Units units = doc.GetUnits();

            //Cable Tray creation
            double xl1 = curve.ToProtoType().StartPoint.X;
            double yl1 = curve.ToProtoType().StartPoint.Y;
            double zl1 = curve.ToProtoType().StartPoint.Z;
            double xl2 = curve.ToProtoType().EndPoint.X;
            double yl2 = curve.ToProtoType().EndPoint.Y;
            double zl2 = curve.ToProtoType().EndPoint.Z;
            XYZ pt1 = new XYZ(xl1, yl1, zl1);
            XYZ pt2 = new XYZ(xl2, yl2, zl2);

            // Start of the transaction to create the element
            //-----------------------------------------------

            TransactionManager.Instance.EnsureInTransaction(doc);
            CableTray textNote = CableTray.Create(doc, typeId, pt1, pt2, levelId);
            TransactionManager.Instance.TransactionTaskDone();

            // Return the created element
            return textNote.ToDSType(true);
        }
    }
}
