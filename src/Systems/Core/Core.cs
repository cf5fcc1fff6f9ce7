/*
 * Assorted Dynamo nodes that query the Revit and Dynamo hosts and handle images, files, assemblies
 * and the clipboard. The info nodes return dictionaries whose keys repeat the names in their
 * MultiReturn attributes, which Dynamo uses to split the result into separate outputs. Revit data
 * comes from the application behind DocumentManager's current document or UI application. The file
 * and image helpers use only the file system and System.Drawing. The methods do not call one
 * another, except that GetImagesPath passes a fixed extension list to GetFilesFrom.
 */
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Dynamo.Graph.Nodes;
using RevitServices.Persistence;

using System;
using System.Collections;


using Element = Autodesk.Revit.DB.Element;
using BuiltInCategory = Autodesk.Revit.DB.BuiltInCategory;
using System.Collections.Generic;
using System.IO;

using System.Windows;
using System.Reflection;

using FamilyManager = Autodesk.Revit.DB.FamilyManager;
using System.Linq;
using System.Drawing;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Mechanical;
using Stream = System.IO.Stream;

namespace Systems
{
    public static class Core
    {
        [MultiReturn(new[] { "FamilyTemPlatePath", "CurrentUserAddinsLocation", "PointCloudsRootPath", "DefaultProjectTemplate", "DefaultViewDiscipline" })]
        public static IDictionary RevitPathInfo()
        {
            Autodesk.Revit.ApplicationServices.Application app = DocumentManager.Instance.CurrentDBDocument.Application;
            return new Dictionary<string, object>
            {
                {"FamilyTemPlatePath",app.FamilyTemplatePath },
                {"CurrentUserAddinsLocation",app.CurrentUserAddinsLocation},
                {"PointCloudsRootPath",app.PointCloudsRootPath},
                {"DefaultProjectTemplate",app.DefaultProjectTemplate },
                {"DefaultViewDiscipline",app.DefaultViewDiscipline }
            };
        }
        [MultiReturn(new[] { "FullVersion", "VersionName", "VersionBuild", "Language" })]
        [NodeCategory("Query")]
        public static IDictionary RevitInfo()
        {
            UIApplication uiapp = DocumentManager.Instance.CurrentUIApplication;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;

            int year = 2017;
            string versionNumberString;
            // VersionNumber is parsed as an integer. For versions above year, the SubVersionNumber
            // string is reported; otherwise the plain version number is used.
            if (Convert.ToInt32(app.VersionNumber) > year)
            {
                versionNumberString = app.SubVersionNumber;
            }
            else
            {
                versionNumberString = Convert.ToString(app.VersionNumber);
            }

            string versionName = app.VersionName;

            string versionBuild = app.VersionBuild;

            // Language is an enum and is reported by its name.
            string language = app.Language.ToString();
            return new Dictionary<string, object>
            {
                {"FullVersion",versionNumberString },
                {"VersionName",versionName },
                {"VersionBuild",versionBuild },
                {"Language",language }
            };

        }
        [NodeCategory("Query")]
        [MultiReturn(new[] { "VersionDynamo", "FlatForm" })]
        public static IDictionary DynamoInfo()
        {
            // Loads the DynamoCore assembly by name to read its assembly version.
            Assembly dynamoCore = Assembly.Load("DynamoCore");

            string versionLong = dynamoCore.GetName().Version.ToString();
            // Reports the name of the host process that Dynamo is running in.
            string flat = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            return new Dictionary<string, object>
            {
                {"VersionDynamo",versionLong },
                {"FlatForm",flat }
            };
        }

        public static string UserName()
        {
            Autodesk.Revit.ApplicationServices.Application app = DocumentManager.Instance.CurrentUIApplication.Application;
            return app.Username;
        }
        [NodeCategory("Actions")]
        public static object ClipBoardTo(IList element)
        {

