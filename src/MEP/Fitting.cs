using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Document = Autodesk.Revit.DB.Document;
using Element = Revit.Elements.Element;
using Pipe = Autodesk.Revit.DB.Plumbing.Pipe;

namespace MEP
{
    public static class Fitting
    {
        [NodeCategory("Create")]
        public static Element CreateUnionByConector([DefaultArgument("null")]Document doc, Connector connector1, Connector connector2)
        {
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;

            TransactionManager.Instance.EnsureInTransaction(Doc);
            Doc.Regenerate();
            var union = Doc.Create.NewUnionFitting(connector1, connector2);
            TransactionManager.Instance.TransactionTaskDone();

            return union.ToDSType(true);
        }
        [NodeCategory("Create")]
        public static List<Element> CreateUnion(Element element1 , Element element2)
        {
            var conectors = Connectors.Closest(element1, element2);
            var direction = Connectors.CheckDirection(conectors[0], conectors[1]);

            var family = new List<Element>(); 

            var Doc = element1.InternalElement.Document;
            TransactionManager.Instance.EnsureInTransaction(Doc);

            if (direction)
            {
                try
                {
                    var union = Doc.Create.NewUnionFitting(conectors[0], conectors[1]);
                    family.Add(union.ToDSType(true));
                }
                catch (Exception e)
                { throw new ArgumentException(e.Message); }
            }

            else 
            {
                try
                {
                    var Elbow = Doc.Create.NewElbowFitting(conectors[0], conectors[1]);
                    family.Add(Elbow.ToDSType(true));
                }
                catch (Exception e)
                { throw new ArgumentException(e.Message); }

            }

            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();

            Doc.Regenerate();

            return family;
        }
        [NodeCategory("Create")]
        public static List<string> CreateTransition([DefaultArgumentAttribute("null")] Document doc, Connector connectors1, Connector connectors2) 
        {
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var Value = new List<string>();

            try 
            {
                using (Transaction tx = new Transaction(Doc, "Create Transition"))
                {
                    tx.Start();

                    Autodesk.Revit.DB.FamilyInstance transition = Doc.Create.NewTransitionFitting(connectors1, connectors2);

                    Value.Add("Executed");
                    tx.Commit();
                }
            }
            catch(Exception e)
            {
                Value.Add("None");
            }

            return Value;
        }
    }
}
