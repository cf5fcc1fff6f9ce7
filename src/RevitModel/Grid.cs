/*
 * Changes how grid and level datums appear in a single view. It switches both ends' extents
 * between view-specific and model, shows or hides the bubbles at each end, and reads a grid's
 * view-specific curves. Each changing method casts the given Dynamo elements to Revit DatumPlane
 * and works inside a Dynamo-managed transaction on the view's document. It then commits and
 * force-closes that transaction before returning a status string.
 */
using System.Collections.Generic;
using System.Linq;
using DG = Autodesk.DesignScript.Geometry;
using Rdb = Autodesk.Revit.DB;
using Rvt = Revit.Elements;

using RevitServices.Transactions;
using Revit.GeometryConversion;

namespace RevitModel
{
    public static class Grid
    {
        public static string Convert3DTo2D(Rvt.Views.View view, List<Rvt.Element> GridorLevel)
        {
            Rdb.View viewR = view.InternalElement as Rdb.View;
            Rdb.Document doc = viewR.Document;
            TransactionManager.Instance.EnsureInTransaction(doc);
            // The list is cast in full before the loop, so an element that is not a DatumPlane
            // throws InvalidCastException before any datum is changed.
            List<Rdb.DatumPlane> datums = GridorLevel.Select(x => x.InternalElement).Cast<Rdb.DatumPlane>().ToList();
            foreach (Rdb.DatumPlane Datum in datums)
            {
                // Both End0 and End1 are set to ViewSpecific, so in this view the datum's extents
                // stop following its model extents.
                Datum.SetDatumExtentType(Rdb.DatumEnds.End0, viewR, Rdb.DatumExtentType.ViewSpecific);
                Datum.SetDatumExtentType(Rdb.DatumEnds.End1, viewR, Rdb.DatumExtentType.ViewSpecific);
            }
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();
            return "Execute";
        }
        public static string Convert2DTo3D(Rvt.Views.View view, List<Rvt.Element> GridorLevel)
        {
            Rdb.View viewR = view.InternalElement as Rdb.View;
            Rdb.Document doc = viewR.Document;
            TransactionManager.Instance.EnsureInTransaction(doc);
            List<Rdb.DatumPlane> datums = GridorLevel.Select(x => x.InternalElement).Cast<Rdb.DatumPlane>().ToList();
            foreach (Rdb.DatumPlane Datum in datums)
            {
                // The Model extent type puts both ends back in line with the datum's 3D extents
                // for this view.
                Datum.SetDatumExtentType(Rdb.DatumEnds.End0, viewR, Rdb.DatumExtentType.Model);
                Datum.SetDatumExtentType(Rdb.DatumEnds.End1, viewR, Rdb.DatumExtentType.Model);
            }
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();
            return "Execute";
        }
        public static string Bubble(string BubbleType, List<Rvt.Element> Grid, Rvt.Views.View view)
        {
            Rdb.View viewR = view.InternalElement as Rdb.View;
            List<Rdb.DatumPlane> GridR = Grid.Select(x => x.InternalElement).Cast<Rdb.DatumPlane>().ToList();
            Rdb.Document doc = viewR.Document;
            TransactionManager.Instance.EnsureInTransaction(doc);
            // respond stays the string "null" when BubbleType matches none of the codes or the
            // list is empty, because it is set only inside a loop.
            var respond = "null";
            // The codes are "-1" to show End0 only, "0" to show End1 only, "1" to show both and
            // "2" to hide both; at most one of these blocks runs.
            if (BubbleType == "-1")
            {
                foreach (var Datum in GridR)
                {
                    Datum.ShowBubbleInView(Rdb.DatumEnds.End0, viewR);
                    Datum.HideBubbleInView(Rdb.DatumEnds.End1, viewR);
                    respond = "Execute";
                }
            }
            if (BubbleType == "0")
            {
                foreach (var Datum in GridR)
                {
                    Datum.ShowBubbleInView(Rdb.DatumEnds.End1, viewR);
                    Datum.HideBubbleInView(Rdb.DatumEnds.End0, viewR);
                    respond = "Execute";
                }
            }
            if (BubbleType == "1")
            {
                foreach (var Datum in GridR)
                {
                    Datum.ShowBubbleInView(Rdb.DatumEnds.End0, viewR);
                    Datum.ShowBubbleInView(Rdb.DatumEnds.End1, viewR);
                    respond = "Execute";
                }
            }
            if (BubbleType == "2")
            {
                foreach (var Datum in GridR)
                {
                    Datum.HideBubbleInView(Rdb.DatumEnds.End0, viewR);
                    Datum.HideBubbleInView(Rdb.DatumEnds.End1, viewR);
                    respond = "Execute";
                }
            }
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();
            return respond;
        }
        public static IEnumerable<DG.Curve> Curve(Rvt.Element grid, Rvt.Element view)
        {
            Rdb.View viewR = view.InternalElement as Rdb.View;
            Rdb.Grid gridR = grid.InternalElement as Rdb.Grid;
            // Curves are taken with ViewSpecific extents in the given view and converted to Dynamo
            // curves; the as casts give null for the wrong kind of element, and the call then
            // throws.
            IList<Rdb.Curve> curves = gridR.GetCurvesInView(Rdb.DatumExtentType.ViewSpecific, viewR);
            return curves.Select(x => x.ToProtoType());
        }
    }
}
