// Stand-in for Autodesk Revit's API, MEP: pipes, ducts, cable trays and conduits with their connectors,
// types, systems, insulation, segments and fittings, and fabrication parts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public enum ConnectorType { End, Curve, Physical }

    public enum ConnectorProfileType { Invalid, Round, Rectangular, Oval }

    public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }

    public class ConnectorSet : ItemSet<Connector>
    {
        internal ConnectorSet() : base(new Connector[0]) { }

        public bool IsEmpty { get { return Size == 0; } }
        public bool Contains(Connector connector) { return Items.Contains(connector); }
        public bool Insert(Connector connector) { if (Contains(connector)) return false; Items.Add(connector); return true; }
        internal void Erase(Connector connector) { Items.Remove(connector); }
    }

    // The connectors of a family instance, such as a fitting.
    public class MEPModel
    {
        internal MEPModel() { }

        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
    }

    public class ConnectorManager
    {
        internal ConnectorManager(params Connector[] connectors)
        {
            foreach (var connector in connectors) Connectors.Insert(connector);
        }

        public ConnectorSet Connectors { get; } = new ConnectorSet();
    }

    // A connector at an end of a curve, or of a fitting, where it takes the size of the connector it was fitted to.
    public class Connector
    {
        private readonly Func<XYZ> origin, direction;
        private readonly Connector fittedTo;
        private readonly ConnectorSet refs = new ConnectorSet();

        internal Connector(Element owner, int id, Func<XYZ> origin, Func<XYZ> direction, Connector fittedTo = null)
        {
            Owner = owner; Id = id; this.origin = origin; this.direction = direction; this.fittedTo = fittedTo;
        }

        private MEPCurve Curve { get { return Owner as MEPCurve; } }

        public Element Owner { get; }
        public int Id { get; }
        public XYZ Origin { get { return origin(); } }
        public ConnectorType ConnectorType { get { return ConnectorType.End; } }
        public Domain Domain { get { return Curve?.Domain ?? fittedTo.Domain; } }
        public ConnectorProfileType Shape { get { return Curve?.Shape ?? fittedTo.Shape; } }
        public double Radius
        {
            get
            {
                if (Shape != ConnectorProfileType.Round) throw new InvalidOperationException("The connector is not round");
                return Curve != null ? Curve.Diameter / 2 : fittedTo.Radius;
            }
        }
        public double Height { get { return Curve?.Height ?? fittedTo.Height; } }
        public double Angle { get { return 0; } }
        public string Description { get { return ""; } }
        public MEPSystem MEPSystem { get { return Curve != null ? Curve.MEPSystem : fittedTo.MEPSystem; } }
        public bool IsConnected { get { return !refs.IsEmpty; } }

        public ConnectorSet AllRefs
        {
            get
            {
                var all = new ConnectorSet();
                foreach (var connector in refs) all.Insert(connector);
                return all;
            }
        }

        // Its origin, with Z pointing out of the element.
        public Transform CoordinateSystem
        {
            get
            {
                var z = direction();
                // Only the origin and Z follow Revit here; X is one perpendicular derived from Z,
                // not the axis Revit takes from the element or its family.
                var x = (Math.Abs(z.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(z).Normalize();
                return new Transform { Origin = Origin, BasisX = x, BasisY = z.CrossProduct(x), BasisZ = z };
            }
        }

        private MEPSystemType SystemType { get { return MEPSystem == null ? null : Owner.Document.GetElement(MEPSystem.GetTypeId()) as MEPSystemType; } }

        public PipeSystemType PipeSystemType { get { return (SystemType as PipingSystemType)?.SystemType ?? PipeSystemType.UndefinedSystemType; } }
        public DuctSystemType DuctSystemType { get { return (SystemType as MechanicalSystemType)?.SystemType ?? DuctSystemType.UndefinedSystemType; } }
        /// <summary>
        /// Always undefined in this stub; Revit reports the electrical system type of a connector
        /// that has one.
        /// </summary>
        public ElectricalSystemType ElectricalSystemType { get { return ElectricalSystemType.UndefinedSystemType; } }

        public void ConnectTo(Connector connector)
        {
            if (refs.Contains(connector)) throw new InvalidOperationException("The connectors are already connected");
            refs.Insert(connector);
            connector.refs.Insert(this);
        }

        public void DisconnectFrom(Connector connector)
        {
            if (!refs.Contains(connector)) throw new InvalidOperationException("The connectors are not connected");
            refs.Erase(connector);
            connector.refs.Erase(this);
        }
    }

    public class MEPSystem : Element
    {
        internal MEPSystem(Document document, BuiltInCategory category, ElementId systemTypeId)
            : base(document, category, document.GetElement(systemTypeId).Name)
        {
            ChangeTypeId(systemTypeId);
        }

        // The document's system of that type, made the first time a curve is drawn in it.
        internal static MEPSystem Of(Document document, BuiltInCategory category, ElementId systemTypeId)
        {
            // Every curve of one system type shares a single system here, connected or not; Revit
            // keeps a separate system for each network of connected elements.
            return document.Elements.OfType<MEPSystem>().FirstOrDefault(s => s.GetTypeId() == systemTypeId)
                ?? new MEPSystem(document, category, systemTypeId);
        }
    }

    public abstract class MEPSystemType : ElementType
    {
        protected MEPSystemType(Document document, BuiltInCategory category, string name) : base(document, category, "System Type", name) { }
    }

    // A pipe, duct, cable tray or conduit: a line with a connector at each end, pointing out along it.
    public abstract class MEPCurve : Element
    {
        protected MEPCurve(Document document, BuiltInCategory category, ElementId typeId, XYZ start, XYZ end, MEPSystem system)
            : base(document, category, "")
        {
            ChangeTypeId(typeId);
            Location = new LocationCurve(Line.CreateBound(start, end));
            MEPSystem = system;
            Func<int, XYZ> endPoint = i => ((LocationCurve)Location).Curve.GetEndPoint(i);
            ConnectorManager = new ConnectorManager(
                new Connector(this, 0, () => endPoint(0), () => (endPoint(0) - endPoint(1)).Normalize()),
                new Connector(this, 1, () => endPoint(1), () => (endPoint(1) - endPoint(0)).Normalize()));
        }

        public override string Name { get { return Document.GetElement(GetTypeId())?.Name ?? base.Name; } set { base.Name = value; } }
        public ConnectorManager ConnectorManager { get; }
        public MEPSystem MEPSystem { get; }
        /// <summary>
        /// Diameter and Height start at zero here and change only when set, whereas Revit gives a
        /// new pipe or duct a size from its type.
        /// </summary>
        public double Diameter { get; set; }
        public double Height { get; set; }

        internal abstract Domain Domain { get; }
        internal abstract ConnectorProfileType Shape { get; }
    }

    public class MEPSize
    {
        /// <summary>
        /// The two usage flags are dropped here; Revit's MEPSize keeps them as UsedInSizeLists and
        /// UsedInSizing.
        /// </summary>
        public MEPSize(double nominalDiameter, double innerDiameter, double outerDiameter, bool usedInSizeLists, bool usedInSizing)
        {
            NominalDiameter = nominalDiameter; InnerDiameter = innerDiameter; OuterDiameter = outerDiameter;
        }

        public double NominalDiameter { get; }
        public double InnerDiameter { get; }
        public double OuterDiameter { get; }
    }

    public class Segment : Element
    {
        private readonly List<MEPSize> sizes = new List<MEPSize>();

        public Segment(Document document, string name) : base(document, BuiltInCategory.INVALID, name) { }

        public void AddSize(MEPSize size) { sizes.Add(size); }
        public ICollection<MEPSize> GetSizes() { return sizes.ToList(); }
    }

    public abstract class InsulationLiningBase : Element
    {
        protected InsulationLiningBase(Document document, BuiltInCategory category, ElementId hostId, ElementId typeId, double thickness)
            : base(document, category, document.GetElement(typeId).Name)
        {
            HostElementId = hostId;
            DependsOn = hostId;
            Thickness = thickness;
            ChangeTypeId(typeId);
        }

        public ElementId HostElementId { get; }
        public double Thickness { get; set; }
    }

    public class FabricationPart : Element
    {
        public FabricationPart(Document document, string name) : base(document, BuiltInCategory.OST_FabricationPipework, name) { }
    }

    public class FabricationConfiguration
    {
        private readonly IDictionary<int, string> connectorNames;

        // The fabrication configuration loaded into the document, with the names of its connectors.
        public FabricationConfiguration(Document document, IDictionary<int, string> connectorNames)
        {
            this.connectorNames = connectorNames;
            document.FabricationConfiguration = this;
        }

        public static FabricationConfiguration GetFabricationConfiguration(Document document) { return document.FabricationConfiguration; }

        public string GetFabricationConnectorName(int connectorId)
        {
            string name;
            return connectorNames.TryGetValue(connectorId, out name) ? name : "";
        }
    }

    public static class FabricationUtils
    {
        // Writes the fabrication parts to a PCF file; anything else is refused.
        public static void ExportToPCF(Document document, IList<ElementId> ids, string filename)
        {
            var parts = ids.Select(document.GetElement).ToList();
            if (parts.Any(p => !(p is FabricationPart))) throw new Exceptions.ArgumentException("Only fabrication parts can be exported to PCF");
            // Only a two-line header and a component line with a description per part are written,
            // far less than the geometry and details in the PCF file Revit exports.
            File.WriteAllLines(filename, new[] { "ISOGEN-FILES ISOGEN.FLS", "UNITS-BORE INCH" }
                .Concat(parts.SelectMany(p => new[] { "COMPONENT " + p.Id, "    ITEM-DESCRIPTION " + p.Name })));
        }
    }

    public partial class Document
    {
        internal FabricationConfiguration FabricationConfiguration { get; set; }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType { UndefinedSystemType, SupplyHydronic, ReturnHydronic, DomesticHotWater, DomesticColdWater, Sanitary, OtherPipe }

    public class PipeType : ElementType
    {
        public PipeType(Document document, string name) : base(document, BuiltInCategory.OST_PipeCurves, "Pipe Types", name) { }
    }

    public class PipingSystemType : MEPSystemType
    {
        public PipingSystemType(Document document, string name, PipeSystemType systemType) : base(document, BuiltInCategory.OST_PipingSystem, name)
        {
            SystemType = systemType;
        }

        internal PipeSystemType SystemType { get; }
    }

    public class Pipe : MEPCurve
    {
        private Pipe(Document document, ElementId systemTypeId, ElementId pipeTypeId, XYZ start, XYZ end)
            : base(document, BuiltInCategory.OST_PipeCurves, pipeTypeId, start, end, MEPSystem.Of(document, BuiltInCategory.OST_PipingSystem, systemTypeId)) { }

        /// <summary>
        /// The level is ignored here, so the pipe gets none of the reference level Revit gives it.
        /// </summary>
        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            return new Pipe(document, systemTypeId, pipeTypeId, startPoint, endPoint);
        }

        internal override Domain Domain { get { return Domain.DomainPiping; } }
        internal override ConnectorProfileType Shape { get { return ConnectorProfileType.Round; } }
    }

    public class PipeInsulationType : ElementType
    {
        public PipeInsulationType(Document document, string name) : base(document, BuiltInCategory.OST_PipeInsulations, "Pipe Insulation", name) { }
    }

    public class PipeInsulation : InsulationLiningBase
    {
        private PipeInsulation(Document document, ElementId pipeId, ElementId typeId, double thickness)
            : base(document, BuiltInCategory.OST_PipeInsulations, pipeId, typeId, thickness) { }

        public static PipeInsulation Create(Document document, ElementId pipeOrContentElementId, ElementId pipeInsulationTypeId, double thickness)
        {
            return new PipeInsulation(document, pipeOrContentElementId, pipeInsulationTypeId, thickness);
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public enum DuctSystemType { UndefinedSystemType, SupplyAir, ReturnAir, ExhaustAir, OtherAir }

    public class DuctType : ElementType
    {
        // The RBS_CURVETYPE_MULTISHAPE_TRANSITION_* parameters name the transitions to other shapes, none at first.
        public DuctType(Document document, string familyName, string name, ConnectorProfileType shape)
            : base(document, BuiltInCategory.OST_DuctCurves, familyName, name)
        {
            Shape = shape;
            foreach (var parameter in new[] { BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_OVALROUND_PARAM,
                BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_RECTOVAL_PARAM, BuiltInParameter.RBS_CURVETYPE_MULTISHAPE_TRANSITION_PARAM })
                new Parameter(this, parameter, StorageType.ElementId).Set(ElementId.InvalidElementId);
        }

        public ConnectorProfileType Shape { get; }
    }

    public class MechanicalSystemType : MEPSystemType
    {
        public MechanicalSystemType(Document document, string name, DuctSystemType systemType) : base(document, BuiltInCategory.OST_DuctSystem, name)
        {
            SystemType = systemType;
        }

        internal DuctSystemType SystemType { get; }
    }

    public class Duct : MEPCurve
    {
        private Duct(Document document, ElementId systemTypeId, ElementId ductTypeId, XYZ start, XYZ end)
            : base(document, BuiltInCategory.OST_DuctCurves, ductTypeId, start, end, MEPSystem.Of(document, BuiltInCategory.OST_DuctSystem, systemTypeId)) { }

        /// <summary>
        /// The level is ignored here too, unlike in Revit.
        /// </summary>
        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            return new Duct(document, systemTypeId, ductTypeId, startPoint, endPoint);
        }

        internal override Domain Domain { get { return Domain.DomainHvac; } }
        internal override ConnectorProfileType Shape { get { return ((DuctType)Document.GetElement(GetTypeId())).Shape; } }
    }

    public class DuctInsulationType : ElementType
    {
        public DuctInsulationType(Document document, string name) : base(document, BuiltInCategory.OST_DuctInsulations, "Duct Insulation", name) { }
    }

    public class DuctInsulation : InsulationLiningBase
    {
        private DuctInsulation(Document document, ElementId ductId, ElementId typeId, double thickness)
            : base(document, BuiltInCategory.OST_DuctInsulations, ductId, typeId, thickness) { }

        public static DuctInsulation Create(Document document, ElementId ductOrContentElementId, ElementId ductInsulationTypeId, double thickness)
        {
            return new DuctInsulation(document, ductOrContentElementId, ductInsulationTypeId, thickness);
        }
    }

    public static class MechanicalUtils
    {
        // Refuses, as Revit does, anything but a duct and an air terminal, and a document with no transaction open.
        public static bool ConnectAirTerminalOnDuct(Document document, ElementId airTerminalId, ElementId ductId)
        {
            if (!document.IsModifiable) throw new InvalidOperationException("The document has no transaction open");
            if (!(document.GetElement(ductId) is Duct)) throw new Exceptions.ArgumentException("The element is not a duct");
            if (document.GetElement(airTerminalId)?.Category?.Id != new ElementId(BuiltInCategory.OST_DuctTerminal))
                throw new Exceptions.ArgumentException("The element is not an air terminal");
            // Once the checks pass, it returns true without joining anything, where Revit connects
            // the terminal to the duct.
            return true;
        }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public enum ElectricalSystemType { UndefinedSystemType, PowerCircuit, Data }

    public class CableTrayType : ElementType
    {
        public CableTrayType(Document document, string name) : base(document, BuiltInCategory.OST_CableTray, "Cable Tray", name) { }
    }

    public class ConduitType : ElementType
    {
        public ConduitType(Document document, string name) : base(document, BuiltInCategory.OST_Conduit, "Conduit", name) { }
    }

    public class CableTray : MEPCurve
    {
        private CableTray(Document document, ElementId typeId, XYZ start, XYZ end) : base(document, BuiltInCategory.OST_CableTray, typeId, start, end, null) { }

        /// <summary>
        /// The level is ignored here too, unlike in Revit.
        /// </summary>
        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            return new CableTray(document, cableTrayType, startPoint, endPoint);
        }

        internal override Domain Domain { get { return Domain.DomainCableTrayConduit; } }
        internal override ConnectorProfileType Shape { get { return ConnectorProfileType.Rectangular; } }
    }

    public class Conduit : MEPCurve
    {
        private Conduit(Document document, ElementId typeId, XYZ start, XYZ end) : base(document, BuiltInCategory.OST_Conduit, typeId, start, end, null) { }

        /// <summary>
        /// The level is ignored here too, unlike in Revit.
        /// </summary>
        public static Conduit Create(Document document, ElementId conduitTypeId, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            return new Conduit(document, conduitTypeId, startPoint, endPoint);
        }

        internal override Domain Domain { get { return Domain.DomainCableTrayConduit; } }
        internal override ConnectorProfileType Shape { get { return ConnectorProfileType.Round; } }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2) { return Fitting("Union", connector1, connector2); }
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) { return Fitting("Elbow", connector1, connector2); }
        public FamilyInstance NewTransitionFitting(Connector connector1, Connector connector2) { return Fitting("Transition", connector1, connector2); }

        // A fitting between the two connectors, joined to both.
        private FamilyInstance Fitting(string kind, Connector connector1, Connector connector2)
        {
            // Conduits fall into the cable tray fitting category here, where Revit gives conduit
            // fittings a conduit fitting category of their own.
            var category = connector1.Domain == Domain.DomainPiping ? BuiltInCategory.OST_PipeFitting
                : connector1.Domain == Domain.DomainHvac ? BuiltInCategory.OST_DuctFitting : BuiltInCategory.OST_CableTrayFitting;
            // The fitting is a bare instance at the first connector, named by its kind, with no
            // family chosen and no check that the connectors can take such a fitting, both of
            // which Revit does before it places one.
            var fitting = new FamilyInstance(document, category, kind, connector1.Origin);
            var ends = new[] { connector1, connector2 };
            for (var i = 0; i < ends.Length; i++)
            {
                var end = ends[i];
                var connector = new Connector(fitting, i, () => end.Origin, () => end.CoordinateSystem.BasisZ.Negate(), end);
                fitting.MEPModel.ConnectorManager.Connectors.Insert(connector);
                end.ConnectTo(connector);
            }
            return fitting;
        }
    }
}
