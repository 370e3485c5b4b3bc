// Stand-in for the aerodrome entities of the outside Garvelix.Aviation library: aerodromes with
// their runways, runway ends, radio frequencies and fuel, and the approach to a runway end.
using System;
using System.Collections.Generic;
using System.Globalization;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public enum AirfieldOwnership
    {
        Civilian,
        Military
    }

    public enum AirfieldPrimaryTrafficType
    {
        Mixed,
        FW,
        RW,
        RF,
        Heliport,
        Helicopter,
        Glider,
        Gliders,
        Microlight,
        Seaplane,
        BusinessHub,
        MilitaryOnly,
        Disused
    }

    public enum AirfieldAvailability
    {
        Public,
        PriorPermission,
        Private
    }

    public enum AirfieldDocumentType
    {
        Other,
        AerodromeChart,
        Textual,
        ILSApproach,
        VisualApproach,
        SID,
        STAR,
        Supplement,
        Importance,
        Mixed
    }

    public enum RunwaySurfaceType
    {
        Unknown,
        Asphalt,
        Tarmac,
        Concrete,
        Grass,
        Snow,
        Water,
        Heliport
    }

    /// <summary>A fuel sold at an aerodrome: the fuel's published code and any remark.</summary>
    public partial class AirfieldFuel
    {
        readonly string type;
        readonly string comments;

        public AirfieldFuel(string type, string comments)
        {
            this.type = type ?? string.Empty;
            this.comments = comments ?? string.Empty;
        }

        public string Type { get { return type; } }
        public string Comments { get { return comments; } }
    }

    /// <summary>
    /// An air traffic service station on one frequency, belonging to an aerodrome or an airspace:
    /// its designation (TWR, APP, A/G, ATIS...), callsign, frequency in MHz, a qualifier and the
    /// radius (NM) it serves, NaN when not published.
    /// </summary>
    public partial class RadioStation
    {
        readonly string designation;
        readonly string callsign;
        readonly decimal frequency;
        readonly string qualifier;
        readonly double radius;

        public RadioStation(string designation, string callsign, decimal frequency, string qualifier, double radius)
        {
            this.designation = designation ?? string.Empty;
            this.callsign = callsign ?? string.Empty;
            this.frequency = frequency;
            this.qualifier = qualifier ?? string.Empty;
            this.radius = radius;
        }

        public string Designation { get { return designation; } }
        public string Callsign { get { return callsign; } }
        public decimal Frequency { get { return frequency; } }
        public string Qualifier { get { return qualifier; } }
        public double Radius { get { return radius; } }

        public override string ToString()
        {
            string text = designation.Length > 0 ? designation + " " : string.Empty;
            if (callsign.Length > 0) text += callsign + " ";
            text += frequency.ToString("000.000", CultureInfo.InvariantCulture);
            if (qualifier.Length > 0) text += " (" + qualifier + ")";
            return text;
        }
    }

    /// <summary>
    /// One end of a runway: its designator ("09", "27L"), threshold position (Unknown when not
    /// surveyed), threshold elevation (ft, NaN when unknown), threshold displacement (ft) and the
    /// published true bearing (NaN when not published).
    /// </summary>
    public partial class RunwayEnd
    {
        readonly string identifier;
        readonly EarthPosition thresholdPosition;
        readonly float thresholdElevation;
        readonly int thresholdDisplacement;
        readonly double publishedTrueBearing;
        Runway runway;

        public RunwayEnd(string identifier, EarthPosition thresholdPosition, float thresholdElevation, int thresholdDisplacement, double publishedTrueBearing)
        {
            this.identifier = identifier ?? string.Empty;
            this.thresholdPosition = thresholdPosition;
            this.thresholdElevation = thresholdElevation;
            this.thresholdDisplacement = thresholdDisplacement;
            this.publishedTrueBearing = publishedTrueBearing;
        }

        public string Identifier { get { return identifier; } }

        /// <summary>The runway this end belongs to (set when the runway is built).</summary>
        public Runway Runway
        {
            get { return runway; }
            internal set { runway = value; }
        }

        public EarthPosition ThresholdPosition { get { return thresholdPosition; } }
        public float ThresholdElevation { get { return thresholdElevation; } }

        /// <summary>Displaced threshold distance in feet, 0 when the threshold is not displaced.</summary>
        public int ThresholdDisplacement { get { return thresholdDisplacement; } }

        public float ThresholdDisplacementMetres { get { return thresholdDisplacement * 0.3048f; } }

        /// <summary>The other end of the same runway, null for a single-ended runway.</summary>
        RunwayEnd OppositeEnd
        {
            get
            {
                if (runway == null) return null;
                return runway.BaseEnd == this ? runway.FarEnd : runway.BaseEnd;
            }
        }

        /// <summary>
        /// The true bearing of the runway looking from this threshold along the runway. From the
        /// two surveyed thresholds when both are known (mapped precisely), otherwise the published
        /// bearing, otherwise ten times the designator number (not precise); NaN when none of them
        /// is known. mappedPrecisely is true when the threshold is known and the bearing comes from
        /// survey data.
        /// </summary>
        public double GetTrueBearing(out bool mappedPrecisely)
        {
            mappedPrecisely = false;
            RunwayEnd opposite = OppositeEnd;
            if (thresholdPosition != EarthPosition.Unknown && opposite != null && opposite.thresholdPosition != EarthPosition.Unknown
                && opposite.thresholdPosition != thresholdPosition)
            {
                mappedPrecisely = true;
                return GreatCircle.CalculateHeading(thresholdPosition, opposite.thresholdPosition);
            }
            if (!double.IsNaN(publishedTrueBearing))
            {
                mappedPrecisely = thresholdPosition != EarthPosition.Unknown;
                return publishedTrueBearing;
            }
            if (opposite != null && !double.IsNaN(opposite.publishedTrueBearing))
            {
                mappedPrecisely = thresholdPosition != EarthPosition.Unknown;
                return (opposite.publishedTrueBearing + 180) % 360;
            }
            int digits = 0;
            while (digits < identifier.Length && char.IsDigit(identifier[digits])) digits++;
            int number;
            if (digits > 0 && int.TryParse(identifier.Substring(0, digits), NumberStyles.None, CultureInfo.InvariantCulture, out number)
                && number >= 1 && number <= 36)
            {
                return number * 10.0;
            }
            return double.NaN;
        }

        public double GetTrueBearing()
        {
            bool mappedPrecisely;
            return GetTrueBearing(out mappedPrecisely);
        }

        /// <summary>True when the threshold and the runway's bearing come from survey data.</summary>
        public bool IsPrecise()
        {
            bool mappedPrecisely;
            double bearing = GetTrueBearing(out mappedPrecisely);
            return mappedPrecisely && !double.IsNaN(bearing);
        }

        public override string ToString()
        {
            return identifier;
        }
    }

    /// <summary>
    /// A runway: its two ends (the far end is null for a single-ended strip), length (m), width
    /// (m, NaN when unknown), surface, whether it is in use, its place in the aerodrome's listing
    /// and free-text notes.
    /// </summary>
    public partial class Runway
    {
        readonly RunwayEnd baseEnd;
        readonly RunwayEnd farEnd;
        readonly int length;
        readonly float width;
        readonly RunwaySurfaceType surfaceType;
        readonly bool active;
        readonly int sortOrder;
        readonly string notes;

        public Runway(RunwayEnd baseEnd, RunwayEnd farEnd, int length, float width, RunwaySurfaceType surfaceType, bool active, int sortOrder, string notes)
        {
            this.baseEnd = baseEnd;
            this.farEnd = farEnd;
            this.length = length;
            this.width = width;
            this.surfaceType = surfaceType;
            this.active = active;
            this.sortOrder = sortOrder;
            this.notes = notes ?? string.Empty;
            if (baseEnd != null) baseEnd.Runway = this;
            if (farEnd != null) farEnd.Runway = this;
        }

        /// <summary>The aerodrome the runway belongs to (set when the aerodrome is built).</summary>
        public Aerodrome Airfield { get; set; }

        public RunwayEnd BaseEnd { get { return baseEnd; } }
        public RunwayEnd FarEnd { get { return farEnd; } }

        /// <summary>"09/27", or the one end's designator for a single-ended runway.</summary>
        public string Identifier
        {
            get
            {
                if (baseEnd == null) return farEnd == null ? string.Empty : farEnd.Identifier;
                if (farEnd == null) return baseEnd.Identifier;
                return baseEnd.Identifier + "/" + farEnd.Identifier;
            }
        }

        public int Length { get { return length; } }
        public float Width { get { return width; } }
        public RunwaySurfaceType SurfaceType { get { return surfaceType; } }
        public bool Active { get { return active; } }
        public int SortOrder { get { return sortOrder; } }
        public string Notes { get { return notes; } }

        public override string ToString()
        {
            string text = Identifier + " " + length.ToString(CultureInfo.InvariantCulture) + "m";
            if (!float.IsNaN(width) && width > 0) text += " x " + width.ToString(CultureInfo.InvariantCulture) + "m";
            return text + " " + surfaceType;
        }
    }

    /// <summary>An approach to one runway end of an aerodrome.</summary>
    public partial class RunwayApproach
    {
        readonly Aerodrome airfield;
        readonly RunwayEnd runway;

        public RunwayApproach(Aerodrome airfield, RunwayEnd runway)
        {
            this.airfield = airfield;
            this.runway = runway;
        }

        public Aerodrome Airfield { get { return airfield; } }
        public RunwayEnd Runway { get { return runway; } }

        public override string ToString()
        {
            return (airfield != null ? airfield.NameWithIdentifierPrefix + " " : string.Empty) + (runway != null ? runway.Identifier : string.Empty);
        }
    }

    /// <summary>
    /// An aerodrome: identifier (ICAO indicator where it has one), local identifier, name,
    /// reference position, elevation (ft, NaN when unknown), kind of traffic, ownership,
    /// availability, runways, radio stations, fuel and the published free-text information.
    /// </summary>
    public partial class Aerodrome : Waypoint
    {
        readonly string localIdentifier;
        readonly float elevation;
        readonly AirfieldPrimaryTrafficType trafficType;
        readonly AirfieldOwnership usageType;
        readonly AirfieldAvailability availability;
        readonly List<Runway> runways;
        readonly List<RadioStation> frequencies;
        readonly List<AirfieldFuel> fuel;
        readonly string circuits, openingHours, telephone, landingFee, url, email, remarks, caution;
        readonly IcaoEntity icaoEntity;
        EarthClippingRegion groundClippingRegion;

        public Aerodrome(string identifier, string localIdentifier, string name, EarthPosition position, float elevation,
            AirfieldPrimaryTrafficType trafficType, AirfieldOwnership usageType, AirfieldAvailability availability,
            IEnumerable<Runway> runways, IEnumerable<RadioStation> frequencies, IEnumerable<AirfieldFuel> fuel,
            string circuits, string openingHours, string telephone, string landingFee, string url, string email,
            string remarks, string caution)
            : base(identifier, name, position)
        {
            this.localIdentifier = localIdentifier ?? string.Empty;
            this.elevation = elevation;
            this.trafficType = trafficType;
            this.usageType = usageType;
            this.availability = availability;
            this.runways = runways == null ? new List<Runway>() : new List<Runway>(runways);
            this.frequencies = frequencies == null ? new List<RadioStation>() : new List<RadioStation>(frequencies);
            this.fuel = fuel == null ? new List<AirfieldFuel>() : new List<AirfieldFuel>(fuel);
            this.circuits = circuits ?? string.Empty;
            this.openingHours = openingHours ?? string.Empty;
            this.telephone = telephone ?? string.Empty;
            this.landingFee = landingFee ?? string.Empty;
            this.url = url ?? string.Empty;
            this.email = email ?? string.Empty;
            this.remarks = remarks ?? string.Empty;
            this.caution = caution ?? string.Empty;
            this.icaoEntity = IcaoEntity.IsValidIdentifier(Identifier) ? IcaoEntity.GetIcaoEntity(Identifier) : null;
            foreach (Runway runway in this.runways) runway.Airfield = this;
        }

        public string LocalIdentifier { get { return localIdentifier; } }

        /// <summary>The ICAO location indicator, null for an aerodrome without one.</summary>
        public IcaoEntity IcaoEntity { get { return icaoEntity; } }

        public float Elevation { get { return elevation; } }
        public bool HasElevation { get { return !float.IsNaN(elevation); } }

        /// <summary>
        /// The aerodrome's elevation in feet: the published one, otherwise the terrain at its
        /// reference point, otherwise (no terrain data) sea level.
        /// </summary>
        public double GetElevation(TerrainElevationProvider terrainElevation)
        {
            if (HasElevation) return elevation;
            float terrain = terrainElevation != null ? terrainElevation.GetPreciseElevationFeet(Position) : float.NaN;
            return float.IsNaN(terrain) ? 0 : terrain;
        }

        public string GetFriendlyElevation()
        {
            return HasElevation ? elevation.ToString("n0", CultureInfo.CurrentCulture) + " ft" : "Unknown";
        }

        public AirfieldPrimaryTrafficType TrafficType { get { return trafficType; } }
        public AirfieldOwnership UsageType { get { return usageType; } }
        public AirfieldAvailability Availability { get { return availability; } }

        public List<Runway> Runways { get { return runways; } }

        /// <summary>Every end of every runway, in runway order.</summary>
        public List<RunwayEnd> RunwayEnds
        {
            get
            {
                List<RunwayEnd> ends = new List<RunwayEnd>();
                foreach (Runway runway in runways)
                {
                    if (runway.BaseEnd != null) ends.Add(runway.BaseEnd);
                    if (runway.FarEnd != null) ends.Add(runway.FarEnd);
                }
                return ends;
            }
        }

        /// <summary>The runway with the greatest length, null when there are none.</summary>
        public Runway LongestRunway
        {
            get
            {
                Runway longest = null;
                foreach (Runway runway in runways)
                {
                    if (longest == null || runway.Length > longest.Length) longest = runway;
                }
                return longest;
            }
        }

        public List<RadioStation> Frequencies { get { return frequencies; } }
        public List<AirfieldFuel> Fuel { get { return fuel; } }
        public string Circuits { get { return circuits; } }
        public string OpeningHours { get { return openingHours; } }
        public string Telephone { get { return telephone; } }
        public string LandingFee { get { return landingFee; } }
        public string Url { get { return url; } }
        public string Email { get { return email; } }
        public string Remarks { get { return remarks; } }
        public string Caution { get { return caution; } }

        /// <summary>
        /// The ground area of the aerodrome: its reference point, every runway threshold and each
        /// runway's far point estimated from its length, widened by 0.5 NM all round.
        /// </summary>
        public EarthClippingRegion GroundClippingRegion
        {
            get
            {
                if (groundClippingRegion == null)
                {
                    List<EarthPosition> points = new List<EarthPosition>();
                    points.Add(Position);
                    foreach (Runway runway in runways)
                    {
                        foreach (RunwayEnd end in new RunwayEnd[] { runway.BaseEnd, runway.FarEnd })
                        {
                            if (end == null) continue;
                            if (end.ThresholdPosition != EarthPosition.Unknown) points.Add(end.ThresholdPosition);
                            double bearing = end.GetTrueBearing();
                            if (!double.IsNaN(bearing)) points.Add(GreatCircle.CalculatePosition(Position, bearing, runway.Length / 2 / 1852.0));
                        }
                    }
                    EarthClippingRegion region = new EarthClippingRegion(Position);
                    foreach (EarthPosition point in points) region.AddRangePoint(point);
                    region.Inflate(0.5);
                    groundClippingRegion = region;
                }
                return groundClippingRegion;
            }
        }

        protected override string KindName { get { return "Aerodrome"; } }

        internal override void Describe(EntityText text)
        {
            text.Add("Local identifier", localIdentifier != Identifier ? localIdentifier : string.Empty)
                .Add("Elevation", HasElevation ? GetFriendlyElevation() : string.Empty)
                .Add("Traffic", EntityText.Words(trafficType))
                .Add("Ownership", EntityText.Words(usageType))
                .Add("Availability", EntityText.Words(availability));
            foreach (Runway runway in runways) text.Add("Runway", runway.ToString());
            foreach (RadioStation station in frequencies) text.Add("Radio", station.ToString());
            foreach (AirfieldFuel f in fuel) text.Add("Fuel", f.Comments.Length > 0 ? f.Type + " (" + f.Comments + ")" : f.Type);
            text.Add("Circuits", circuits).Add("Opening hours", openingHours).Add("Telephone", telephone)
                .Add("Landing fee", landingFee).Add("Website", url).Add("Email", email)
                .Add("Remarks", remarks).Add("Caution", caution);
        }
    }

    /// <summary>The circuit to a runway end, an approach the approach services can select.</summary>
    public partial class CircuitApproach : RunwayApproach
    {
        public CircuitApproach(Aerodrome airfield, RunwayEnd runway)
            : base(airfield, runway)
        {
        }
    }
}
