using Autodesk.Revit.DB;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Autodesk.DesignScript.Runtime;
using Autodesk.DesignScript.Geometry;
using System.Collections;
using System.Collections.Generic;
using Revit.Elements;
using Revit.GeometryConversion;
using Dynamo.Graph.Nodes;

namespace PointCloud
{
    /// <summary>
    /// Nodes that read point cloud instances and their total transforms. The list-taking methods
    /// return one result per input in input order. They cast each element directly, so an element
    /// that is not a point cloud throws InvalidCastException.
    /// </summary>
    public static class PointCloud
    {
        /// <summary>
        /// Always reads the current Dynamo document and wraps each instance as a Dynamo element.
        /// The two output lists share the same index.
        /// </summary>
        [MultiReturn(new[] { "PointCloudInstance", "NamePointCloud" })]
        public static IDictionary GetAllPointCloud(bool fresh = true)
        {
            Document doc = DocumentManager.Instance.CurrentDBDocument;

            // Create a list to store the point cloud instances
            List<Revit.Elements.Element> pointCloudInstances = new List<Revit.Elements.Element>();
            // Create a list to store the names of the point cloud instances
            List<string> namePointCloudInstances = new List<string>();
            // Use a filter to collect all PointCloudInstance elements
            FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(PointCloudInstance));

            // Iterate through the collected PointCloudInstance elements
            foreach (PointCloudInstance pointCloudInstance in collector)
            {
                // Add each PointCloudInstance element to the list
                pointCloudInstances.Add(pointCloudInstance.ToDSType(true));
                // Add each PointCloudInstance element name to the list
                namePointCloudInstances.Add(pointCloudInstance.Name);
            }
            return new Dictionary<string, object>
            {
                { "PointCloudInstance", pointCloudInstances },
                { "NamePointCloud", namePointCloudInstances }
            };
        }

