// Stand-in for Autodesk Revit's API, the application and its user interface (RevitAPI.dll and
// RevitAPIUI.dll): what the running Revit reports of itself, its documents and its dialogs.
using System;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType { Unknown, English_USA, English_GB, German, French, Spanish, Chinese_Simplified }

    public enum ViewDiscipline { Architectural, Structural, Mechanical, Electrical, Plumbing, Coordination }

    public class Application
    {
        public string VersionNumber { get; set; } = "2024";
        public string SubVersionNumber { get { return VersionNumber + ".0"; } }
        public string VersionName { get { return "Autodesk Revit " + VersionNumber; } }
        public string VersionBuild { get; set; } = "";
        public LanguageType Language { get; set; } = LanguageType.English_USA;
        public string Username { get; set; } = Environment.UserName;
        public ViewDiscipline DefaultViewDiscipline { get; set; } = ViewDiscipline.Coordination;
        public string SharedParametersFilename { get; set; } = "";
        public Creation.Application Create { get; } = new Creation.Application();
        internal System.Collections.Generic.List<Document> OpenDocuments { get; } = new System.Collections.Generic.List<Document>();
        public DocumentSet Documents { get { return new DocumentSet(OpenDocuments); } }

        private string Folder(Environment.SpecialFolder root, string name)
        {
            return Path.Combine(Environment.GetFolderPath(root), "Autodesk", "RVT " + VersionNumber, name);
        }

        public string FamilyTemplatePath { get { return Folder(Environment.SpecialFolder.CommonApplicationData, "Family Templates"); } }
        public string CurrentUserAddinsLocation { get { return Folder(Environment.SpecialFolder.ApplicationData, "Addins"); } }
        public string PointCloudsRootPath { get { return Folder(Environment.SpecialFolder.MyDocuments, "Point Clouds"); } }
        public string DefaultProjectTemplate { get { return Path.Combine(Folder(Environment.SpecialFolder.CommonApplicationData, "Templates"), "Default.rte"); } }

        /// <summary>
        /// The template name is ignored here, while Revit builds the new project from that template
        /// file.
        /// </summary>
        public Document NewProjectDocument(string templateFileName) { return new Document(this); }

        // The file that SharedParametersFilename names, or null when there is no such file.
        public DefinitionFile OpenSharedParameterFile()
        {
            return File.Exists(SharedParametersFilename) ? new DefinitionFile(SharedParametersFilename) : null;
        }
    }
}

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }

        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }

        public Document Document { get; }
        /// <summary>
        /// Does nothing in this stub, unlike Revit, which redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }
    }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Close = 16, Retry = 32 }

    public enum TaskDialogResult { None, Ok, Cancel, Retry, Yes, No, Close }

    // With no one to answer it, a dialog shows its text on the console and takes its first button.
    public static class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons = TaskDialogCommonButtons.Close)
        {
            Console.WriteLine(title + ": " + mainInstruction);
            return buttons.HasFlag(TaskDialogCommonButtons.Ok) ? TaskDialogResult.Ok : TaskDialogResult.Close;
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }
}
