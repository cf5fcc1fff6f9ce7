/*
 * Creates MEP fittings between connectors and wraps each new Revit instance as a Dynamo element.
 * The two union methods use the shared Dynamo TransactionManager. CreateTransition opens and
 * commits its own Revit Transaction and reports the outcome as text instead of throwing.
 * CreateUnion starts from two elements and relies on the Connectors helpers to choose the pair and
 * the fitting kind.
 */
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
        /// <summary>
        /// A null doc falls back to the current Dynamo document, which is regenerated inside the
        /// transaction before the union is requested.
        /// </summary>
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
        /// <summary>
        /// Joins the closest connector pair with a union when CheckDirection returns true, and with
        /// an elbow otherwise. A Revit failure is rethrown as ArgumentException with the same
        /// message.
        /// </summary>
        [NodeCategory("Create")]
        public static List<Element> CreateUnion(Element element1 , Element element2)
        {
            var connectors = Connectors.Closest(element1, element2);
            var direction = Connectors.CheckDirection(connectors[0], connectors[1]);

            var fittings = new List<Element>(); 

            var Doc = element1.InternalElement.Document;
            TransactionManager.Instance.EnsureInTransaction(Doc);

            if (direction)
            {
                try
                {
                    var union = Doc.Create.NewUnionFitting(connectors[0], connectors[1]);
                    fittings.Add(union.ToDSType(true));
                }
                catch (Exception e)
                { throw new ArgumentException(e.Message); }
            }

            else 
            {
                try
                {
                    var elbow = Doc.Create.NewElbowFitting(connectors[0], connectors[1]);
                    fittings.Add(elbow.ToDSType(true));
                }
                catch (Exception e)
                { throw new ArgumentException(e.Message); }

            }

            // Ends the task, then force-closes the managed transaction so the regeneration below
            // runs outside it.
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();

            Doc.Regenerate();

            return fittings;
        }
        /// <summary>
        /// Returns a one-item list: "Executed" after the commit, or "None" if anything throws. A
        /// started, uncommitted transaction is rolled back when the using block disposes it.
        /// </summary>
        [NodeCategory("Create")]
        public static List<string> CreateTransition([DefaultArgumentAttribute("null")] Document doc, Connector connectors1, Connector connectors2) 
        {
            var Doc = doc ?? DocumentManager.Instance.CurrentDBDocument;
            var result = new List<string>();

            try 
            {
                using (Transaction tx = new Transaction(Doc, "Create Transition"))
                {
                    tx.Start();

                    Doc.Create.NewTransitionFitting(connectors1, connectors2);

                    result.Add("Executed");
                    tx.Commit();
                }
            }
            catch(Exception e)
            {
                result.Add("None");
            }

            return result;
        }
    }
}
