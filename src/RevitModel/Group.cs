/*
 * Creates a Revit group from Dynamo elements and rotates an existing group about its own location
 * point. Both methods open a Dynamo-managed transaction on the element's document and force it
 * closed before returning.
 */
using System.Collections.Generic;
using System.Linq;
using Rdb = Autodesk.Revit.DB;
using Rvt = Revit.Elements;
using Dynamo.Graph.Nodes;
using DynaMEP.Systems;
using RevitServices.Transactions;
using RevitServices.Persistence;
using Revit.GeometryConversion;
using DG = Autodesk.DesignScript.Geometry;
using System;

namespace RevitModel
{
    public static class Group
    {
        [NodeCategory("Create")]
        public static Rvt.Element Create(string name, List<Rvt.Element> element)
        {
            // The document is taken from the first element, so the list must hold at least one
            // element, and all elements must belong to that document.
            Rdb.Document document = element.FirstOrDefault().InternalElement.Document;
            List<Rdb.ElementId> elementList = element.Select(x => x.InternalElement.Id).ToList();
            TransactionManager.Instance.EnsureInTransaction(document);
            Rdb.Group group = document.Create.NewGroup(elementList);
            // The group type is renamed right after creation, and the transaction is then forced
            // closed and the active view refreshed so the group shows.
            group.GroupType.Name = name;
            TransactionManager.Instance.ForceCloseTransaction();
            DocumentManager.Instance.CurrentUIApplication.ActiveUIDocument.RefreshActiveView();
            return DynaMEP.Systems.Convert.ToDynamoType(group);
        }

        public static Rvt.Element Rotate(Rvt.Element Group, DG.Vector Exit, int Degrees)
        {
			Rdb.Document Doc = Group.InternalElement.Document;
			Rdb.XYZ Direct = Exit.ToXyz();
			try
            {
                Rdb.Element ele = Group.InternalElement;
                Rdb.LocationPoint lp = ele.Location as Rdb.LocationPoint;
                Rdb.XYZ point = lp?.Point;

                TransactionManager.Instance.EnsureInTransaction(Doc);
                // The axis runs from the origin along Exit, so the rotation alone would also swing
                // the group around the origin.
                Rdb.Line Axis = Rdb.Line.CreateBound(
                  new Rdb.XYZ(0, 0, 0),
                  new Rdb.XYZ(Direct.X, Direct.Y, Direct.Z)
                );

                    // Degrees are converted to radians: 90 gives π/2, about 1.5708.
                    ele.Location.Rotate(Axis, Degrees * Math.PI / 180);
                
                Rdb.LocationPoint lp2 = ele.Location as Rdb.LocationPoint;
                    // Moving back by the offset from the old point to the new one restores the
                    // location. A point at (10,0,0) turned 90° about Z lands at (0,10,0) and is
                    // moved by (10,-10,0). This step is skipped when the group has no point
                    // location.
                    if(lp != null)
                lp2.Move(-(lp2.Point -  point));

                TransactionManager.Instance.ForceCloseTransaction();

                return Group;

            }
            catch
            {
                // Any exception closes the transaction and returns null instead of the group.
                TransactionManager.Instance.ForceCloseTransaction();
                return null;
            }
        }

    }
}
