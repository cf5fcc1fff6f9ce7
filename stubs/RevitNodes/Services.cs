// Stand-in for Dynamo for Revit's RevitServices: the current document and application, which the host
// sets, and the transaction that Dynamo keeps open on the document while a graph runs.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitServices.Persistence
{
    public class DocumentManager
    {
        public static DocumentManager Instance { get; } = new DocumentManager();

        public Document CurrentDBDocument { get; set; }
        public UIApplication CurrentUIApplication { get; set; }
    }
}

namespace RevitServices.Transactions
{
    public class TransactionManager
    {
        private Transaction open;
        private Document openOn;

        public static TransactionManager Instance { get; } = new TransactionManager();

        // Starts a transaction on the document unless one is open on it.
        public void EnsureInTransaction(Document document)
        {
            if (open != null && openOn == document) return;
            ForceCloseTransaction();
            open = new Transaction(document, "Dynamo");
            open.Start();
            openOn = document;
        }

        // The node's task is done; the transaction stays open for the rest of the run.
        public void TransactionTaskDone() { }

        public void ForceCloseTransaction()
        {
            open?.Commit();
            open = null;
            openOn = null;
        }
    }
}
