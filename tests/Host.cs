using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Xunit;

// DocumentManager is one shared instance: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Plays Dynamo for Revit's part: a running Revit with a new project as the current document.
    public static class Host
    {
        public static Document NewProject()
        {
            var application = new Autodesk.Revit.ApplicationServices.Application();
            var document = application.NewProjectDocument("");
            TransactionManager.Instance.ForceCloseTransaction();
            DocumentManager.Instance.CurrentDBDocument = document;
            DocumentManager.Instance.CurrentUIApplication = new UIApplication(application) { ActiveUIDocument = new UIDocument(document) };
            return document;
        }
    }
}
