/*
 * Checks the system nodes: exports to PCF, DWG, FBX, NWC and IFC, the Revit and Dynamo information
 * nodes, folder and file listing, image resizing and saving, and unwrapping elements. The export
 * tests write into a fresh temporary folder from NewFolder and read the written files back line by
 * line. They therefore depend on the exact text each export writes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using static Tests.Host;

namespace Tests
{
    public class SystemTests
    {
        /// <summary>
        /// Each call makes a uniquely named folder under the temp path, so tests never see each
        /// other's files.
        /// </summary>
        private static string NewFolder() { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName; }

        [Fact]
        public void ExportNodesWriteTheirFiles()
        {
            var doc = NewProject();
            var folder = NewFolder();
            var plan = NewPlan(doc);
            var threeD = new ViewFamilyType(doc, "3D View", ViewFamily.ThreeDimensional);
            var view = View3D.CreateIsometric(doc, threeD.Id);
            var none = PhaseFilter.Create(doc, "None");
            var part = new FabricationPart(doc, "Elbow 90");

            // The message joins "Exported to" and the folder with no space, and the PCF file is
            // read back through a backslash separator with an upper-case extension.
            Assert.Equal("Exported to" + folder, RevitModel.Export.ExportPCF(null, part.Wrap(), folder, "spool"));
            Assert.Contains("    ITEM-DESCRIPTION Elbow 90", File.ReadAllLines(folder + "\\spool.PCF"));
            Assert.Equal(Path.Combine(folder, "plan.dwg"), RevitModel.Export.ExportDWG(folder, "plan", plan.Wrap()));
            // The DWG file names the format first, then the view by id and name.
            Assert.Equal(new[] { "DWG R2018", plan.Id + " Level 1" }, File.ReadAllLines(Path.Combine(folder, "plan.dwg")));
            RevitModel.Export.ExportViewToFBX(folder, "model", view.Wrap());
            Assert.Equal(new[] { "FBX", view.Id + " {3D}" }, File.ReadAllLines(Path.Combine(folder, "model.fbx")));

            // Without a view, the NWC file names a view whose id no longer exists in the document
            // afterwards, and only the isometric view remains.
            Assert.True(RevitModel.Export.ExportNWC(folder, "coordination"));
            var nwc = File.ReadAllLines(Path.Combine(folder, "coordination.nwc"));
            Assert.Equal("NWC Shared", nwc[0]);
            Assert.Null(doc.GetElement(new ElementId(int.Parse(nwc[1].Split(' ')[0]))));
            // When given a view, the NWC export names that view instead.
            Assert.True(RevitModel.Export.ExportNWC(folder, "view", view3D: view.Wrap()));
            Assert.Equal(view.Id + " {3D}", File.ReadAllLines(Path.Combine(folder, "view.nwc"))[1]);
            Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(View3D)));

            Assert.True(RevitModel.Export.ExportIFC(null, folder, "model", "IFC4"));
            Assert.Equal("IFC IFC4", File.ReadLines(Path.Combine(folder, "model.ifc")).First());
            // A missing folder makes ExportIFC return false rather than throw.
            Assert.False(RevitModel.Export.ExportIFC(null, Path.Combine(folder, "missing"), "model", "IFC4"));
        }

        [Fact]
        public void ExportPcfRefusesWhatIsNotAFabricationPart()
        {
            var doc = NewProject();

            // A plain pipe is not a fabrication part, so ExportPCF throws an ArgumentException
            // with this fixed message.
            var refused = Assert.Throws<ArgumentException>(() => RevitModel.Export.ExportPCF(null, NewPipe(doc, XYZ.Zero, XYZ.BasisX).Wrap(), NewFolder(), "spool"));

            Assert.Equal("Can't export element, please select element Fabrication", refused.Message);
        }

        [Theory]
        [InlineData(null, "Default")]
        [InlineData("default", "Default")]
        [InlineData("ifc2x3", "IFC2x3")]
        [InlineData("IFC2X3CV2", "IFC2x3CV2")]
        [InlineData("IFC4RV", "IFC4RV")]
        [InlineData("IFCCOBIE", "IFCCOBIE")]
        [InlineData("IFC9", "Default")]
        public void ExportIfcTakesTheVersionByNameWhateverItsCase(string name, string version)
        {
            NewProject();
            var folder = NewFolder();

            // The version name is matched ignoring case; null and unknown names fall back to
            // Default.
            Assert.True(RevitModel.Export.ExportIFC(null, folder, "model", name));

            Assert.Equal("IFC " + version, File.ReadLines(Path.Combine(folder, "model.ifc")).First());
        }

        [Fact]
        public void HostAndDynamoInfoNodesReportTheRunningPrograms()
        {
            var doc = NewProject();
            var app = doc.Application;
            app.Username = "mep.designer";

            var paths = Systems.Core.RevitPathInfo();
            // The five path keys map one to one onto application properties, with the key spelled
            // "FamilyTemPlatePath".
            Assert.Equal(new object[] { app.FamilyTemplatePath, app.CurrentUserAddinsLocation, app.PointCloudsRootPath, app.DefaultProjectTemplate, app.DefaultViewDiscipline },
                new[] { "FamilyTemPlatePath", "CurrentUserAddinsLocation", "PointCloudsRootPath", "DefaultProjectTemplate", "DefaultViewDiscipline" }.Select(k => paths[k]));
            var info = Systems.Core.RevitInfo();
            // The expected version strings come from the host application; setting VersionNumber
            // to "2017" shows FullVersion is read on each call.
            Assert.Equal(new object[] { "2024.0", "Autodesk Revit 2024", "English_USA" }, new[] { info["FullVersion"], info["VersionName"], info["Language"] });
            app.VersionNumber = "2017";
            Assert.Equal("2017", Systems.Core.RevitInfo()["FullVersion"]);
            // Dynamo's version is taken from the assembly that defines NodeCategoryAttribute.
            Assert.Equal(typeof(Dynamo.Graph.Nodes.NodeCategoryAttribute).Assembly.GetName().Version.ToString(), Systems.Core.DynamoInfo()["VersionDynamo"]);
            Assert.Equal("mep.designer", Systems.Core.UserName());
            Assert.Equal(Environment.OSVersion.Version.ToString(), Systems.Core.WindowsVersion());
        }

        [Fact]
        public void FileAndImageNodesListFilesMethodsAndResizeAndSaveImages()
        {
            var doc = NewProject();
            var folder = NewFolder();
            foreach (var name in new[] { "a.png", "b.txt", "c.jpg", "sub/d.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
                File.WriteAllText(Path.Combine(folder, name), name);
            }

            // GetFileFolder lists only the top folder, joining with "/", so sub/d.txt is absent;
            // GetImagesPath returns the jpg before the png and skips the text files.
            Assert.Equal(new[] { "a.png", "b.txt", "c.jpg" }.Select(n => folder + "/" + n), Systems.Core.GetFileFolder(folder).OrderBy(f => f));
            Assert.Equal(new[] { "c.jpg", "a.png" }.Select(n => Path.Combine(folder, n)), Systems.Core.GetImagesPath(folder));
            // With recursion on and the extension given without a dot, both text files are found,
            // including the one in the subfolder.
            Assert.Equal(new[] { "b.txt", "sub/d.txt" }.Select(n => Path.Combine(folder, n)), Systems.Core.GetFilesFrom(folder, new[] { "txt" }, true).OrderBy(f => f));
            // Method names from the assembly file come back as namespace, class and method joined
            // by dots.
            Assert.Contains("DynaMEP.Math.DegToRadius", Systems.Core.Exportmethod(typeof(Systems.Math).Assembly.Location));

            var image = new Bitmap(4, 4);
            image.SetResolution(96, 96);
            // The 4 by 4 bitmap is resized to exactly 2 by 3, so the aspect ratio is not kept.
            var resized = Systems.Core.ResizeImage(image, 2, 3);
            Assert.Equal(new[] { 2, 3 }, new[] { resized.Width, resized.Height });
            Systems.Core.SaveAsImage(Path.Combine(folder, "icon.ico"), resized);
            Assert.True(File.Exists(Path.Combine(folder, "icon.ico")));

            var pipe = NewPipe(doc, XYZ.Zero, XYZ.BasisX);
            // UnWrapElement hands back the same Revit element object that was wrapped.
            Assert.Same(pipe, Systems.Core.UnWrapElement(new List<Revit.Elements.Element> { pipe.Wrap() }).Single());
        }

        [Fact]
        public void SaveAsImageToAMissingFolderAsksToCheckThePath()
        {
            // A path into a missing folder throws a plain Exception with this message.
            var refused = Assert.Throws<Exception>(() => Systems.Core.SaveAsImage(Path.Combine(NewFolder(), "missing", "icon.ico"), new Bitmap(2, 2)));

            Assert.Equal("Please Check Again Name And Path", refused.Message);
        }
    }
}
