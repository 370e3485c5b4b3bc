// Stand-in for the line and area geography entities of the outside Garvelix.Aviation library:
// roads, rivers, railways, ground cover, terrain, trees, built-up areas, sand and name lines.
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public enum RoadType
    {
        Motorway,
        Primary,
        MajorRoad,
        A,
        B,
        C,
        Minor,
        Track,
        TrackPath,
        Path,
        Railway
    }

    public enum RiverType
    {
        River,
        RiverStrahler,
        RiverWallingford_EWUM,
        RiverMDB,
        RiverAir,
        Coastline
    }

    [Flags]
    public enum RailwayFlags
    {
        None = 0,
        InTunnel = 1,
        Tunnel = InTunnel
    }

    public enum GroundCoverType
    {
        Other,
        Urban, CityUrban, Town, BuiltUp, BuiltUpArea, NoncontiguousBuiltupArea,
        Trees, Forest, MixedForest, WoodedArea, MisfittingWood, thickforest,
        Water, BigWater, FreshWater, SaltWater, Lake, Reservoir, ReservoirDam, ReservoirOrLock, Estuary, WetLand,
        Sand, Desert, bareland, crops,
        Airport, Military, Parachute, Windfarm,
        Cloud, Fog
    }

    /// <summary>Order matters: ranges of these values are tested (see the chart renderers).</summary>
    public enum SceneryLabelType
    {
        Other,
        TownHouseOtherBuildings,
        TownCity,
        AirportMilitaryLarge,
        AirportCivilMedium,
        WaterNameBodyOfWater,
        Hills,
        Hill01, Hill02, Hill03, Hill04, Hill05, Hill06,
        Mountain01, Mountain02, Mountain03, Mountain04, Mountain05, Mountain06,
        Desert01, Desert02, Desert03,
        Forests
    }

    /// <summary>A line or area of geography with a two-dimensional geometry.</summary>
    public abstract partial class GeographyEntity : Entity
    {
        protected GeographyEntity(string name, TwoDimensionalGeometry geometry)
            : base(name ?? string.Empty, geometry)
        {
        }

        /// <summary>The feature's outline, as the map's area and line drawing takes it.</summary>
        public new TwoDimensionalGeometry Geometry
        {
            get { return (TwoDimensionalGeometry)base.Geometry; }
        }

        protected abstract string KindName { get; }

        public override string ToString(EntityInformationFormattingType format)
        {
            return new EntityText(KindName, Name, string.Empty).Format(format);
        }
    }

    /// <summary>A road of a type, with or without a central median (dual carriageway).</summary>
    public partial class Road : GeographyEntity
    {
        readonly RoadType type;
        readonly bool median;

        public Road(RoadType type, bool median, TwoDimensionalGeometry geometry)
            : base(string.Empty, geometry)
        {
            this.type = type;
            this.median = median;
        }

        public RoadType Type { get { return type; } }
        public bool Median { get { return median; } }

        protected override string KindName { get { return median ? EntityText.Words(type) + " road (dual)" : EntityText.Words(type) + " road"; } }
    }

    public partial class River : GeographyEntity
    {
        readonly RiverType type;

        public River(string name, RiverType type, TwoDimensionalGeometry geometry)
            : base(name, geometry)
        {
            this.type = type;
        }

        public RiverType Type { get { return type; } }

        protected override string KindName { get { return type == RiverType.Coastline ? "Coastline" : "River"; } }
    }

    public partial class Railway : GeographyEntity
    {
        readonly RailwayFlags flags;

        public Railway(RailwayFlags flags, TwoDimensionalGeometry geometry)
            : base(string.Empty, geometry)
        {
            this.flags = flags;
        }

        public RailwayFlags Flags { get { return flags; } }

        protected override string KindName { get { return (flags & RailwayFlags.InTunnel) != 0 ? "Railway (in tunnel)" : "Railway"; } }
    }

    /// <summary>An area of ground cover of one type (water, woods, town...).</summary>
    public partial class GroundCover : GeographyEntity
    {
        readonly GroundCoverType type;

        public GroundCover(string name, GroundCoverType type, TwoDimensionalGeometry geometry)
            : base(name, geometry)
        {
            this.type = type;
        }

        public GroundCoverType Type { get { return type; } }

        protected override string KindName { get { return EntityText.Words(type); } }
    }

    /// <summary>A land polygon; the land background is drawn inside it.</summary>
    public partial class TerrainGeography : GeographyEntity
    {
        public TerrainGeography(PolygonGeometry geometry)
            : base(string.Empty, geometry)
        {
        }

        protected override string KindName { get { return "Land"; } }
    }

    public partial class TreesGeography : GeographyEntity
    {
        public TreesGeography(string name, TwoDimensionalGeometry geometry)
            : base(name, geometry)
        {
        }

        protected override string KindName { get { return "Woods"; } }
    }

    public partial class BuiltUpGeography : GeographyEntity
    {
        public BuiltUpGeography(string name, TwoDimensionalGeometry geometry)
            : base(name, geometry)
        {
        }

        protected override string KindName { get { return "Built-up area"; } }
    }

    public partial class Sand : GeographyEntity
    {
        public Sand(string name, TwoDimensionalGeometry geometry)
            : base(name, geometry)
        {
        }

        protected override string KindName { get { return "Sand"; } }
    }

    /// <summary>A name charted along a line (a range of hills, a river name...).</summary>
    public partial class NameLine : GeographyEntity
    {
        readonly SceneryLabelType type;

        public NameLine(string name, SceneryLabelType type, TwoDimensionalGeometry geometry)
            : base(name, geometry)
        {
            this.type = type;
        }

        public SceneryLabelType Type { get { return type; } }

        protected override string KindName { get { return "Name"; } }
    }
}
