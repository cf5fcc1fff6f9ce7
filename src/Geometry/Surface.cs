/*
 * Splits a Dynamo geometry into its parts and sorts the surfaces by the Z component of the normal
 * sampled at parameter (0.5, 0.5): above 0.1 counts as top, below -0.1 as bottom, and between -0.1
 * and 0.1 as vertical. It also maps a surface back to a Revit planar face through the face
 * reference stored in its tags, looked up in the current document. Finally, it lists a surface's
 * corners from its perimeter curves.
 */
#region Namespaces

using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using RevitModel;
#endregion

namespace Geometry
{
    [IsVisibleInDynamoLibrary(true)]
    public static class Surface
    {
        /// <summary>
        /// Get top face.
        /// </summary>
        /// <param name="surface">The surface.</param>
        /// <returns name="roof">Top faces.</returns>
        /// <search>roof, roofs, top, floors</search>
        public static List<Autodesk.DesignScript.Geometry.Surface> Top(this Autodesk.DesignScript.Geometry.Geometry geometry)
        {
            var surfaces = new List<Autodesk.DesignScript.Geometry.Surface>();
            var exploded = geometry.Explode();
            foreach (var ex in exploded)
            {
                var surface = ex as Autodesk.DesignScript.Geometry.Surface;
                // Only the normal at the middle of the parameter range is checked, so a curved
                // face is judged by that one spot. For example, a normal of (0, 0, 1) gives z = 1
                // and counts as top.
                var z =  surface.NormalAtParameter(0.5, 0.5).Z;
                // The test is strict, so a face with z exactly 0.1 counts neither as top nor as
                // vertical.
                if (z > 0.1)
                {
                    surfaces.Add(surface);
                }
            }
            return surfaces;
        }

        /// <summary>
        /// Get bottom face.
        /// </summary>
        /// <param name="surface">The surface.</param>
        /// <returns name="floor">Bottom faces.</returns>
        /// <search>floors</search>
        public static List<Autodesk.DesignScript.Geometry.Surface> Bottom(this Autodesk.DesignScript.Geometry.Geometry geometry)
        {
            var surfaces = new List<Autodesk.DesignScript.Geometry.Surface>();
            var exploded = geometry.Explode();
            foreach (var ex in exploded)
            {
                var surface = ex as Autodesk.DesignScript.Geometry.Surface;
                var z = surface.NormalAtParameter(0.5, 0.5).Z;
                if (z < -0.1)
                {
                    surfaces.Add(surface);
                }
            }
            return surfaces;
        }

        /// <summary>
        /// Get vertical faces.
        /// </summary>
        /// <param name="surface">The surface.</param>
        /// <returns name="vertical_surfaces">Vertical faces.</returns>
        /// <search>faces, floors</search>
        public static List<Autodesk.DesignScript.Geometry.Surface> Vertical(this Autodesk.DesignScript.Geometry.Geometry geometry)
        {
            var surfaces = new List<Autodesk.DesignScript.Geometry.Surface>();
            var exploded = geometry.Explode();
            foreach (var ex in exploded)
            {
                var surface = ex as Autodesk.DesignScript.Geometry.Surface;
                var z = surface.NormalAtParameter(0.5, 0.5).Z;
                // A slightly tilted face with z = 0.05 lands here rather than in Top or Bottom.
                if (System.Math.Abs(z) < 0.1)
                {
                    surfaces.Add(surface);
                }
            }
            return surfaces;
        }
        public static PlanarFace ToFaces(this Autodesk.DesignScript.Geometry.Surface surface)
        {
            Autodesk.Revit.DB.Document doc = Documents.Current();
            // Without a "RevitFaceReference" tag there is no Revit face to resolve, and the method
            // returns null.
            var tags = (Reference)surface.Tags.LookupTag("RevitFaceReference");             //读取表面的tag
            if (tags != null && tags.GetType() == typeof(Reference))                        //检查tag类型
            {
                try
                {
                    var reference = surface.Tags.LookupTag("RevitFaceReference") as Reference;//引用tag检查信息
                    // The element owning the reference yields the geometry object. If that object
                    // is not a PlanarFace, the cast gives null, and any exception on the way is
                    // also turned into null.
                    var face = doc.GetElement(reference).GetGeometryObjectFromReference(reference) as PlanarFace;
                    return face;
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
            return null;
        }

        public static IEnumerable<Autodesk.DesignScript.Geometry.Point> Vertices(Autodesk.DesignScript.Geometry.Surface surface) //返回一个可遍历的Point类型元素
        {
            // Takes the end point of each perimeter curve. For a closed loop, each corner appears
            // once, because one curve's end is the next curve's start.
            return surface.PerimeterCurves().Select(x => x.EndPoint);
        }
    }
}
