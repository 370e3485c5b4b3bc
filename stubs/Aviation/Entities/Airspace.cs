// Stand-in for the airspace entities of the outside Garvelix.Aviation library: an airspace
// volume with its type, class, activity, vertical limits and radio services, and the rules that
// tell special zones (transponder, radio, bird, sporting sites) from its data.
using System;
using System.Collections.Generic;
using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// The kind of an airspace. The chart styles and briefings spell some kinds differently;
    /// those spellings share one value (Fir, Atz, Matz, Ctr, Tma, Cta).
    /// </summary>
    public enum AirspaceType
    {
        Unknown,
        A, B, C, D, E, P,
        Class, Class_A, Class_B, ClassC, ClassD,
        Controlled, Control, ControlArea, ControlZone, CTA, Cta = CTA, Cta1, CTR, Ctr = CTR, TMA, Tma = TMA, TerminalArea,
        ATZ, Atz = ATZ, ATZCTR, ATZMandatoryRadio, MATZ, Matz = MATZ,
        FlightInformationRegion, Fir = FlightInformationRegion, FIRClass, Firnza, UIR, FlightInformationCentre, BasicServiceArea,
        ControllableInformationArea, ControllableInformationZone,
        Awy, HighAirway, Ads, ADIZ, NTF, GSEC,
        Danger, DangerArea, TemporaryDangerArea, Prohibited, ProhibitedArea, Restricted, Restrictions, Warning, Alert,
        Military, MilitaryTrainingArea, LowFlyingArea, Training, Aerial, ASRA,
        Glider, Gliding, HangGlidingArea, Parachute, PilotedParachuteJumpingArea,
        TransponderMandatoryZone, Tmz, TMZBoundary, RadioMandatoryZone, HTZClass,
        Notam, NoticeToAirMissions, GenericNotam,
        SUAOther, SUAPrivate, Boundary, BoundaryClass, Dominant, Match, Rat, Other
    }

    public enum AirspaceClassification
    {
        Unknown,
        None,
        A, B, C, D, E, F, G,
        ATZ,
        MATZ,
        RMZ,
        NotClassified,
        Unclassified,
        Uncontrolled,
        Class_A = A
    }

    /// <summary>When an airspace is active.</summary>
    public enum AirspaceActive
    {
        Yes,
        No,
        Inactive,
        IntermittentlyInactive,
        TemporarilyInactive,
        Weekdays,
        Weekends
    }

    /// <summary>The symbol a sporting site is charted with.</summary>
    public enum KnownSportingAreaType
    {
        Unknown,
        Parachuting,
        Gliding,
        Fixed,
        Movable
    }

    /// <summary>Military aerodrome weather colour states, best first.</summary>
    public enum MilitaryColorCode
    {
        NotApplicable,
        DeepBlue,
        White,
        Green,
        Yellow,
        Amber,
        Red
    }

    /// <summary>
    /// An airspace: identifier, name, type, subtype (free text such as "CTR", "LARS", "HIRTA"),
    /// classification, activity, lateral and vertical geometry, radio stations and notes.
    /// </summary>
    public partial class AirspaceEntity : Entity
    {
        readonly string identifier;
        readonly AirspaceType type;
        readonly string subType;
        readonly AirspaceClassification classification;
        readonly AirspaceActive active;
        readonly List<RadioStation> radioStations;
        readonly string notes;

        public AirspaceEntity(string identifier, string name, AirspaceType type, string subType, AirspaceClassification classification,
            AirspaceActive active, Geometry geometry, VerticalGeometry verticalGeometry, IEnumerable<RadioStation> radioStations, string notes)
            : base(name ?? string.Empty, geometry)
        {
            this.identifier = identifier ?? string.Empty;
            this.type = type;
            this.subType = subType ?? string.Empty;
            this.classification = classification;
            this.active = active;
            this.VerticalGeometry = verticalGeometry;
            this.radioStations = radioStations == null ? new List<RadioStation>() : new List<RadioStation>(radioStations);
            this.notes = notes ?? string.Empty;
        }

        public string Identifier { get { return identifier; } }
        public AirspaceType Type { get { return type; } }
        public string SubType { get { return subType; } }
        public AirspaceClassification Classification { get { return classification; } }
        public AirspaceActive Active { get { return active; } }
        public List<RadioStation> RadioStations { get { return radioStations; } }
        public string Notes { get { return notes; } }

        /// <summary>True for a listening-squawk area: one whose subtype names a squawk.</summary>
        public bool IsSquawk()
        {
            return Contains(subType, "squawk");
        }

        /// <summary>The label printed on the chart: the name (or identifier) with the class letter.</summary>
        public string GetChartNameLabel()
        {
            string label = Name.Length > 0 ? Name : identifier;
            string letter = ClassLetter(classification);
            return letter.Length > 0 ? label + " (" + letter + ")" : label;
        }

        static string ClassLetter(AirspaceClassification classification)
        {
            switch (classification)
            {
                case AirspaceClassification.A: return "A";
                case AirspaceClassification.B: return "B";
                case AirspaceClassification.C: return "C";
                case AirspaceClassification.D: return "D";
                case AirspaceClassification.E: return "E";
                case AirspaceClassification.F: return "F";
                case AirspaceClassification.G: return "G";
                default: return string.Empty;
            }
        }

        static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>A transponder mandatory zone (TMZ, mode C veil) by type, subtype or name.</summary>
        public static bool IsTransponderMandatoryZone(AirspaceEntity airspace)
        {
            if (airspace.type == AirspaceType.TransponderMandatoryZone || airspace.type == AirspaceType.Tmz || airspace.type == AirspaceType.TMZBoundary)
                return true;
            return Contains(airspace.subType, "TMZ") || Contains(airspace.subType, "transponder") || Contains(airspace.subType, "mode c")
                || Contains(airspace.Name, "TMZ");
        }

        /// <summary>A radio mandatory zone (RMZ) by type, class, subtype or name.</summary>
        public static bool IsRadioMandatoryZone(AirspaceEntity airspace)
        {
            if (airspace.type == AirspaceType.RadioMandatoryZone || airspace.type == AirspaceType.ATZMandatoryRadio
                || airspace.classification == AirspaceClassification.RMZ)
                return true;
            return Contains(airspace.subType, "RMZ") || Contains(airspace.subType, "radio mandatory") || Contains(airspace.Name, "RMZ");
        }

        /// <summary>A bird sanctuary or bird strike zone, by subtype or name.</summary>
        public static bool IsBirdZone(AirspaceEntity airspace)
        {
            return Contains(airspace.subType, "bird") || Contains(airspace.Name, "bird");
        }

        /// <summary>
        /// The symbol of a sporting site from its subtype: parachuting, hang gliding (movable when
        /// the subtype says so, otherwise fixed), gliding, or Unknown.
        /// </summary>
        public static KnownSportingAreaType GetSportingAreaSymbol(AirspaceEntity airspace)
        {
            string s = airspace.subType;
            if (Contains(s, "parachut")) return KnownSportingAreaType.Parachuting;
            if (Contains(s, "hang") || Contains(s, "paraglid"))
                return Contains(s, "mov") ? KnownSportingAreaType.Movable : KnownSportingAreaType.Fixed;
            if (Contains(s, "glid")) return KnownSportingAreaType.Gliding;
            return KnownSportingAreaType.Unknown;
        }

        /// <summary>"Class D CTR" style description of the kind.</summary>
        protected virtual string KindName
        {
            get
            {
                string kind = subType.Length > 0 ? subType : EntityText.Words(type);
                string letter = ClassLetter(classification);
                return letter.Length > 0 ? "Class " + letter + " " + kind : kind;
            }
        }

        internal EntityText CreateText()
        {
            EntityText text = new EntityText(KindName, Name, identifier);
            VerticalGeometry vertical = VerticalGeometry;
            if (vertical != null) text.Add("Limits", vertical.ToFriendlyVfrString());
            if (active != AirspaceActive.Yes) text.Add("Active", EntityText.Words(active));
            foreach (RadioStation station in radioStations) text.Add("Radio", station.ToString());
            text.Add("Notes", notes);
            return text;
        }

        public override string ToString(EntityInformationFormattingType format)
        {
            return CreateText().Format(format);
        }

        public override string ToString()
        {
            return CreateText().Title;
        }
    }
}