        /// <summary>
        /// Unlike GetAllPointCloud, this returns the raw Revit PointCloudInstance objects without
        /// wrapping them as Dynamo elements.
        /// </summary>
        [MultiReturn(new[] { "PointClouds", "NamePointCloud" })]
        public static IDictionary GetAll(bool fresh = true)
        {
            Document doc = DocumentManager.Instance.CurrentDBDocument;

            // Create a list to store the point cloud instances
            List<Autodesk.Revit.DB.PointCloudInstance> pointCloudInstances = new List<Autodesk.Revit.DB.PointCloudInstance>();
            // Create a list to store the names of the point cloud instances
            List<string> namePointCloudInstances = new List<string>();
            // Use a filter to collect all PointCloudInstance elements
            FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.PointCloudInstance));

            // Iterate through the collected PointCloudInstance elements
            foreach (PointCloudInstance pointCloudInstance in collector)
            {
                // Add each PointCloudInstance element to the list
                pointCloudInstances.Add(pointCloudInstance);
                // Add each PointCloudInstance element name to the list
                namePointCloudInstances.Add(pointCloudInstance.Name);
            }
            return new Dictionary<string, object>
            {
                { "PointClouds", pointCloudInstances },
                { "NamePointCloud", namePointCloudInstances }
            };
        }

        /// <summary>
        /// For each instance, returns all its scan names as one string and the origin of its first
        /// scan only.
        /// </summary>
        [MultiReturn(new[] { "GetScans", "ScanOrigin" })]
        public static IDictionary GetScanPC(List<Revit.Elements.Element> pointCloudInstances)
        {
            // Create a list to store the get scans
            IList<string> scans = new List<string>();
            // Create a list to store the scan of the origin
            List<XYZ> origins = new List<XYZ>();

            foreach (Revit.Elements.Element dynamoElement in pointCloudInstances)
            {
                Autodesk.Revit.DB.PointCloudInstance pointCloudInstance = (Autodesk.Revit.DB.PointCloudInstance)dynamoElement.InternalElement;
                IList<string> scan = pointCloudInstance.GetScans();
                // The names are joined into a single entry per instance. For example, scans "S1"
                // and "S2" become "S1, S2".
                scans.Add(string.Join(", ", scan));
                // An instance with no scans makes scan[0] throw ArgumentOutOfRangeException, which
                // aborts the whole node.
                XYZ origin = pointCloudInstance.GetScanOrigin(scan[0]);
                // The origin is kept as a Revit XYZ, unlike Origin, which returns Dynamo points.
                origins.Add(origin);
            }
            return new Dictionary<string, object>
            {
                { "GetScans", scans },
                { "ScanOrigin", origins }
            };
        }

        /// <summary>
        /// Returns the translation part of each instance's total transform as a Dynamo point.
        /// Rotation and scale are ignored.
        /// </summary>
        public static List<Autodesk.DesignScript.Geometry.Point> Origin(List<Revit.Elements.Element> pointCloudInstances)
        {
            //La liste de nouvelles coordonnées des points d'origine du nuage
            List<Autodesk.DesignScript.Geometry.Point> coordinates = new List<Autodesk.DesignScript.Geometry.Point>();
            //Pour chaque nuage de pointc selectionné x1
            foreach (Revit.Elements.Element dynamoElement in pointCloudInstances)
            {
                //Accède à l'objet "PointCloudInstance" Dynamo sous-jacent
                Autodesk.Revit.DB.PointCloudInstance pointCloudInstance = (Autodesk.Revit.DB.PointCloudInstance)dynamoElement.InternalElement;
                //Crée un objet Revit pour la transformation du noauge de points
                Autodesk.Revit.DB.Transform transform = pointCloudInstance.GetTotalTransform();
                //Coordonnées XYZ
                Autodesk.DesignScript.Geometry.Point point = transform.Origin.ToPoint();
                //Le nuage de point en cours est ajouté à la liste de sortie
                coordinates.Add(point);
            }
            //La liste des points d'origine des nuages de points
            return coordinates;
        }

        /// <summary>
        /// Returns the determinant of each total transform. A value of 1 means no scaling or
        /// mirroring, and a negative value means the transform flips handedness.
        /// </summary>
        public static List<double> Determinant(List<Revit.Elements.Element> pointCloudInstances)
        {
            //La liste des déterminants des transformations du nuage
            List<double> determin = new List<double>();
            //Pour chaque nuage de pointc selectionné x1
            foreach (Revit.Elements.Element dynamoElement in pointCloudInstances)
            {
                //Accède à l'objet "PointCloudInstance" Dynamo sous-jacent
                Autodesk.Revit.DB.PointCloudInstance pointCloudInstance = (Autodesk.Revit.DB.PointCloudInstance)dynamoElement.InternalElement;
                //Crée un objet Revit pour la transformation du noauge de points
                Autodesk.Revit.DB.Transform transform = pointCloudInstance.GetTotalTransform();
                //Déterminant de la transformation
                double determinant = transform.Determinant;
                //Le nuage de point en cours est ajouté à la liste de sortie
                determin.Add(determinant);
            }
            //La liste des déterminants
            return determin;
        }

        /// <summary>
        /// Returns true for each instance whose total transform leaves every point where it is.
        /// </summary>
        [NodeCategory("Query")]
        public static List<bool> Isidentity(List<Revit.Elements.Element> pointCloudInstances)
        {
            //La liste indiquant si chaque transformation est l'identité
            List<bool> isIdentity = new List<bool>();
            //Pour chaque nuage de pointc selectionné x1
            foreach (Revit.Elements.Element dynamoElement in pointCloudInstances)
            {
                //Accède à l'objet "PointCloudInstance" Dynamo sous-jacent
                Autodesk.Revit.DB.PointCloudInstance pointCloudInstance = (Autodesk.Revit.DB.PointCloudInstance)dynamoElement.InternalElement;
                //Crée un objet Revit pour la transformation du noauge de points
                Autodesk.Revit.DB.Transform transform = pointCloudInstance.GetTotalTransform();
                //Transformation identité ou non
                bool isidentity = transform.IsIdentity;
                //Le nuage de point en cours est ajouté à la liste de sortie
                isIdentity.Add(isidentity);
            }
            //La liste des résultats
            return isIdentity;
        }

        /// <summary>
        /// Returns true for each instance whose basis vectors are mutually perpendicular and of
        /// equal length, as Revit defines a conformal transform.
        /// </summary>
        [NodeCategory("Query")]
        public static List<bool> IsConformal(List<Revit.Elements.Element> pointCloudInstances)
        {
            //La liste indiquant si chaque transformation est conforme
            List<bool> isConformal = new List<bool>();
            //Pour chaque nuage de pointc selectionné x1
            foreach (Revit.Elements.Element dynamoElement in pointCloudInstances)
            {
                //Accède à l'objet "PointCloudInstance" Dynamo sous-jacent
                Autodesk.Revit.DB.PointCloudInstance pointCloudInstance = (Autodesk.Revit.DB.PointCloudInstance)dynamoElement.InternalElement;
                //Crée un objet Revit pour la transformation du noauge de points
                Autodesk.Revit.DB.Transform transform = pointCloudInstance.GetTotalTransform();
                //Transformation conforme ou non
                bool isconformal = transform.IsConformal;
                //Le nuage de point en cours est ajouté à la liste de sortie
                isConformal.Add(isconformal);
            }
            //La liste des résultats
            return isConformal;
        }

        /// <summary>
        /// Returns true for each instance whose total transform only moves points, without rotating
        /// or scaling them.
        /// </summary>
        [NodeCategory("Query")]

        public static List<bool> IsTranslation(List<Revit.Elements.Element> pointCloudInstances)
        {
            //La liste indiquant si chaque transformation est une translation
            List<bool> isTranslation = new List<bool>();
            //Pour chaque nuage de pointc selectionné x1
            foreach (Revit.Elements.Element dynamoElement in pointCloudInstances)
            {
                //Accède à l'objet "PointCloudInstance" Dynamo sous-jacent
                Autodesk.Revit.DB.PointCloudInstance pointCloudInstance = (Autodesk.Revit.DB.PointCloudInstance)dynamoElement.InternalElement;
                //Crée un objet Revit pour la transformation du noauge de points
                Autodesk.Revit.DB.Transform transform = pointCloudInstance.GetTotalTransform();
                //Translation ou non
                bool isTranslate = transform.IsTranslation;
                //Le nuage de point en cours est ajouté à la liste de sortie
                isTranslation.Add(isTranslate);
            }
            //La liste des résultats
            return isTranslation;
        }

        /// <summary>
        /// Returns the scale factor Revit reports for each instance's total transform. The value is
        /// 1 when the instance is neither scaled nor enlarged.
        /// </summary>
        public static List<double> Scale(List<Revit.Elements.Element> pointCloudInstances)
        {
            //La liste des facteurs d'échelle des transformations du nuage
            List<double> scale = new List<double>();
            //Pour chaque nuage de pointc selectionné x1
            foreach (Revit.Elements.Element dynamoElement in pointCloudInstances)
            {
                //Accède à l'objet "PointCloudInstance" Dynamo sous-jacent
                Autodesk.Revit.DB.PointCloudInstance pointCloudInstance = (Autodesk.Revit.DB.PointCloudInstance)dynamoElement.InternalElement;
                //Crée un objet Revit pour la transformation du noauge de points
                Autodesk.Revit.DB.Transform transform = pointCloudInstance.GetTotalTransform();
                //Facteur d'échelle de la transformation
                double scalefactor = transform.Scale;
                //Le nuage de point en cours est ajouté à la liste de sortie
                scale.Add(scalefactor);
            }
            //La liste des facteurs d'échelle
            return scale;
        }

        /// <summary>
        /// Returns the three basis vectors of each total transform as Revit XYZ values. The three
        /// lists share the same index, one entry per input instance.
        /// </summary>
        [MultiReturn(new[] { "BasisX", "BasisY", "BasisZ" })]
        public static IDictionary Basis(List<Revit.Elements.Element> pointCloudInstances)
        {
            // Create a list to store the basis x
            List<XYZ> basisx = new List<XYZ>();
            // Create a list to store the basis y
            List<XYZ> basisy = new List<XYZ>();
            // Create a list to store the basis z
            List<XYZ> basisz = new List<XYZ>();

            foreach (Revit.Elements.Element dynamoElement in pointCloudInstances)
            {
                Autodesk.Revit.DB.PointCloudInstance pointCloudInstance = (Autodesk.Revit.DB.PointCloudInstance)dynamoElement.InternalElement;
                Autodesk.Revit.DB.Transform transform = pointCloudInstance.GetTotalTransform();
                Autodesk.Revit.DB.XYZ x = transform.BasisX;
                Autodesk.Revit.DB.XYZ y = transform.BasisY;
                Autodesk.Revit.DB.XYZ z = transform.BasisZ;
                basisx.Add(x);
                basisy.Add(y);
                basisz.Add(z);
            }
            return new Dictionary<string, object>
            {
                { "BasisX", basisx },
                { "BasisY", basisy },
                { "BasisZ", basisz }
            };
        }
    }
}
