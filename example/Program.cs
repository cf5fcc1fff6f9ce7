// Plays Dynamo for Revit's part: makes a small model in the Revit stand-in, makes it the current
// document, calls a few DynaMEP nodes as a Dynamo graph would and prints what they return.
using System;
using System.Collections;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RevitServices.Persistence;
using RevitServices.Transactions;
using DS = Autodesk.DesignScript.Geometry;

public static class Program
{
    public static void Main()
    {
        var application = new Autodesk.Revit.ApplicationServices.Application();
        var document = application.NewProjectDocument("");
        // Set before any node runs, because every node call below except HighLevel passes null or
        // no document.
        DocumentManager.Instance.CurrentDBDocument = document;
        DocumentManager.Instance.CurrentUIApplication = new UIApplication(application) { ActiveUIDocument = new UIDocument(document) };

        var ground = Level.Create(document, 0);
        Level.Create(document, 12);
        // The piping system type and the pipe type come first because Pipe.Create takes their ids,
        // along with the ground level's id.
        var system = new PipingSystemType(document, "Domestic Cold Water", PipeSystemType.DomesticColdWater);
        var pipeType = new PipeType(document, "Copper");
        Pipe.Create(document, system.Id, pipeType.Id, ground.Id, new XYZ(0, 0, 3), new XYZ(20, 0, 3));

        var levels = RevitModel.Levels.GetAllLevel(null);
        Print("Levels.GetAllLevel", "LevelName", levels["LevelName"], "Elevation", levels["Elevation"]);
        Console.WriteLine("Levels.HighLevel(5) = " + RevitModel.Levels.HighLevel(document, 5).Name);

        var pipeTypes = MEP.Pipes.AllPipeTypes(null);
        Print("Pipes.AllPipeTypes", "nameTypes", pipeTypes["nameTypes"]);

        // Only one category is asked for, so the first inner sequence is taken; the model holds
        // one pipe, the one made above.
        var pipes = RevitModel.Documents.ElementFromBuiltInCategory(null, new[] { BuiltInCategory.OST_PipeCurves }).First().ToList();
        var start = MEP.Connectors.StartConnector(pipes[0]);
        Console.WriteLine("Connectors.StartConnector: origin " + start.Origin + ", system " + MEP.Connectors.SystemType(start));

        // The cross product of the X and Y unit vectors is the Z unit vector, (0, 0, 1).
        var cross = Geometry.Vector.Cross(DS.Vector.ByCoordinates(1, 0, 0), DS.Vector.ByCoordinates(0, 1, 0));
        Console.WriteLine("Vector.Cross((1,0,0), (0,1,0)) = " + cross);
        TransactionManager.Instance.ForceCloseTransaction();
    }

    /// <summary>
    /// outputs alternate a label and a value that must be enumerable; for example, Print("X", "A",
    /// new[] { 1, 2 }) writes "X:" and then "  A: 1, 2".
    /// </summary>
    private static void Print(string node, params object[] outputs)
    {
        Console.WriteLine(node + ":");
        for (var i = 0; i < outputs.Length; i += 2)
            Console.WriteLine("  " + outputs[i] + ": " + string.Join(", ", ((IEnumerable)outputs[i + 1]).Cast<object>()));
    }
}
