using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Revit.GeometryConversion;

namespace Geometry
{
    public static class Face
    {
        /// <summary>
        /// Keeps only the faces that are PlanarFace, in input order, and drops the rest. A null
        /// list throws inside the try, so the result is null rather than an empty list.
        /// </summary>
        public static List<PlanarFace> PlanarFaces(List<Autodesk.Revit.DB.Face> faces)
        {
            try
            {
                var planarFaces = new List<PlanarFace>();
                foreach (var face in faces)
                {
                    var planarFace = face as PlanarFace;
                    if (planarFace != null)
                        planarFaces.Add(planarFace);
                }

                return planarFaces;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Determine if a planar face is vertical.
        /// </summary>
        /// <param name="planarFace">the planar face to check if it is vertical</param>
        /// <returns name="IsVertical">True if the face is vertical, False otherwise</returns>
        /// <search>
        /// planar face, vertical
        /// </search> 
        public static bool? IsVertical(this Autodesk.Revit.DB.PlanarFace planarFace)
        {
            try
            {
                // Reads the triangulation vertices. If there are exactly three, the first is
                // repeated so that indexes 0 to 3 exist. Fewer than three, or a null list, throws
                // and the method returns null.
                var vertices = Vertex(planarFace);
                if (vertices.Count == 3)
                    vertices.Add(vertices[0]);

                //Check for vertical (constant x or y, or zero vector in z normal direction)
                var d1 = vertices[0].X;
                var d2 = vertices[1].X;
                var d3 = vertices[2].X;
                var d4 = vertices[3].X;
                var x = IsEqual(d1, d2);
                x = x && IsEqual(d2, d3);
                x = x && IsEqual(d3, d4);
                x = x && IsEqual(d4, d1);

                d1 = vertices[0].Y;
                d2 = vertices[1].Y;
                d3 = vertices[2].Y;
                d4 = vertices[3].Y;
                var y = IsEqual(d1, d2);
                y = y && IsEqual(d2, d3);
                y = y && IsEqual(d3, d4);
                y = y && IsEqual(d4, d1);

                // Any one of these holds for vertical: the four X values agree, the four Y values
                // agree, or the normal has no Z component within tolerance.
                return (x || y || IsEqual(planarFace.FaceNormal.Z, 0));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Determine if a planar face is horizontal.
        /// </summary>
        /// <param name="planarFace">the planar face to check if it is horizontal</param>
        /// <returns name="IsHorizontal">True if the face is horizontal, False otherwise</returns>
        /// <search>
        /// planar face, horizontal
        /// </search> 
        public static bool? IsHorizontal(this Autodesk.Revit.DB.PlanarFace planarFace)
        {
            try
            {
                // Vertices are padded exactly as in IsVertical, so a triangle still yields four
                // values.
                var vertices = Vertex(planarFace);
                if (vertices.Count == 3)
                    vertices.Add(vertices[0]);

                //Check for horizontal (zero vector in z normal direction)
                var d1 = vertices[0].Z;
                var d2 = vertices[1].Z;
                var d3 = vertices[2].Z;
                var d4 = vertices[3].Z;
                // Horizontal means the first four vertices share Z within tolerance. The normal is
                // not consulted.
                var z = IsEqual(d1, d2);
                z = z && IsEqual(d2, d3);
                z = z && IsEqual(d3, d4);
                z = z && IsEqual(d4, d1);

                return z;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// IsEqual method checks whether the inputs are equal. It returns true if the absolute difference 
        /// of the inputs is less than a standard.
        /// </summary>
        /// <param name="d1">(double)</param>
        /// <param name="d2">(double)</param>
        /// <returns name="Boolean">If difference of d1 and d2 is less than 0.00001, return true</returns>
        [IsVisibleInDynamoLibrary(false)]
        public static bool IsEqual(double d1, double d2)
        {
            // The comparison is strict, so a difference exactly equal to PRECISION counts as not
            // equal.
            return Math.Abs(d1 - d2) < List.Number.PRECISION;
        }

        /// <summary>
        /// Get the origin point of a planar face. 
        /// </summary>
        /// <param name="planarFace">the planar face to get the origin point</param>
        /// <returns name="Origin">the origin point</returns>
        /// <search>
        ///  Origin, Planar Face
        /// </search> 
        public static Autodesk.DesignScript.Geometry.Point Origin(this Autodesk.Revit.DB.PlanarFace planarFace)
        {
            try
            {
                return planarFace.Origin.ToPoint();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the area of a planar face.
        /// </summary>
        /// <param name="planarFace">the planar face to get the area</param>
        /// <returns name="Area">the area of planar face</returns>
        /// <search>
        /// Area, Planar Face
        /// </search>
        public static double? Area(this Autodesk.Revit.DB.PlanarFace planarFace)
        {
            try
            {
                return planarFace.Area;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the normal of a planar face. 
        /// </summary>
        /// <param name="planarFace">the planar face to get the normal point</param>
        /// <returns name="Normal">the normal point</returns>
        /// <search>
        /// Face Normal, Planar Face
        /// </search> 
        public static Autodesk.DesignScript.Geometry.Point Normal(this Autodesk.Revit.DB.PlanarFace planarFace)
        {
            try
            {
                // The normal is handed back as a Point, so callers read its X, Y and Z as a
                // direction.
                return planarFace.FaceNormal.ToPoint();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the Outer Edge Surface Geometry of a planar face.
        /// </summary>
        /// <param name="planarFace">the planar face to get surface</param>
        /// <returns name="Surface">the surface</returns>
        /// <search>
        /// Surface, Planar Face
        /// </search>
        public static Autodesk.Revit.DB.Surface Surface(this Autodesk.Revit.DB.PlanarFace planarFace)
        {
            try
            {
                return planarFace.GetSurface();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the material kind of a planar face.
        /// </summary>
        /// <param name="planarFace">the planar face to get material kind</param>
        /// <returns name="MaterialElement">the Revit element of material</returns>
        /// <search>
        /// Material Element, Planar Face
        /// </search>
        public static Revit.Elements.Element MaterialElement(this Autodesk.Revit.DB.PlanarFace planarFace)
        {
            try
            {
                // Any failure in the conversion is caught, and null is returned.
                return DynaMEP.Systems.Convert.ToDynamoType(planarFace.MaterialElementId);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the line geometries of a planar face. 
        /// </summary>
        /// <param name="planarFace">the planar face</param>
        /// <returns name="Line">the line geometries</returns>
        /// <search>
        /// Line, Planar Face
        /// </search> 
        public static List<Autodesk.DesignScript.Geometry.Line> Line(this Autodesk.Revit.DB.PlanarFace planarFace)
        {
            try
            {
                List<Autodesk.DesignScript.Geometry.Line> lines = new List<Autodesk.DesignScript.Geometry.Line>();
                var edges = planarFace.EdgeLoops;
                // Covers every loop, inner loops included. Each edge becomes a straight line
                // between its normalized parameters 0 and 1, so a curved edge is replaced by its
                // chord.
                foreach (EdgeArray edgeArray in edges)
                {
                    foreach (Edge edge in edgeArray)
                    {
                        var p1 = edge.Evaluate(0).ToPoint();
                        var p2 = edge.Evaluate(1).ToPoint();

                        var line = Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(p1, p2);
                        lines.Add(line);
                    }
                }
                return lines;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the vertex triangulation points of a planar face.
        /// </summary>
        /// <param name="planarFace">the planar face to get vertex</param>
        /// <returns name="Vertex">the vertex points</returns>
        /// <search>
        /// Vertex, Planar Face
        /// </search>
        [IsVisibleInDynamoLibrary(true)]
        public static List<XYZ> Vertex(this Autodesk.Revit.DB.PlanarFace planarFace)
        {
            try
            {
                List<XYZ> vertices = new List<XYZ>();
                // If the mesh vertices are not a List<XYZ>, the cast yields null and the foreach
                // throws, so the method returns null. The copy lets IsVertical append to the list
                // without touching the mesh's own list.
                var triangulations = planarFace.Triangulate().Vertices as List<XYZ>;
                foreach (var v in triangulations)
                {
                    vertices.Add(v);
                }

                return vertices;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get planar face with distance of point to each of list of planar faces is minimum by comparing.
        /// </summary>
        /// <param name="planarFaces">list of planar faces</param>
        /// <param name="point">the XYZ point to measure from</param>
        /// <returns name="PlanarFace">the nearest planar face with point</returns>
        /// <search>
        /// Distance, Planar Face
        /// </search>
        public static Autodesk.Revit.DB.PlanarFace DistanceMinToPoint(List<PlanarFace> planarFaces, XYZ point)
        {
            // Faces onto which the point does not project are skipped. An empty list, or a list
            // where every face is skipped, returns null.
            PlanarFace planarFace = null;
            var min = double.MaxValue;
            foreach (var p in planarFaces)
            {
                var proj = p.Project(point);
                var projected = proj?.XYZPoint;
                if (projected is null)
                {
                    continue;
                }

                var d = point.DistanceTo(p.Project(point).XYZPoint);
                // Uses >= so that on a tie the earlier face in the list wins.
                if (d >= min)
                {
                    continue;
                }

                min = d;
                planarFace = p;
            }

            return planarFace;
        }

        /// <summary>
        /// Get mid point of a planar face.
        /// </summary>
        /// <param name="planarFace">the planar face to get mid point</param>
        /// <returns name="MidPoint">the mid point of planar face</returns>
        /// <search>
        /// Mid point, Planar Face
        /// </search>
        public static Autodesk.DesignScript.Geometry.Point MidPoint(Autodesk.Revit.DB.PlanarFace planarFace)
        {
            // This is the area-weighted centroid of the triangulation. Each triangle's centroid is
            // weighted by its cross-product length, which is twice its area; the factor cancels
            // when dividing by the summed weight. Example: one triangle (0,0,0),(2,0,0),(0,2,0)
            // has a = 4, xyz = (2,2,0)*4/3 = (8/3,8/3,0), and dividing by 4 gives (2/3,2/3,0).
            XYZ xyz = new XYZ(0, 0, 0);
            double area = 0;
            var m = planarFace.Triangulate();
            for (int i = 0; i < m.NumTriangles; i++)
            {
                var t = m.get_Triangle(i);
                var a = (t.get_Vertex(1) - t.get_Vertex(0)).CrossProduct(t.get_Vertex(2) - t.get_Vertex(0)).GetLength();
                xyz += (t.get_Vertex(0) + t.get_Vertex(1) + t.get_Vertex(2)) * (a * 0.3333333333333333);
                area += a;
            }

            // A total area of zero divides by zero.
            return (xyz / area).ToPoint();
        }

        /// <summary>
        /// Create a Transform from a PlanarFace, the ZVector of 
        /// the transform is the PlanarFace's normal.
        /// </summary>
        /// <param name="planarFace">the planar face to create transform</param>
        /// <returns name="Transform">the transform in the planar face</returns>
        /// <search>
        /// Transform, Mid Point, Planar Face
        /// </search>
        public static Autodesk.Revit.DB.Transform CreateTransformFromPlanarFace(PlanarFace planarFace)
        {
            if (planarFace == null) return null;
            // The translation sets the origin first, and the basis is then overwritten with the
            // face's own axes, so Z follows the face normal.
            Transform t = Transform.CreateTranslation(planarFace.Origin);
            t.BasisX = planarFace.XVector;
            t.BasisY = planarFace.YVector;
            t.BasisZ = planarFace.FaceNormal; // This is the "normal" of the PlanarFace

            return t;
        }
    }
}
