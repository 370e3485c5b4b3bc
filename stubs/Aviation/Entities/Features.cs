// Stand-in for the point features of the outside Garvelix.Aviation library: obstructions, spot
// elevations, mountain passes, points of interest, tunnel entrances, instrument approach fans,
// name points, road labels and the maximum elevation figure layer.
using System;
using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public enum ObstructionType
    {
        Unknown,
        Building,
        TallBuilding,
        Chimney,
        Stack,
        Tower,
        Mast,
        MastPowerlinesAttached,
        MastPowerlinesFreestanding,
        PowerNetworkCablePoint,
        ProtectedTransmissionPylon,
        Antenna,
        SpirePinnacle,
        Steeple,
        Cable,
        CableCar,
        Turbine,
        WindTurbine,
        WindTurbineGroup,
        WindTurbineFarm,
        WindFarm,
        WindFarmSingle
    }

    public enum ObstructionLit
    {
        Unknown,
        Unlit,
        Lit
    }

    public enum TunnelEntranceType
    {
        Road,
        Railway
    }

    /// <summary>
    /// An obstruction: type, height above ground and altitude of its top (ft), lighting, how many
    /// obstructions the symbol stands for, and the obstruction a cable connects it to (if any).
    /// </summary>
    public partial class Obstruction : Entity
    {
        readonly ObstructionType type;
        readonly int height;
        readonly int altitude;
        readonly ObstructionLit lit;
        readonly int count;

        public Obstruction(string name, EarthPosition position, ObstructionType type, int height, int altitude, ObstructionLit lit, int count)
            : base(name ?? string.Empty, new PositionGeometry(position))
        {
            this.type = type;
            this.height = height;
            this.altitude = altitude;
            this.lit = lit;
            this.count = count;
        }

        public ObstructionType Type { get { return type; } }
        public int Height { get { return height; } }
        public int Altitude { get { return altitude; } }
        public ObstructionLit Lit { get { return lit; } }
        public int Count { get { return count; } }

        /// <summary>The obstruction at the other end of a cable from this one, null when none.</summary>
        public Obstruction ConnectedTo { get; set; }

        public override string ToString(EntityInformationFormattingType format)
        {
            string kind = count > 1 ? EntityText.Words(type) + " (" + count.ToString(CultureInfo.InvariantCulture) + ")" : EntityText.Words(type);
            return new EntityText("Obstruction: " + kind, Name, string.Empty)
                .Add("Height", height.ToString(CultureInfo.InvariantCulture) + " ft AGL")
                .Add("Altitude", altitude.ToString(CultureInfo.InvariantCulture) + " ft AMSL")
                .Add("Lighting", lit == ObstructionLit.Unknown ? string.Empty : EntityText.Words(lit))
                .AddPosition(Position)
                .Format(format);
        }
    }

    /// <summary>A feature of the geography at one point (a name, a pass, a tunnel entrance...).</summary>
    public abstract partial class PointGeography : Entity
    {
        protected PointGeography(string name, EarthPosition position)
            : base(name ?? string.Empty, new PositionGeometry(position))
        {
        }

        protected abstract string KindName { get; }

        internal virtual void Describe(EntityText text)
        {
        }

        public override string ToString(EntityInformationFormattingType format)
        {
            EntityText text = new EntityText(KindName, Name, string.Empty);
            Describe(text);
            return text.AddPosition(Position).Format(format);
        }
    }

    /// <summary>A charted spot height, elevation in feet.</summary>
    public partial class SpotElevation : PointGeography
    {
        readonly int elevation;

        public SpotElevation(string name, EarthPosition position, int elevation)
            : base(name, position)
        {
            this.elevation = elevation;
        }

        public int Elevation { get { return elevation; } }

        protected override string KindName { get { return "Spot elevation"; } }

        internal override void Describe(EntityText text)
        {
            text.Add("Elevation", elevation.ToString(CultureInfo.InvariantCulture) + " ft");
        }
    }

    /// <summary>A mountain pass and, where known, the direction it runs (degrees true, NaN when unknown).</summary>
    public partial class MountainPass : PointGeography
    {
        readonly float angleInDegrees;

        public MountainPass(string name, EarthPosition position, float angleInDegrees)
            : base(name, position)
        {
            this.angleInDegrees = angleInDegrees;
        }

        public bool HasAngle { get { return !float.IsNaN(angleInDegrees); } }
        public float AngleInDegrees { get { return angleInDegrees; } }

        protected override string KindName { get { return "Mountain pass"; } }

        internal override void Describe(EntityText text)
        {
            text.Add("Direction", angleInDegrees, "°");
        }
    }

    /// <summary>A named landmark shown on the chart.</summary>
    public partial class PointOfInterest : PointGeography
    {
        public PointOfInterest(string name, EarthPosition position)
            : base(name, position)
        {
        }

        protected override string KindName { get { return "Point of interest"; } }
    }

    /// <summary>The entrance of a road or railway tunnel, facing AngleInDegrees (true).</summary>
    public partial class TunnelEntrance : PointGeography
    {
        readonly TunnelEntranceType type;
        readonly int angleInDegrees;

        public TunnelEntrance(string name, EarthPosition position, TunnelEntranceType type, int angleInDegrees)
            : base(name, position)
        {
            this.type = type;
            this.angleInDegrees = angleInDegrees;
        }

        public TunnelEntranceType Type { get { return type; } }
        public int AngleInDegrees { get { return angleInDegrees; } }

        protected override string KindName { get { return type == TunnelEntranceType.Railway ? "Railway tunnel entrance" : "Road tunnel entrance"; } }

        internal override void Describe(EntityText text)
        {
            text.Add("Facing", angleInDegrees, "°");
        }
    }

    /// <summary>
    /// The fan charted at the start of an instrument approach: from the runway threshold
    /// (Position) out to EndPosition along the approach track AngleInDegrees (true).
    /// </summary>
    public partial class InstrumentApproachFan : PointGeography
    {
        readonly EarthPosition endPosition;
        readonly float angleInDegrees;

        public InstrumentApproachFan(string name, EarthPosition position, EarthPosition endPosition, float angleInDegrees)
            : base(name, position)
        {
            this.endPosition = endPosition;
            this.angleInDegrees = angleInDegrees;
        }

        public EarthPosition EndPosition { get { return endPosition; } }
        public float AngleInDegrees { get { return angleInDegrees; } }

        protected override string KindName { get { return "Instrument approach"; } }

        internal override void Describe(EntityText text)
        {
            text.Add("Track", angleInDegrees, "°");
        }
    }

    /// <summary>A place name charted at a point, with the kind of name it is.</summary>
    public partial class NamePoint : PointGeography
    {
        readonly SceneryLabelType type;

        public NamePoint(string name, EarthPosition position, SceneryLabelType type)
            : base(name, position)
        {
            this.type = type;
        }

        public SceneryLabelType Type { get { return type; } }

        protected override string KindName { get { return "Place name"; } }
    }

    /// <summary>A road number charted beside a road.</summary>
    public partial class RoadLabel : PointGeography
    {
        readonly string label;
        readonly RoadType type;

        public RoadLabel(string label, EarthPosition position, RoadType type)
            : base(label, position)
        {
            this.label = label ?? string.Empty;
            this.type = type;
        }

        public string Label { get { return label; } }
        public RoadType Type { get { return type; } }

        protected override string KindName { get { return "Road"; } }
    }

    /// <summary>
    /// The layer of maximum elevation figures over an area; the figures themselves come from the
    /// data manager's MEF service when it is drawn.
    /// </summary>
    public partial class MaximumElevationFigureEntity : Entity
    {
        public MaximumElevationFigureEntity(Geometry geometry)
            : base("Maximum elevation figures", geometry)
        {
        }

        public override string ToString(EntityInformationFormattingType format)
        {
            return new EntityText("Maximum elevation figures", Name, string.Empty).Format(format);
        }
    }
}
