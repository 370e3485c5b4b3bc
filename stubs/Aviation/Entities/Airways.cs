// Stand-in for the airway entities of the outside Garvelix.Aviation library: airways made of
// groups of segments, each segment with its limits and direction, and the map entity for a group.
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public enum AirwayType
    {
        Control,
        Advisory,
        DiscreteAdvisoryLow,
        OceanicTransition,
        RNAV,
        RNP,
        NDB_UK,
        FAA_SunsetFrom,
        HelicopterRoute,
        VfrRoute,
        Highway,
        Drag,
        Route,
        FlightPath,
        DesignPhase,
        Custom
    }

    /// <summary>Which way an airway segment may be flown: both ways, or one way only.</summary>
    public enum AirwayDirection
    {
        Both,
        Forwards,
        Backwards,
        Arrowhead
    }

    /// <summary>One leg of an airway between two points, with its limits, direction and type.</summary>
    public partial class AirwayRawSegment
    {
        readonly EarthPosition startPosition;
        readonly EarthPosition finishPosition;
        readonly VerticalPosition minimumAltitude;
        readonly VerticalPosition maximumAltitude;
        readonly AirwayDirection direction;
        readonly AirwayType type;

        public AirwayRawSegment(EarthPosition startPosition, EarthPosition finishPosition, VerticalPosition minimumAltitude,
            VerticalPosition maximumAltitude, AirwayDirection direction, AirwayType type)
        {
            this.startPosition = startPosition;
            this.finishPosition = finishPosition;
            this.minimumAltitude = minimumAltitude;
            this.maximumAltitude = maximumAltitude;
            this.direction = direction;
            this.type = type;
        }

        public EarthPosition StartPosition { get { return startPosition; } }
        public EarthPosition FinishPosition { get { return finishPosition; } }
        public VerticalPosition MinimumAltitude { get { return minimumAltitude; } }
        public VerticalPosition MaximumAltitude { get { return maximumAltitude; } }
        public AirwayDirection Direction { get { return direction; } }
        public AirwayType Type { get { return type; } }

        /// <summary>The great-circle true track from start to finish, degrees.</summary>
        public double TrueTrack { get { return GreatCircle.CalculateHeading(startPosition, finishPosition); } }
    }

    /// <summary>
    /// A run of consecutive segments of one airway that share type and direction. The airway
    /// links its groups in order (Previous/Next).
    /// </summary>
    public partial class AirwaySegmentGroup
    {
        readonly AirwayType type;
        readonly AirwayDirection direction;
        readonly List<AirwayRawSegment> segments;

        public AirwaySegmentGroup(AirwayType type, AirwayDirection direction, IEnumerable<AirwayRawSegment> segments)
        {
            this.type = type;
            this.direction = direction;
            this.segments = new List<AirwayRawSegment>(segments);
            if (this.segments.Count == 0) throw new ArgumentException("A segment group needs at least one segment.", "segments");
        }

        /// <summary>The airway the group belongs to (set when the airway is built).</summary>
        public Airway Airway { get; internal set; }
        public AirwaySegmentGroup PreviousSegmentGroup { get; internal set; }
        public AirwaySegmentGroup NextSegmentGroup { get; internal set; }

        public AirwayType Type { get { return type; } }
        public AirwayDirection Direction { get { return direction; } }
        public List<AirwayRawSegment> Segments { get { return segments; } }
        public AirwayRawSegment FirstSegment { get { return segments[0]; } }
        public AirwayRawSegment LastSegment { get { return segments[segments.Count - 1]; } }

        /// <summary>The lowest minimum altitude of the segments.</summary>
        public VerticalPosition MinimumAltitude
        {
            get
            {
                VerticalPosition lowest = segments[0].MinimumAltitude;
                foreach (AirwayRawSegment segment in segments)
                    if (segment.MinimumAltitude.GetAltitude(0) < lowest.GetAltitude(0)) lowest = segment.MinimumAltitude;
                return lowest;
            }
        }

        /// <summary>The highest maximum altitude of the segments.</summary>
        public VerticalPosition MaximumAltitude
        {
            get
            {
                VerticalPosition highest = segments[0].MaximumAltitude;
                foreach (AirwayRawSegment segment in segments)
                    if (segment.MaximumAltitude.GetAltitude(0) > highest.GetAltitude(0)) highest = segment.MaximumAltitude;
                return highest;
            }
        }

        /// <summary>The positions along the group: each segment's start and the last finish.</summary>
        public EarthPosition[] GetPoints()
        {
            EarthPosition[] points = new EarthPosition[segments.Count + 1];
            for (int i = 0; i < segments.Count; i++) points[i] = segments[i].StartPosition;
            points[segments.Count] = LastSegment.FinishPosition;
            return points;
        }

        /// <summary>The label printed along the airway: its designator.</summary>
        public string GetChartNameLabel()
        {
            return Airway != null ? Airway.Identifier : string.Empty;
        }
    }

    /// <summary>An airway: its designator and its segment groups in order.</summary>
    public partial class Airway
    {
        readonly string identifier;
        readonly List<AirwaySegmentGroup> segmentGroups;

        public Airway(string identifier, IEnumerable<AirwaySegmentGroup> segmentGroups)
        {
            this.identifier = identifier ?? string.Empty;
            this.segmentGroups = new List<AirwaySegmentGroup>(segmentGroups);
            for (int i = 0; i < this.segmentGroups.Count; i++)
            {
                AirwaySegmentGroup group = this.segmentGroups[i];
                group.Airway = this;
                group.PreviousSegmentGroup = i > 0 ? this.segmentGroups[i - 1] : null;
                group.NextSegmentGroup = i < this.segmentGroups.Count - 1 ? this.segmentGroups[i + 1] : null;
            }
        }

        public string Identifier { get { return identifier; } }
        public List<AirwaySegmentGroup> SegmentGroups { get { return segmentGroups; } }

        public override string ToString()
        {
            return identifier;
        }
    }

    /// <summary>
    /// The map entity for one segment group: a polyline along the group, vertical limits from
    /// its lowest minimum to its highest maximum, named by the airway.
    /// </summary>
    public partial class AirwaySegmentGroupEntity : Entity
    {
        readonly AirwaySegmentGroup segmentGroup;

        public AirwaySegmentGroupEntity(AirwaySegmentGroup segmentGroup)
            : base(segmentGroup.GetChartNameLabel(), new PolylineGeometry(segmentGroup.GetPoints()))
        {
            this.segmentGroup = segmentGroup;
            this.VerticalGeometry = new VerticalGeometry(segmentGroup.MinimumAltitude, segmentGroup.MaximumAltitude);
        }

        public AirwaySegmentGroup SegmentGroup { get { return segmentGroup; } }

        public override string ToString(EntityInformationFormattingType format)
        {
            EntityText text = new EntityText("Airway", Name, string.Empty)
                .Add("Type", EntityText.Words(segmentGroup.Type))
                .Add("Limits", VerticalGeometry.ToFriendlyVfrString())
                .Add("Direction", segmentGroup.Direction == AirwayDirection.Both ? string.Empty : EntityText.Words(segmentGroup.Direction))
                .Add("Segments", segmentGroup.Segments.Count.ToString());
            return text.Format(format);
        }
    }
}
