// Stand-in for the reporting point, user waypoint and town entities of the outside
// Garvelix.Aviation library.
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public enum VisualReportingPointType
    {
        Visual,
        MandatoryReportingPoint,
        CoordinatePoint,
        Instrument
    }

    public enum UserWaypointSymbol
    {
        BlueDot,
        Circle,
        Square,
        Lozenge,
        Plus,
        Cross
    }

    /// <summary>
    /// How important a town is, most important first. The chart styles name the levels
    /// differently, so the names of a level share its value.
    /// </summary>
    public enum TownImportance
    {
        Level1 = 1,
        Capital = 1,
        Level2 = 2,
        Primary = 2,
        Major = 2,
        City = 2,
        Level3 = 3,
        Level4 = 4,
        Village = 4
    }

    /// <summary>A point pilots report at; ChartName is the label printed on the chart.</summary>
    public abstract partial class ReportingPoint : Waypoint
    {
        protected ReportingPoint(string identifier, string name, EarthPosition position)
            : base(identifier, name, position)
        {
        }

        public string ChartName { get { return Name.Length > 0 ? Name : Identifier; } }
    }

    /// <summary>
    /// A visual reporting point: position, identifier, name, type, flags and the identifier of the
    /// aerodrome or airspace it belongs to (empty when none).
    /// </summary>
    public partial class VisualReportingPoint : ReportingPoint
    {
        readonly VisualReportingPointType type;
        readonly WaypointFlags flags;
        readonly string associatedEntity;

        public VisualReportingPoint(EarthPosition position, string identifier, string name, VisualReportingPointType type,
            WaypointFlags flags, string associatedEntity)
            : base(identifier, name, position)
        {
            this.type = type;
            this.flags = flags;
            this.associatedEntity = associatedEntity ?? string.Empty;
        }

        public VisualReportingPointType Type { get { return type; } }
        public WaypointFlags Flags { get { return flags; } }
        public string AssociatedEntity { get { return associatedEntity; } }

        protected override string KindName
        {
            get { return type == VisualReportingPointType.MandatoryReportingPoint ? "Mandatory reporting point" : "Visual reporting point"; }
        }

        internal override void Describe(EntityText text)
        {
            text.Add("For", associatedEntity);
        }
    }

    /// <summary>An instrument (IFR) reporting point, a named fix.</summary>
    public partial class InstrumentReportingPoint : ReportingPoint
    {
        public InstrumentReportingPoint(string identifier, EarthPosition position)
            : base(identifier, identifier, position)
        {
        }

        protected override string KindName { get { return "Instrument reporting point"; } }
    }

    /// <summary>A waypoint the user made, drawn with the symbol the user chose.</summary>
    public partial class UserWaypoint : Waypoint
    {
        readonly UserWaypointSymbol symbol;

        public UserWaypoint(string identifier, string name, EarthPosition position, UserWaypointSymbol symbol = UserWaypointSymbol.BlueDot)
            : base(identifier, name, position)
        {
            this.symbol = symbol;
        }

        public UserWaypointSymbol Symbol { get { return symbol; } }

        protected override string KindName { get { return "User waypoint"; } }
    }

    /// <summary>A town or city, with how important it is.</summary>
    public partial class Town : Waypoint
    {
        readonly TownImportance importance;

        public Town(string name, EarthPosition position, TownImportance importance)
            : base(string.Empty, name, position)
        {
            this.importance = importance;
        }

        public TownImportance Importance { get { return importance; } }

        protected override string KindName { get { return "Town"; } }

        internal override void Describe(EntityText text)
        {
            text.Add("Importance", "Level " + ((int)importance).ToString());
        }
    }
}
