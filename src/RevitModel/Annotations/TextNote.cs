/*
 * Provides Dynamo nodes that read and edit Revit text notes. They query a note's direction
 * vectors, anchor point, text, rotation angle, leaders and rotated outline, and they rotate, copy,
 * retext or add leaders to a note. Angle turns the note's base and up directions into a 0–360
 * degree rotation, and OutLine and Copy build on it and on Rotate. Edits run in the current
 * document through the shared TransactionManager. OutLine and Copy close and reopen the
 * transaction part way through, so later reads see the edits already made, and the nodes that
 * catch exceptions return null instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Dynamo.Graph.Nodes;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Document = Autodesk.Revit.DB.Document;
using Curve = Autodesk.Revit.DB.Curve;
using Line = Autodesk.Revit.DB.Line;
using View = Autodesk.Revit.DB.View;
using Rectangle = Autodesk.DesignScript.Geometry.Rectangle;
using Point = Autodesk.DesignScript.Geometry.Point;
using Element = Revit.Elements.Element;

namespace RevitModel
{
    public static class TextNote
    {
        /// <summary>
        /// Returns the note's footprint as a rectangle turned to match the note. Turning the note
        /// by 180 - angle lines it up with the axes, upside down, so the owner view's bounding box
        /// lines up with the text. The rectangle built from that box is then rotated by angle about
        /// the box center, and the note is turned back by angle - 180, a net rotation of zero. For
        /// angle 90, the note turns 90 further, is measured, then turns -90.
        /// </summary>
        [NodeName("OutLine")]
        [NodeCategory("Query")]
        public static Autodesk.DesignScript.Geometry.Geometry OutLine(Revit.Elements.Element textnote)
        {
            Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;
            double angle = Angle(textnote);
            Autodesk.Revit.DB.TextNote note = (Autodesk.Revit.DB.TextNote)textnote.InternalElement;
            TransactionManager.Instance.EnsureInTransaction(doc);
            if (note is null)
            {
                throw new System.ArgumentNullException(nameof(textnote));
            }
            Revit.Elements.Element txtnote = textnote.Rotate(180 - angle);
            // Committing here lets the bounding box read below reflect the rotation just applied.
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();
            TransactionManager.Instance.EnsureInTransaction(doc);
            Autodesk.Revit.DB.ElementId viewId = txtnote.InternalElement.OwnerViewId;
            View ownerView = (View)doc.GetElement(viewId);
            BoundingBoxXYZ box = txtnote.InternalElement.get_BoundingBox(ownerView);
            XYZ center = (box.Min + box.Max) / 2;
            // Only the X and Y of the box are used, so all four corners sit at z = 0.
            Point point1 = GeometryPrimitiveConverter.ToPoint(new XYZ(box.Min.X, box.Min.Y, 0), true);
            Point point2 = GeometryPrimitiveConverter.ToPoint(new XYZ(box.Max.X, box.Min.Y, 0), true);
            Point point3 = GeometryPrimitiveConverter.ToPoint(new XYZ(box.Max.X, box.Max.Y, 0), true);
            Point point4 = GeometryPrimitiveConverter.ToPoint(new XYZ(box.Min.X, box.Max.Y, 0), true);
            Rectangle rectangle = Rectangle.ByCornerPoints(new List<Point>() { point1, point2, point3, point4 }) as Rectangle;
            var rotatedRect = (Autodesk.DesignScript.Geometry.Geometry)(rectangle.Rotate(GeometryPrimitiveConverter.ToPoint(center, true), Vector.ZAxis(), angle));
            // Undoes the turn made above; Rotate only marks the task done, so the close below is
            // what commits it.
            Rotate(txtnote, angle - 180);
            TransactionManager.Instance.TransactionTaskDone();
            TransactionManager.Instance.ForceCloseTransaction();
            return rotatedRect;
        }

        /// <summary>
        /// Returns the note's up direction as a Point whose coordinates are the vector's
        /// components.
        /// </summary>
        public static Point UpDirection(Revit.Elements.Element textnote)
        {
            Autodesk.Revit.DB.TextNote t = textnote.InternalElement as Autodesk.Revit.DB.TextNote;
            return t.UpDirection.ToPoint();
        }
        
        /// <summary>
        /// Returns the note's base (reading) direction as a Point whose coordinates are the
        /// vector's components.
        /// </summary>
        public static Point BaseDirection(Revit.Elements.Element textnote)
        {
            Autodesk.Revit.DB.TextNote t = textnote.InternalElement as Autodesk.Revit.DB.TextNote;
            return t.BaseDirection.ToPoint();
        }
        
        /// <summary>
        /// Returns the note's anchor point in model coordinates.
        /// </summary>
        public static Point Coord(Revit.Elements.Element textnote)
        {
            Autodesk.Revit.DB.TextNote t = textnote.InternalElement as Autodesk.Revit.DB.TextNote;
            return t.Coord.ToPoint();
        }

        public static String Text(Revit.Elements.Element textnote)
        {
            Autodesk.Revit.DB.TextNote t = textnote.InternalElement as Autodesk.Revit.DB.TextNote;
            return t.Text;
        }
        
        /// <summary>
        /// Gives the note's rotation in degrees, counterclockwise from upright. The unsigned angle
        /// between world Y and the up direction (0 to 180) is kept in the first three sign patterns
        /// and mirrored to 360 - angle in the fourth and fifth. For example, a note turned a
        /// quarter turn clockwise has base (0,-1,0) and up (1,0,0), so the angle is 90, the fourth
        /// test matches, and 270 is returned.
        /// </summary>
        public static double Angle(Revit.Elements.Element textnote, bool round = false)
        {
            Point pt_up = UpDirection(textnote);
            Vector vec_up = Vector.ByCoordinates(0, 1, 0);
            double angle = vec_up.AngleWithVector(Vector.ByCoordinates(pt_up.X, pt_up.Y, pt_up.Z));
            Autodesk.Revit.DB.TextNote t = textnote.InternalElement as Autodesk.Revit.DB.TextNote;
            double t_xBaseDirection = t.BaseDirection.X;
            double t_yBaseDirection = t.BaseDirection.Y;
            double t_xUpDirection = t.UpDirection.X;
            double t_yUpDirection = t.UpDirection.Y;
            // Each test checks the signs of the base and up components. A zero component passes
            // both <= and >=, so an axis-aligned note can match several tests and the first match
            // wins; an upright note with base (1,0,0) and up (0,1,0) lands in the second test with
            // angle 0.
            if (t_xBaseDirection <= 0 && t_yBaseDirection >= 0 && t_xUpDirection >= 0 && t_yUpDirection >= 0)
            {
                return round ? Math.Round(angle): angle;
            }
            else if(t_xBaseDirection >= 0 && t_yBaseDirection >= 0 && t_xUpDirection <= 0 && t_yUpDirection >= 0)
            {
                return round ? Math.Round(angle) : angle;
            }
            else if(t_xBaseDirection <= 0 && t_yBaseDirection >= 0 && t_xUpDirection <= 0 && t_yUpDirection <= 0)
            {
                return round ? Math.Round(angle) : angle;
            }
            else if(t_xBaseDirection <= 0 && t_yBaseDirection <= 0 && t_xUpDirection >= 0 && t_yUpDirection <= 0)
            {
                return round ? Math.Round(360 - angle) : 360 - angle;
            }
            else if (t_xBaseDirection >= 0 && t_yBaseDirection <= 0 && t_xUpDirection >= 0 && t_yUpDirection >= 0)
            {
                return round ? Math.Round(360 - angle) : 360 - angle;
            }
            else
            {
                // Sign patterns not matched above return the unsigned angle as is, without
                // applying round.
                return angle;
            }
        }
        
        /// <summary>
        /// Rotates the note in place by angle degrees about a vertical axis through its
        /// bounding-box center, converting degrees to radians first (90 becomes about 1.5708). The
        /// task is marked done but not force-closed, so callers that need the result committed, as
        /// OutLine does, close the transaction themselves. A null angle makes the cast to double
        /// throw.
        /// </summary>
        public static Revit.Elements.Element Rotate(this Revit.Elements.Element textnote, double? angle)
        {
            Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;
            Autodesk.Revit.DB.TextNote note = (Autodesk.Revit.DB.TextNote)textnote.InternalElement;
            TransactionManager.Instance.EnsureInTransaction(doc);
            if (note is null)
            {
                throw new System.ArgumentNullException(nameof(textnote));
            }
            // The box is first requested without a view; if none comes back, the owner view's box
            // is used instead.
            BoundingBoxXYZ bb = note.get_BoundingBox(null);
            if (bb is null)
            {
                ElementId viewId = note.OwnerViewId;
                View ownerView = (View)doc.GetElement(viewId);
                bb = textnote.InternalElement.get_BoundingBox(ownerView);
            }
            XYZ center = (bb.Min + bb.Max) / 2;
            // Any nonzero Z offset gives the same vertical axis; the line only needs some length
            // so it can be created.
            XYZ center2 = new XYZ (center.X, center.Y, center.Z + 200);
            Line axis = Autodesk.Revit.DB.Line.CreateBound(center, center2);
            double? radians = angle * Math.PI / 180;
            ElementTransformUtils.RotateElement(doc, note.Id, axis, (double)radians);
            TransactionManager.Instance.TransactionTaskDone();
            return textnote;
        }
        
        /// <summary>
        /// Creates a new text note in view with the source's text, type and alignments at the
        /// source's anchor point, then matches its rotation and, when copyleader is true, its
        /// leaders. Returns the wrapped copy, or null if any step throws, in which case the current
        /// task is only marked done.
        /// </summary>
        public static Revit.Elements.Element Copy(Revit.Elements.Element textnote, Revit.Elements.Element view, bool copyleader = false)
        {
            View targetView = view.InternalElement as View;
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            try
            {
                Autodesk.Revit.DB.TextNote TextNote = textnote.InternalElement as Autodesk.Revit.DB.TextNote;
                XYZ coord = TextNote.Coord;
                TextNoteOptions options = new TextNoteOptions();
                options.TypeId = TextNote.GetTypeId();
                options.HorizontalAlignment = TextNote.HorizontalAlignment;
                options.VerticalAlignment = TextNote.VerticalAlignment;
                string str = TextNote.Text;
                TransactionManager.Instance.EnsureInTransaction(doc);
                Autodesk.Revit.DB.TextNote copy = Autodesk.Revit.DB.TextNote.Create(doc, targetView.Id, coord, str, options);
                // Committing the creation lets the copy report a bounding box below.
                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();
                TransactionManager.Instance.EnsureInTransaction(doc);
                BoundingBoxXYZ bb = copy.get_BoundingBox(null);
                if (bb is null)
                {
                    ElementId viewId = copy.OwnerViewId;
                    targetView = (View)doc.GetElement(viewId);
                    bb = copy.get_BoundingBox(targetView);
                }
                XYZ center = (bb.Min + bb.Max) / 2;
                XYZ center2 = new XYZ(center.X, center.Y, center.Z + 200);
                Line axis = Autodesk.Revit.DB.Line.CreateBound(center, center2);
                // The copy is created unrotated, so turning it by the source's Angle reproduces
                // the source's orientation; 270 degrees becomes 3π/2 radians.
                double angle = Angle(textnote);
                ElementTransformUtils.RotateElement(doc, copy.Id, axis, angle * Math.PI/180);
                // Rotating about the box center moves the anchor, so the source's Coord is put
                // back afterwards.
                copy.Coord = TextNote.Coord;
                TransactionManager.Instance.TransactionTaskDone();
                if (copyleader)
                {
                    IList<Autodesk.Revit.DB.Leader> leaders = TextNote.GetLeaders();
                    foreach (Autodesk.Revit.DB.Leader leader in leaders)
                    {
                        XYZ anchor = leader.Anchor;
                        XYZ elbow = leader.Elbow;
                        XYZ end = leader.End;
                        string shape = leader.LeaderShape.ToString();
                        // Kinked leaders are recreated as straight ones, arc leaders as arcs, and
                        // other shapes are skipped; only End and Elbow are copied, End first.
                        if (shape == "Straight" || shape == "Kinked" )
                        {
                            var lType = TextNoteLeaderTypes.TNLT_STRAIGHT_L;
                            TransactionManager.Instance.EnsureInTransaction(doc);
                            Autodesk.Revit.DB.Leader newLeader = copy.AddLeader(lType);
                            newLeader.End = new XYZ(end.X, end.Y, end.Z);
                            newLeader.Elbow = new XYZ(elbow.X, elbow.Y, elbow.Z);
                            TransactionManager.Instance.TransactionTaskDone();
                        }
                        if (shape == "Arc")
                        {
                            var lType = TextNoteLeaderTypes.TNLT_ARC_L;
                            TransactionManager.Instance.EnsureInTransaction(doc);
                            Autodesk.Revit.DB.Leader newLeader = copy.AddLeader(lType);
                            newLeader.End = new XYZ(end.X, end.Y, end.Z);
                            newLeader.Elbow = new XYZ(elbow.X, elbow.Y, elbow.Z);
                            TransactionManager.Instance.TransactionTaskDone();
                        }
                    }
                }
                return copy.ToDSType(true);
                
            }
            catch (Exception e)
            {
                TransactionManager.Instance.TransactionTaskDone();
                return null;
            }
        }
        
        /// <summary>
        /// Replaces the note's text inside a transaction and returns the note wrapped again as a
        /// Dynamo element; the task is marked done, but the transaction is not force-closed.
        /// </summary>
        public static Revit.Elements.Element SetText(Revit.Elements.Element Textnote, string Value)
        {
            Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;
            Autodesk.Revit.DB.TextNote textnote = Textnote.InternalElement as Autodesk.Revit.DB.TextNote;
            TransactionManager.Instance.EnsureInTransaction(doc);
            textnote.Text = Value;
            TransactionManager.Instance.TransactionTaskDone();
            return textnote.ToDSType(true);
        }

        /// <summary>
        /// Returns four parallel sequences with one item per leader, in GetLeaders order, so index
        /// i in each one describes the same leader. A note without leaders yields null rather than
        /// empty lists.
        /// </summary>
        [MultiReturn(new[] { "Anchor", "Elbow", "End", "LeaderShape"})]
        public static IDictionary Leaders(Revit.Elements.Element TextNote)
        {
            Autodesk.Revit.DB.TextNote TNote = TextNote.InternalElement as Autodesk.Revit.DB.TextNote;
            IList<Autodesk.Revit.DB.Leader> ldrs = TNote.GetLeaders();
            if (ldrs.Any())
            {
                return new Dictionary<string, object>
                {
                    { "Anchor",      ldrs.Select(x => x.Anchor.ToPoint(true)) },
                    { "Elbow",      ldrs.Select(x => x.Elbow.ToPoint(true)) },
                    { "End",      ldrs.Select(x => x.End.ToPoint(true)) },
                    { "LeaderShape",      ldrs.Select(x => x.LeaderShape.ToString()) },
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds one straight leader with the given elbow and end, converted from Dynamo points, and
        /// commits it. On any exception it closes the transaction and returns null. End is set
        /// before Elbow, the same order Copy uses.
        /// </summary>
        public static Revit.Elements.Element CreateLeaderStraight(Revit.Elements.Element Textnote, Point Elbow, Point End)
        {
            XYZ elbow = Elbow.ToXyz(true);
            XYZ end = End.ToXyz(true);
            Autodesk.Revit.DB.TextNote TNote = Textnote.InternalElement as Autodesk.Revit.DB.TextNote;
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            try
            {
                var lType = TextNoteLeaderTypes.TNLT_STRAIGHT_L;
                TransactionManager.Instance.EnsureInTransaction(doc);
                Autodesk.Revit.DB.Leader newLeader = TNote.AddLeader(lType);
                newLeader.End = new XYZ(end.X, end.Y, end.Z);
                newLeader.Elbow = new XYZ(elbow.X, elbow.Y, elbow.Z);
                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();
                return TNote.ToDSType(true);
            }
            catch (Exception e)
            {
                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();
                return null;
            }
        }
        
        /// <summary>
        /// Follows the same steps as CreateLeaderStraight, but the leader it adds is arc-shaped.
        /// </summary>
        public static Revit.Elements.Element CreateLeaderArc(Revit.Elements.Element Textnote, Point Elbow, Point End)
        {
            XYZ elbow = Elbow.ToXyz(true);
            XYZ end = End.ToXyz(true);
            Autodesk.Revit.DB.TextNote TNote = Textnote.InternalElement as Autodesk.Revit.DB.TextNote;
            Document doc = DocumentManager.Instance.CurrentDBDocument;
            try
            {
                var lType = TextNoteLeaderTypes.TNLT_ARC_L;
                TransactionManager.Instance.EnsureInTransaction(doc);
                Autodesk.Revit.DB.Leader newLeader = TNote.AddLeader(lType);
                newLeader.End = new XYZ(end.X, end.Y, end.Z);
                newLeader.Elbow = new XYZ(elbow.X, elbow.Y, elbow.Z);
                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();
                return TNote.ToDSType(true);
            }
            catch (Exception e)
            {
                TransactionManager.Instance.TransactionTaskDone();
                TransactionManager.Instance.ForceCloseTransaction();
                return null;
            }
        }
    }
}