            // An empty list returns a message and leaves the clipboard unchanged.
            if (element.Count != 0)
            {
                object str = null;
                foreach (var item in element)
                {

                    // For an item that is not a Revit element, the cast gives null and elm.Id
                    // throws, so the catch writes the item on its own without an id.
                    try
                    {
                        var elm = item as Revit.Elements.Element;
                        object id = elm.Id;
                        // Each item becomes one line: its ToString text, a space and its element
                        // id.
                        str += $@"{item} {id}" + "\n";
                    }
                    catch (Exception)
                    {
                        str += $@"{item}" + "\n";
                    }

                }
                Clipboard.SetDataObject(str);
                return "Object send to clipboard";
            }
            else
            {
                return "Data stream is empty";
            }


        }
        /// <summary>
        /// Draws the whole source image, scaled, into a new bitmap of width by height pixels,
        /// keeping the source DPI; the returned bitmap is new and belongs to the caller.
        /// </summary>
        public static Bitmap ResizeImage(Bitmap image, int width, int height)
        {
            Rectangle destRect = new Rectangle(0, 0, width, height);
            Bitmap destImage = new Bitmap(width, height);



            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = Graphics.FromImage(destImage))
            {
                // SourceCopy overwrites destination pixels instead of blending them, and the other
                // settings ask for bicubic, high-quality sampling.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // Mirrored tiling gives the interpolator real pixels beyond the source edges,
                    // which keeps a faint border from forming around the result.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                    graphics.DrawImage(image, destRect, 0, 0, image.Width,
                        image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }
        /// <summary>
        /// Copies the image and saves the copy to path, in the format chosen by the file extension.
        /// </summary>
        public static Bitmap SaveAsImage(string path, Bitmap image)
        {
            try
            {
                Bitmap bmp = new Bitmap(image);
                // Encoders list their extensions in the form "*.BMP;*.DIB", so the path's
                // extension is upper-cased and prefixed with "*" to match; for example,
                // "photo.png" gives "*.PNG".
                var encoder = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FilenameExtension.Split(';').Contains("*" + Path.GetExtension(path).ToUpperInvariant()));
                // When no encoder matches, the copy is saved in Icon format.
                bmp.Save(path, encoder != null ? new System.Drawing.Imaging.ImageFormat(encoder.FormatID) : System.Drawing.Imaging.ImageFormat.Icon);
                return bmp;
            }
            catch (Exception)
            {

                // Any failure in copying or saving surfaces as this one generic exception, and the
                // original exception is not passed on as its InnerException.
                throw new Exception("Please Check Again Name And Path");
            }
        }

        /// <summary>
        /// Lists every public static or instance method declared directly on each type in the
        /// assembly at path dll, as AssemblyName.TypeName.MethodName. Inherited methods are
        /// excluded, overloads repeat the same entry, and property accessors appear as get_ and
        /// set_ methods.
        /// </summary>
        public static List<string> Exportmethod(string dll)
        {
            List<string> a = new List<string>();

            Assembly assembly = Assembly.LoadFrom(dll);
            Type[] types = assembly.GetTypes();
            foreach (var type in types)
            {
                var myMemberInfo = type.GetMethods(BindingFlags.Public |
                                                         BindingFlags.Instance |
                                                         BindingFlags.Static |
                                                         BindingFlags.DeclaredOnly);



                foreach (MemberInfo info in myMemberInfo)
                {
                    a.Add(assembly.GetName().Name + "." + type.Name + "." + info.Name);
                }

            }
            return a;


        }



        public static List<string> GetFileFolder(string folderName)
        {
            DirectoryInfo map = new DirectoryInfo(@folderName);
            FileInfo[] f = map.GetFiles();
            var file = new List<string>();
            for (int i = 0; i < f.Length; i++)
            {
                // Only the folder's top-level files are listed, each joined to the given folder
                // text with a forward slash.
                file.Add(folderName + "/" + f[i].Name);
            }

            return file;
        }
        public static string[] GetImagesPath(string folderName)
        {
            string[] ext = new string[] { "jpg", "jpeg", "png", "gif", "tiff", "bmp", "svg" };
            // Searches only the folder itself, not its subfolders.
            return GetFilesFrom(folderName, ext, false);
        }
        public static  string[] GetFilesFrom(string searchFolder, string[] filters, bool isRecursive)
        {
            List<string> filesFound = new List<string>();
            SearchOption searchOption = isRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (var filter in filters)
            {
                // Results are appended filter by filter, so they come grouped by extension in the
                // order of filters.
                filesFound.AddRange(Directory.GetFiles(searchFolder, String.Format("*.{0}", filter), searchOption));
            }
            return filesFound.ToArray();
        }
        public static string WindowsVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            var version = os.Version;

            return version.ToString();
        }
        public static List<Element> UnWrapElement(List<Revit.Elements.Element> element)
        {
            // Returns the underlying Revit elements in the same order as the Dynamo wrappers.
            var unwrap = new List<Element>();
            foreach (var e in element)
            {
                var inelement = e.InternalElement;
                unwrap.Add(inelement);
            }
            return unwrap;
        }

    }
}
