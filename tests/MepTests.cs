/*
 * Checks the pipe, duct, cable tray, fitting and connector nodes on small networks, each built in
 * a fresh project. NewPipe reuses the first pipe type and system, and NewDuct does the same for
 * the mechanical system type. End picks a curve's connector by id; the last test expects id 0 at
 * the start and id 1 at the end. Results are compared with the returned dictionaries and strings,
 * and with connectors and elements read back from the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Xunit;
using static Tests.Host;
using DS = Autodesk.DesignScript.Geometry;

namespace Tests
{
    public class MepTests
    {
        /// <summary>
        /// Single throws if no connector has that id, so a wrong index fails the test at once.
        /// </summary>
        private static Connector End(MEPCurve curve, int index) { return curve.ConnectorManager.Connectors.Single(c => c.Id == index); }

        /// <summary>
        /// Every duct made here runs from (0,0,3) to (10,0,3).
        /// </summary>
        private static Duct NewDuct(Document doc, DuctType type)
        {
            var system = new FilteredElementCollector(doc).OfClass(typeof(MechanicalSystemType)).FirstOrDefault()
                ?? new MechanicalSystemType(doc, "Supply Air", DuctSystemType.SupplyAir);
            return Duct.Create(doc, system.Id, type.Id, ElementId.InvalidElementId, new XYZ(0, 0, 3), new XYZ(10, 0, 3));
        }

        [Fact]
        public void PipeNodesListTypesInsulateAndFollowConnections()
        {
            var doc = NewProject();
            var pipe = NewPipe(doc, XYZ.Zero, new XYZ(10, 0, 0));
            var next = NewPipe(doc, new XYZ(10, 0, 0), new XYZ(20, 0, 0));
            // The pipes meet at (10,0,0), where pipe's end joins next's start.
            End(pipe, 1).ConnectTo(End(next, 0));
            var foam = new PipeInsulationType(doc, "Foam");
            var segment = new Segment(doc, "Copper - K");
            segment.AddSize(new MEPSize(0.5, 0.45, 0.55, true, true));

            Assert.Equal(new[] { "Copper" }, (List<string>)MEP.Pipes.AllPipeTypes(null)["nameTypes"]);
            // The thickness 25 is taken as millimetres and read back in feet: 25 × 0.00328084 ≈
            // 0.082.
            Assert.Equal("Executed", MEP.Pipes.AddInsulation(null, new List<Revit.Elements.Element> { pipe.Wrap() }, foam.Wrap(), 25)["Result"]);
            // Rubber is made after the insulating, so it is a type that no insulation uses.
            var rubber = new PipeInsulationType(doc, "Rubber");
            var insulation = (PipeInsulation)MEP.Pipes.GetInsulation(pipe.Wrap()).InternalElement;
            Assert.Equal(25 * 0.00328084, insulation.Thickness, 9);
            Assert.Null(MEP.Pipes.GetInsulation(next.Wrap()));
            // Only Foam insulation exists on an element, while both types are listed in creation
            // order.
            Assert.Equal(new[] { "Foam" }, (List<string>)MEP.Pipes.AllInsulation(null)["name"]);
            Assert.Equal(new[] { foam.Id.IntegerValue, rubber.Id.IntegerValue }, ((List<Revit.Elements.Element>)MEP.Pipes.AllInsulationType(null)["insulationType"]).Select(t => t.Id));
            MEP.Pipes.AddInsulation(null, new List<Revit.Elements.Element> { next.Wrap() }, foam.Wrap(), 25);
            // With next insulated in Foam as well, each type is still named once.
            Assert.Equal(new[] { "Foam", "Rubber" }, (List<string>)MEP.Pipes.AllInsulationType(null)["name"]);
            var sizes = MEP.Pipes.SegmentSizes(null);
            Assert.Equal(new[] { 0.5, 0.45, 0.55 }, new[] { "NominalDiameter", "InnerDiameter", "OuterDiameter" }.Select(k => ((List<double>)sizes[k]).Single()));
            Assert.Equal(new[] { "Cold Water" }, (List<string>)MEP.Pipes.AllSystemtype(null)["name"]);
            // At (10,0,0) the node returns next's start, which is joined to the pipe; the pipe's
            // start at the origin is open, so the result is null.
            Assert.Same(End(next, 0), MEP.Pipes.FindConnectedTo(pipe.Wrap(), DS.Point.ByCoordinates(10, 0, 0)));
            Assert.Null(MEP.Pipes.FindConnectedTo(pipe.Wrap(), DS.Point.ByCoordinates(0, 0, 0)));
        }

        [Fact]
        public void DuctNodesListTypesSystemsInsulateAndConnectTerminals()
        {
            var doc = NewProject();
            // The test expects this round type to be listed as Round Taps.
            var duct = NewDuct(doc, new DuctType(doc, "Round Duct", "Taps", ConnectorProfileType.Round));
            var wrap = new DuctInsulationType(doc, "Wrap");
            var diffuser = new FamilySymbol(new Family(doc, "Diffuser", BuiltInCategory.OST_DuctTerminal), "600 x 600");
            diffuser.Activate();
            var terminal = doc.Create.NewFamilyInstance(new XYZ(5, 0, 2), diffuser, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

            Assert.Equal(new[] { "Round Taps" }, (List<string>)MEP.Ducts.AllDuctTypes(null)["nameTypes"]);
            // Ducts report Created where pipes report Executed; the 50 mm becomes 50 × 0.00328084
            // feet.
            Assert.Equal("Created", MEP.Ducts.AddInsulation(new List<Revit.Elements.Element> { duct.Wrap() }, wrap.Wrap(), 50)["Result"]);
            Assert.Equal(50 * 0.00328084, ((DuctInsulation)MEP.Ducts.GetInsulation(null, duct.Wrap()).InternalElement).Thickness, 9);
            Assert.Equal(new[] { "Wrap" }, (List<string>)MEP.Ducts.AllInsulationTypes(null)["name"]);
            Assert.Equal(new[] { "Wrap" }, (List<string>)MEP.Ducts.AllInsulation(null)["name"]);
            Assert.Equal(new[] { "Supply Air" }, (List<string>)MEP.Ducts.AllSystemTypes(null)["name"]);
            // Forces the transaction manager to close any open transaction before the connect node
            // runs.
            RevitServices.Transactions.TransactionManager.Instance.ForceCloseTransaction();
            Assert.Equal("Done", MEP.Ducts.ConnectAirTerminalOnDuct(duct.Wrap(), terminal.Wrap()));
            // A pipe in place of a duct gives null.
            Assert.Null(MEP.Ducts.ConnectAirTerminalOnDuct(NewPipe(doc, XYZ.Zero, XYZ.BasisX).Wrap(), terminal.Wrap()));
        }

        [Fact]
        public void DuctShapeIsReadFromTheTransitionsOfTheDuctType()
        {
            var doc = NewProject();
            var transition = new FamilySymbol(new Family(doc, "Transition", BuiltInCategory.OST_DuctFitting), "Standard");
            // Builds a duct type with the given transition parameters set to the one transition
            // family, draws a duct of it and asks for its shape.
            Func<string, BuiltInParameter[], string> shapeOf = (name, transitions) =>
            {
                var type = new DuctType(doc, name + " Duct", name, ConnectorProfileType.Invalid);
                foreach (var parameter in transitions) type.get_Parameter(parameter).Set(transition.Id);
                return MEP.Ducts.Shape(NewDuct(doc, type).Wrap());
            };

            // Expected outcomes: rect-oval plus the plain transition read as rectangular;
            // oval-round alone reads as round; oval-round plus rect-oval reads as oval; a pipe
            // reads as unknown.
            Assert.Equal("rectangular", shapeOf("Rectangular", new[] { BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_RECTOVAL_PARAM, BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_PARAM }));
            Assert.Equal("round", shapeOf("Round", new[] { BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_OVALROUND_PARAM }));
            Assert.Equal("oval", shapeOf("Oval", new[] { BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_OVALROUND_PARAM, BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_RECTOVAL_PARAM }));
            Assert.Equal("unknown", MEP.Ducts.Shape(NewPipe(doc, XYZ.Zero, XYZ.BasisX).Wrap()));
        }

        [Fact]
        public void CableTrayNodesDrawTraysByPointsAndByCurve()
        {
            var doc = NewProject();
            var ladder = new CableTrayType(doc, "Ladder").Wrap();
            var level = Level.Create(doc, 0);

            // Both trays use the Ladder type. The one by points ends at (5,0,3) and the one by
            // curve at (5,4,3).
            var byPoints = MEP.CableTrays.ByTwoPoints(DS.Point.ByCoordinates(0, 0, 3), DS.Point.ByCoordinates(5, 0, 3), ladder, level);
            var byCurve = MEP.CableTrays.ByCurve(Line.CreateBound(new XYZ(5, 0, 3), new XYZ(5, 4, 3)), ladder, level);

            Near(5, 0, 3, ((LocationCurve)byPoints.InternalElement.Location).Curve.GetEndPoint(1));
            Near(5, 4, 3, ((LocationCurve)byCurve.InternalElement.Location).Curve.GetEndPoint(1));
            Assert.Equal(new[] { ladder.Id, ladder.Id }, new[] { byPoints, byCurve }.Select(t => t.InternalElement.GetTypeId().IntegerValue));
        }

        [Fact]
        public void FittingNodesJoinConnectorsWithUnionsAndTransitions()
        {
            var doc = NewProject();
            var pipe = NewPipe(doc, XYZ.Zero, new XYZ(10, 0, 0));
            var next = NewPipe(doc, new XYZ(10, 0, 0), new XYZ(20, 0, 0));
            var last = NewPipe(doc, new XYZ(20, 0, 0), new XYZ(30, 0, 0));
            // 2/12 and 1/12 feet are 2 and 1 inches, so next and last differ in size and need a
            // transition.
            next.Diameter = 2.0 / 12;
            last.Diameter = 1.0 / 12;

            var union = MEP.Fitting.CreateUnionByConector(null, End(pipe, 1), End(next, 0));
            Assert.Equal("Union", union.Name);
            // The pipe's end is joined to the union alone.
            Assert.Contains(End(pipe, 1), MEP.Connectors.Closest(pipe.Wrap(), union));
            Assert.Equal(union.Id, End(pipe, 1).AllRefs.Single().Owner.Id.IntegerValue);
            Assert.Equal(new[] { "Executed" }, MEP.Fitting.CreateTransition(null, End(next, 1), End(last, 0)));
            Assert.Equal("Transition", End(last, 0).AllRefs.Single().Owner.Name);
            // A null connector gives None instead of a fitting.
            Assert.Equal(new[] { "None" }, MEP.Fitting.CreateTransition(null, null, End(last, 1)));
            // No transaction is left open in the document after the fitting nodes.
            Assert.False(doc.IsModifiable);
        }

        [Fact]
        public void CreateUnionPutsAUnionBetweenAlignedPipesAndAnElbowBetweenSquareOnes()
        {
            var doc = NewProject();
            var pipe = NewPipe(doc, XYZ.Zero, new XYZ(10, 0, 0));

            // A second pipe in line gets a union; one at right angles from the first pipe's start
            // gets an elbow.
            var union = MEP.Fitting.CreateUnion(pipe.Wrap(), NewPipe(doc, new XYZ(10, 0, 0), new XYZ(20, 0, 0)).Wrap());
            var elbow = MEP.Fitting.CreateUnion(pipe.Wrap(), NewPipe(doc, new XYZ(0, 0, 0), new XYZ(0, 10, 0)).Wrap());

            Assert.Equal("Union", union.Single().Name);
            Assert.Equal("Elbow", elbow.Single().Name);
        }

        [Fact]
        public void ConnectorNodesConnectDescribeAndDisconnect()
        {
            var doc = NewProject();
            // Connector id 3 maps to the name Weld.
            new FabricationConfiguration(doc, new Dictionary<int, string> { { 3, "Weld" } });
            var pipe = NewPipe(doc, XYZ.Zero, new XYZ(10, 0, 0));
            // Diameter 0.5 gives radius 0.25 at both ends.
            pipe.Diameter = 0.5;
            var next = NewPipe(doc, new XYZ(10, 0, 0), new XYZ(20, 0, 0));
            // Connector returns one list per manager, and Single takes this pipe's.
            var ends = MEP.Connectors.Connector(pipe.ConnectorManager).Single().ToList();

            Assert.Equal("Weld", MEP.Connectors.GetFabricationConnectorName(null, 3));
            Assert.Equal("Execute", MEP.Connectors.Connect(pipe.Wrap(), next.Wrap()));
            // A parallel pipe 5 away shares no end, so Connect returns the text "null".
            Assert.Equal("null", MEP.Connectors.Connect(pipe.Wrap(), NewPipe(doc, new XYZ(0, 5, 0), new XYZ(10, 5, 0)).Wrap()));
            Assert.Equal(new[] { false, true }, MEP.Connectors.IsConnected(ends));
            Assert.Same(ends[1], MEP.Connectors.GetConnectorClosestTo(ends, DS.Point.ByCoordinates(9, 0, 0)));
            // (9,0,0) is nearest end 1 at (10,0,0). That end is connected, so the open search
            // returns end 0.
            Assert.Same(ends[0], MEP.Connectors.GetOpenConnectorClosestTo(pipe.ConnectorManager.Connectors, DS.Point.ByCoordinates(9, 0, 0)));
            Assert.Equal(new[] { 0, 1 }, MEP.Connectors.Ids(ends));
            Assert.Equal(new[] { "0", "0" }, MEP.Connectors.Angle(ends));
            Assert.All(MEP.Connectors.Owner(ends), o => Assert.Equal(pipe.Id.IntegerValue, o.Id));
            Assert.Equal(new[] { "Round", "Round" }, MEP.Connectors.Sharp(ends).Select(s => s.ToString()));
            Assert.Equal(new[] { "", "" }, MEP.Connectors.Description(ends));
            Near(10, 0, 0, MEP.Connectors.Location(ends).Last());
            Assert.Equal(new[] { 0.25, 0.25 }, MEP.Connectors.Radius(ends));
            Assert.Equal(0.5, MEP.Connectors.ConnectorDim(ends[0]));
            Assert.Equal(pipe.MEPSystem.Id.IntegerValue, MEP.Connectors.System(ends).First().Id);
            Assert.Equal(PipeSystemType.DomesticColdWater, MEP.Connectors.SystemType(ends[0]));
            Assert.Equal("Cold Water", MEP.Connectors.SystemType(null, ends).First().Name);
            // A cable tray connector has no pipe system, so SystemType gives null for it and
            // Radius gives null for the whole list.
            var tray = End(CableTray.Create(doc, new CableTrayType(doc, "Ladder").Id, XYZ.Zero, XYZ.BasisX, ElementId.InvalidElementId), 0);
            Assert.Equal(new[] { null, "Cold Water" }, MEP.Connectors.SystemType(null, new List<Connector> { tray, ends[0] }).Select(t => t?.Name));
            Assert.Null(MEP.Connectors.Radius(new List<Connector> { ends[0], tray }));
            // Closest lists next's connector first, then the pipe's.
            Assert.Equal(new[] { End(next, 0), ends[1] }, MEP.Connectors.Closest(pipe.Wrap(), next.Wrap()));
            // Disconnect returns true when it breaks the link, and false once no link is left.
            Assert.True(MEP.Connectors.Disconnect(null, ends[1], End(next, 0)));
            Assert.False(ends[1].IsConnected);
            Assert.False(MEP.Connectors.Disconnect(null, ends[1], End(next, 0)));
        }

        [Fact]
        public void CheckDirectionIsTrueForFacingConnectorsOnlyAndRefusesANullConnector()
        {
            var doc = NewProject();
            var pipe = NewPipe(doc, XYZ.Zero, new XYZ(10, 0, 0));

            // Facing ends on one line give true; the second pipe runs along Y, so its start faces
            // another way.
            Assert.True(MEP.Connectors.CheckDirection(End(pipe, 1), End(NewPipe(doc, new XYZ(10, 0, 0), new XYZ(20, 0, 0)), 0)));
            Assert.False(MEP.Connectors.CheckDirection(End(pipe, 1), End(NewPipe(doc, new XYZ(10, 0, 0), new XYZ(10, 10, 0)), 0)));
            Assert.Throws<NullReferenceException>(() => MEP.Connectors.CheckDirection(null, End(pipe, 0)));
        }

        [Fact]
        public void StartAndEndConnectorAreAtTheStartAndEndOfEachKindOfCurve()
        {
            var doc = NewProject();
            XYZ start = new XYZ(1, 2, 3), end = new XYZ(4, 2, 3);
            // One curve of each MEP kind, all from (1,2,3) to (4,2,3).
            var curves = new MEPCurve[]
            {
                NewPipe(doc, start, end),
                Duct.Create(doc, new MechanicalSystemType(doc, "Supply", DuctSystemType.SupplyAir).Id, new DuctType(doc, "Duct", "Duct", ConnectorProfileType.Rectangular).Id, ElementId.InvalidElementId, start, end),
                CableTray.Create(doc, new CableTrayType(doc, "Ladder").Id, start, end, ElementId.InvalidElementId),
                Conduit.Create(doc, new ConduitType(doc, "EMT").Id, start, end, ElementId.InvalidElementId)
            };

            Assert.All(curves, c => Assert.Same(End(c, 0), MEP.Connectors.StartConnector(c.Wrap())));
            Assert.All(curves, c => Assert.Same(End(c, 1), MEP.Connectors.EndConnector(c.Wrap())));
        }
    }
}
