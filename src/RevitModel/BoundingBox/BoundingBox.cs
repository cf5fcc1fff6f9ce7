/*
 * Static helpers for Dynamo bounding boxes, mostly working by converting a box to a Revit
 * BoundingBoxXYZ, doing the arithmetic there and converting back. Some methods only compute
 * geometry: corners, intersection, scaling, center, extents and overlap. ElementInside queries the
 * active Revit document, and the box overload of MakeModelCurve writes to it. That overload opens
 * a transaction and sends each of the twelve edges to the point overload, which builds a Line and
 * passes it to the curve overload, which asks NewPlanePassLine for a sketch plane holding the
 * curve. IsOverlap uses BoundingBoxInModelCoordinate to bring both boxes into one axis-aligned
 * frame before comparing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit.Elements;
using Revit.GeometryConversion;
using RevitServices.Persistence;
using Element = Revit.Elements.Element;
using ModelCurve = Autodesk.Revit.DB.ModelCurve;
using SketchPlane = Autodesk.Revit.DB.SketchPlane;



namespace RevitModel
{
	public static class BoundingBox
	{
		
		/// <summary>
		/// Get bottom corners of the BoundingBox
		/// </summary>
		/// <param name="boundingBox"></param>
		/// <returns></returns>
		public static IEnumerable<Autodesk.DesignScript.Geometry.Point> Corners(


		Autodesk.DesignScript.Geometry.BoundingBox boundingBox)
		{

			// Min and Max are read straight from the converted box and its Transform is not
			// applied, so the corners are in the box's own coordinates.
			var b = boundingBox.ToRevitType();
			var lowerZ = b.Min.Z;

			// Seen from above, the corners run counterclockwise: (minX,minY), (maxX,minY),
			// (maxX,maxY), (minX,maxY), all at the bottom Z.
			var corners = new[]
			{
				new XYZ(b.Min.X, b.Min.Y, lowerZ),
				new XYZ(b.Max.X, b.Min.Y, lowerZ),
				new XYZ(b.Max.X, b.Max.Y, lowerZ),
				new XYZ(b.Min.X, b.Max.Y, lowerZ)
			};

			// Select is deferred, so the points are converted each time the result is enumerated.
			return corners.Select(x => x.ToPoint());

		}
		public static IEnumerable<Revit.Elements.Element> ElementInside(Autodesk.DesignScript.Geometry.BoundingBox boundingBox)
		{
			
			var doc = DocumentManager.Instance.CurrentDBDocument;
			var boundingBoxXYZ = boundingBox.ToRevitType();
			var outline = new Outline(boundingBoxXYZ.Min, boundingBoxXYZ.Max);
			// BoundingBoxIntersectsFilter passes any element whose own bounding box intersects the
			// outline, so elements that are only partly inside the box are returned too.
			var bbox_filter = new BoundingBoxIntersectsFilter(outline);
			var collector = new FilteredElementCollector(doc).WherePasses(bbox_filter);
			// The wrapping for Dynamo runs lazily, when the caller enumerates the result.
			return collector.Select(x => x.ToDSType(true));
			
		}
		public static Autodesk.DesignScript.Geometry.BoundingBox GetCrossingBox(
		Autodesk.DesignScript.Geometry.BoundingBox boundingBox1, Autodesk.DesignScript.Geometry.BoundingBox boundingBox2)
		{
			{
				if (boundingBox1 == null) throw new ArgumentNullException(nameof(boundingBox1));
				if (boundingBox2 == null) throw new ArgumentNullException(nameof(boundingBox2));

				var min1Point = boundingBox1.MinPoint;
				var max1Point = boundingBox1.MaxPoint;
				var min2Point = boundingBox2.MinPoint;
				var max2Point = boundingBox2.MaxPoint;

				// On each axis the intersection runs from the larger of the two minimums to the
				// smaller of the two maximums; for example, X ranges 0..10 and 5..20 give 5..10.
				var maxMinX = Math.Max(min1Point.X, min2Point.X);
				var maxMinY = Math.Max(min1Point.Y, min2Point.Y);
				var maxMinZ = Math.Max(min1Point.Z, min2Point.Z);

				var minMaxX = Math.Min(max1Point.X, max2Point.X);
				var minMaxY = Math.Min(max1Point.Y, max2Point.Y);
				var minMaxZ = Math.Min(max1Point.Z, max2Point.Z);
				// An axis whose lower bound passes its upper bound means the boxes are disjoint,
				// so null is returned. Equal bounds, where the boxes only touch, still give a flat
				// box of zero thickness.
				if (maxMinX > minMaxX || maxMinY > minMaxY || maxMinZ > minMaxZ)
					return null;

				var crossBoundingBoxXyz =
				new Autodesk.Revit.DB.BoundingBoxXYZ()
				{
					Min = new XYZ(maxMinX, maxMinY, maxMinZ),
					Max = new XYZ(minMaxX, minMaxY, minMaxZ)
				};

				return crossBoundingBoxXyz.ToProtoType();
			}
		}

		/// <summary>
		/// Draws the twelve edges of the box as model curves in the current document and returns
		/// the created curves wrapped for Dynamo.
		/// </summary>
		public static List<Revit.Elements.Element> MakeModelCurve(Autodesk.DesignScript.Geometry.BoundingBox boundingBox)
		{
			List<Revit.Elements.Element> a = new List<Revit.Elements.Element>();
			XYZ min = boundingBox.MinPoint.ToXyz();
			XYZ max = boundingBox.MaxPoint.ToXyz();

			var doc = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
			// Any open transaction is closed first, and EnsureInTransaction opens one for the work
			// below, because creating sketch planes and model curves changes the document.
			RevitServices.Transactions.TransactionManager.Instance.ForceCloseTransaction();
			RevitServices.Transactions.TransactionManager.Instance.EnsureInTransaction(doc);
			// Each pair is one edge: four on the bottom face at min.Z, four on the top face at
			// max.Z, and four vertical edges joining them.
			XYZ[][] points = new XYZ[][]
				{ 	//bottom face
					new XYZ[]{new XYZ(min.X, min.Y, min.Z),new XYZ(max.X, min.Y, min.Z)},
					new XYZ[]{new XYZ(max.X, max.Y, min.Z),new XYZ(max.X, min.Y, min.Z)},
					new XYZ[]{new XYZ(max.X, max.Y, min.Z),new XYZ(min.X, max.Y, min.Z)},
					new XYZ[]{new XYZ(min.X, min.Y, min.Z),new XYZ(min.X, max.Y, min.Z)},
					
					//top face
					new XYZ[]{new XYZ(min.X,min.Y,max.Z), new XYZ(max.X,min.Y,max.Z)},
					new XYZ[]{new XYZ(max.X,max.Y,max.Z), new XYZ(max.X,min.Y,max.Z)},
					new XYZ[]{new XYZ(max.X,max.Y,max.Z), new XYZ(min.X,max.Y,max.Z)},
					new XYZ[]{new XYZ(min.X,min.Y,max.Z), new XYZ(min.X,max.Y,max.Z)},
					
					//vertical edges
					new XYZ[]{new XYZ(min.X,min.Y,min.Z), new XYZ(min.X,min.Y,max.Z)},
					new XYZ[]{new XYZ(max.X,min.Y,min.Z), new XYZ(max.X,min.Y,max.Z)},
					new XYZ[]{new XYZ(max.X,max.Y,min.Z), new XYZ(max.X,max.Y,max.Z)},
					new XYZ[]{new XYZ(min.X,max.Y,min.Z), new XYZ(min.X,max.Y,max.Z)},
				};
			foreach (var pt in points)
			{
				ModelCurve c = MakeModelCurve(pt[0], pt[1]);
				// An edge whose creation raised a Revit ArgumentException comes back null and is
				// left out, so the list can hold fewer than twelve elements.
				if (c != null)
				a.Add(c.ToDSType(true));
			}
			// Ends the transaction task begun above; it has to run after every curve has been
			// created.
			RevitServices.Transactions.TransactionManager.Instance.TransactionTaskDone();
			return a;
		}

		/// <summary>
		/// Builds a bounded line between the two points and hands it to the curve overload.
		/// </summary>
		internal static ModelCurve MakeModelCurve(XYZ point1, XYZ point2)
		{
			Curve c = Line.CreateBound(point1, point2);
			return MakeModelCurve(c);
		}

		internal static ModelCurve MakeModelCurve(Curve curve)
		{
			var doc = DocumentManager.Instance.CurrentDBDocument;
			// Revit requires a model curve to lie in its sketch plane, so a new sketch plane is
			// made for each curve from the plane chosen by NewPlanePassLine.
			SketchPlane plane = SketchPlane.Create(doc, NewPlanePassLine(curve));

			try
			{
				return doc.Create.NewModelCurve(curve, plane);
			}
			catch (Autodesk.Revit.Exceptions.ArgumentException)
			{
				// A rejected curve yields null so the caller can skip it.
				return null;
			}
		}



		/// <summary>
		/// Picks a plane that contains both end points of the curve, comparing coordinates within a
		/// 1E-8 tolerance. If the X values match, the plane normal to X through the start point
		/// holds both ends; the same check follows for Y and then Z. Otherwise the plane through
		/// both ends and the origin is used. A box edge always has two matching coordinates: an
		/// edge along X has equal Y and gets the plane normal to Y, while edges along Y or Z have
		/// equal X and get the plane normal to X.
		/// </summary>
		internal static Plane NewPlanePassLine(Autodesk.Revit.DB.Curve curve)
		{
			var tolerance = 1E-8;
			var xyz = curve.GetEndPoint(0);
			var xyz1 = curve.GetEndPoint(1);

			if (Math.Abs(xyz.X - xyz1.X) < tolerance)
				//same layerer => yz-Plane 
				return Plane.CreateByNormalAndOrigin(XYZ.BasisX, xyz);
			if (Math.Abs(xyz.Y - xyz1.Y) < tolerance)
				//same row => xz-Plane
				return Plane.CreateByNormalAndOrigin(XYZ.BasisY, xyz);
			if (Math.Abs(xyz.Z - xyz1.Z) < tolerance)
				return Plane.CreateByNormalAndOrigin(XYZ.BasisZ, xyz);
			else
				return Plane.CreateByThreePoints(xyz, xyz1, XYZ.Zero);
		}



		public static Autodesk.DesignScript.Geometry.Point Center(this Autodesk.DesignScript.Geometry.BoundingBox boundingBox)
		{
			if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));
			{
				// The center is the average of the two corners; for example, Min (0,0,0) and Max
				// (4,2,6) give (2,1,3).
				var centerXyz = (boundingBox.MaxPoint.ToXyz() + boundingBox.MinPoint.ToXyz()) / 2;

				return centerXyz.ToPoint();
			}
		}

		/// <summary>
		/// Returns the extent along X as Max minus Min; Width and Height below give the Y and Z
		/// extents the same way.
		/// </summary>
		public static double Length(this Autodesk.DesignScript.Geometry.BoundingBox boundingBox)
		{
			if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));
			{
				return boundingBox.MaxPoint.X - boundingBox.MinPoint.X;
			}
		}

		public static double Width(this Autodesk.DesignScript.Geometry.BoundingBox boundingBox)
		{
			if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));
			{
				return boundingBox.MaxPoint.Y - boundingBox.MinPoint.Y;
			}
		}

		public static double Height(this Autodesk.DesignScript.Geometry.BoundingBox boundingBox)
		{
			if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));
			{
				return boundingBox.MaxPoint.Z - boundingBox.MinPoint.Z;
			}
		}

		/// <summary>
		/// Converts the box to Revit, scales it about its center and converts it back.
		/// </summary>
		public static Autodesk.DesignScript.Geometry.BoundingBox Scale(Autodesk.DesignScript.Geometry.BoundingBox boundingBox , double scale )
		{
			
			var boundingbox = boundingBox.ToRevitType();
			var newRevitBoundingBox = ScaleBoundingBox(boundingbox,scale);
			return newRevitBoundingBox.ToProtoType();
		}

		internal static BoundingBoxXYZ ScaleBoundingBox(BoundingBoxXYZ boundingBox , double s )
		{
			XYZ xyz = boundingBox.Min;
			XYZ xyz2 = boundingBox.Max;
			XYZ xyz3 = (xyz + xyz2) / 2.0;

			// The new box starts with the default Transform, and the input's Transform is not
			// copied.
			BoundingBoxXYZ bbox = new BoundingBoxXYZ();
			// Each corner moves away from the center by factor s. For example, Min (0,0,0), Max
			// (10,10,10) and s = 2 give center (5,5,5), Min 5 + (-5)*2 = -5 and Max 15; an s below
			// 1 shrinks the box.
			bbox.Min = xyz3 + (xyz - xyz3) * s;
			bbox.Max = xyz3 + (xyz2 - xyz3) * s;
			return bbox;
		}
		public static bool IsOverlap(Autodesk.DesignScript.Geometry.BoundingBox bounndingbox1 , Autodesk.DesignScript.Geometry.BoundingBox bounndingbox2)
		{
			BoundingBoxXYZ box1 = bounndingbox1.ToRevitType();
			BoundingBoxXYZ box2 = bounndingbox2.ToRevitType();
			// A null or disabled box never counts as overlapping.
			if (box1 != null && box1.Enabled && box2 != null && box2.Enabled)
			{
				
				// Both boxes are first mapped into model coordinates so that their axis-aligned
				// extents can be compared directly.
				BoundingBoxXYZ bb1 = BoundingBoxInModelCoordinate(box1);
				BoundingBoxXYZ bb2 = BoundingBoxInModelCoordinate(box2);
				if (bb1 == null || bb2 == null) return false;
				// This is a closed-interval test on each axis: boxes that only share a face, edge
				// or corner count as overlapping because the comparisons use >= and <=.
				return (bb1.Max.X >= bb2.Min.X) && (bb1.Min.X <= bb2.Max.X) &&
					(bb1.Max.Y >= bb2.Min.Y) && (bb1.Min.Y <= bb2.Max.Y) &&
					(bb1.Max.Z >= bb2.Min.Z) && (bb1.Min.Z <= bb2.Max.Z);
			}
			return false;
		}

		/// <summary>
		/// Returns the axis-aligned box in model coordinates that encloses the input once its
		/// Transform is applied; the result has the default Transform.
		/// </summary>
		internal static BoundingBoxXYZ BoundingBoxInModelCoordinate(BoundingBoxXYZ bbox)
		{
			if (bbox == null) return null;

			double[] xs = new double[] { bbox.Min.X, bbox.Max.X };
			double[] ys = new double[] { bbox.Min.Y, bbox.Max.Y };
			double[] zs = new double[] { bbox.Min.Z, bbox.Max.Z };

			// Minimum tracking starts at the largest double and maximum tracking at the most
			// negative double, so the first transformed corner sets all six values.
			const double df = double.MaxValue;
			const double db = double.MinValue;

			double X = df, Y = df, Z = df;
			double XX = db, YY = db, ZZ = db;

			XYZ p;

			// The three nested loops visit all eight corners. With a rotated Transform the
			// enclosing box can be larger than the original one.
			for (int ix = 0; ix < 2; ++ix)
			{
				for (int iy = 0; iy < 2; ++iy)
				{
					for (int iz = 0; iz < 2; ++iz)
					{
						p = bbox.Transform.OfPoint(
						  new XYZ(xs[ix], ys[iy], zs[iz]));

						X = Math.Min(X, p.X);
						Y = Math.Min(Y, p.Y);
						Z = Math.Min(Z, p.Z);
						XX = Math.Max(XX, p.X);
						YY = Math.Max(YY, p.Y);
						ZZ = Math.Max(ZZ, p.Z);
					}
				}
			}
			BoundingBoxXYZ cbb = new BoundingBoxXYZ();
			cbb.Max = new XYZ(XX, YY, ZZ);
			cbb.Min = new XYZ(X, Y, Z);

			return cbb;
		}
	}

	
}
