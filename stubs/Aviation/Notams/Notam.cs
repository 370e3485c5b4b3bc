// Stand-in for the NOTAM entity of the outside Garvelix.Aviation library, written from its callers
// in src/: one notice with its Q-line (FIR, subject and condition codes, traffic, purpose, scope,
// limits, position and radius), its Item A locations, validity and texts. It is an airspace of
// type Notam whose area is the Q-line circle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Garvelix.Mapping;

namespace Garvelix
{
    /// <summary>Which kind of notice it is, for sorting and drawing.</summary>
    public enum NotamScope2
    {
        International,
        Aerodrome,
        Area,
        Navigation,
        Water,
        Warning,
        Obstacle,
        RouteWarning,
        RouteWarning2,
        Mod,
        ModAgl,
        ModAmsl,
        WingView
    }

    /// <summary>The traffic a notice concerns (Q-line traffic).</summary>
    [Flags]
    public enum NotamTraffic2
    {
        None = 0,
        IFR = 1,
        VFR = 2,
        /// <summary>Of concern only to restricted (e.g. military) traffic.</summary>
        Restricted = 4
    }

    /// <summary>Why the notice was issued (Q-line purpose).</summary>
    public enum NotamPurpose
    {
        Unknown,
        ImmediateAttention,
        OperationallySignificant,
        FlightOperations,
        Miscellaneous,
        AirspaceRelated,
        Checklist
    }
}

namespace Garvelix.Aviation
{
    /// <summary>
    /// One NOTAM. Code1 and Code2 are the two halves of the Q-code (subject and condition, e.g.
    /// "RD" "CA"); the limits are flight levels (0 = surface, 999 = unlimited); Radius is whole
    /// nautical miles, 999 meaning the whole FIR. Times are UTC.
    /// </summary>
    public class Notam : AirspaceEntity
    {
        readonly IcaoEntity fir;
        readonly string code1;
        readonly string code2;
        readonly NotamTraffic2 traffic;
        readonly NotamPurpose purpose;
        readonly NotamScope2 scope;
        readonly int lowerLimit;
        readonly int upperLimit;
        readonly EarthPosition position;
        readonly int radius;
        readonly List<IcaoEntity> itemA;
        readonly DateTime validFrom;
        readonly DateTime validTo;
        readonly bool estimatedEnd;
        readonly string schedule;
        readonly string itemE;
        readonly string limitsText;

        /// <summary>
        /// The last four strings are the NOTAM number (e.g. "A1234/26"), the schedule (Item D),
        /// the text (Item E) and the limits as written (Items F and G).
        /// </summary>
        public Notam(IcaoEntity fir, string code1, string code2, NotamTraffic2 traffic, NotamPurpose purpose, NotamScope2 scope,
            int lowerLimit, int upperLimit, EarthPosition position, int radius, List<IcaoEntity> itemA,
            DateTime validFrom, DateTime validTo, bool estimatedEnd, string number, string schedule, string itemE, string limitsText)
            : base(number, number, AirspaceType.Notam, string.Empty, AirspaceClassification.None, AirspaceActive.Yes,
                CreateGeometry(position, radius), CreateVerticalGeometry(lowerLimit, upperLimit), null, string.Empty)
        {
            this.fir = fir;
            this.code1 = code1 ?? string.Empty;
            this.code2 = code2 ?? string.Empty;
            this.traffic = traffic;
            this.purpose = purpose;
            this.scope = scope;
            this.lowerLimit = lowerLimit;
            this.upperLimit = upperLimit;
            this.position = position;
            this.radius = radius;
            this.itemA = itemA ?? new List<IcaoEntity>();
            this.validFrom = validFrom;
            this.validTo = validTo;
            this.estimatedEnd = estimatedEnd;
            this.schedule = schedule ?? string.Empty;
            this.itemE = itemE ?? string.Empty;
            this.limitsText = limitsText ?? string.Empty;
        }

        /// <summary>The Q-line circle; a notice without a position has only its (unknown) point.</summary>
        static Geometry CreateGeometry(EarthPosition position, int radius)
        {
            if (!EarthPosition.IsValid(position))
                return new PositionGeometry(position);
            return new CircleGeometry(position, radius);
        }

        static VerticalGeometry CreateVerticalGeometry(int lowerLimit, int upperLimit)
        {
            VerticalPosition bottom = lowerLimit <= 0 ? VerticalPosition.Surface : VerticalPosition.FlightLevel(lowerLimit);
            VerticalPosition top = upperLimit >= 999 ? VerticalPosition.Unlimited : VerticalPosition.FlightLevel(upperLimit);
            return new VerticalGeometry(bottom, top);
        }

        internal IcaoEntity Fir { get { return fir; } }
        public string Code1 { get { return code1; } }
        public string Code2 { get { return code2; } }
        public NotamTraffic2 Traffic2 { get { return traffic; } }
        internal NotamPurpose Purpose { get { return purpose; } }
        public NotamScope2 Scope2 { get { return scope; } }
        internal int LowerLimit { get { return lowerLimit; } }
        internal int UpperLimit { get { return upperLimit; } }
        public override EarthPosition Position { get { return position; } }
        public int Radius { get { return radius; } }
        public List<IcaoEntity> ItemA { get { return itemA; } }
        internal DateTime ValidFrom { get { return validFrom; } }
        /// <summary>DateTime.MaxValue for a permanent notice.</summary>
        internal DateTime ValidTo { get { return validTo; } }
        internal bool EstimatedEnd { get { return estimatedEnd; } }
        internal string Schedule { get { return schedule; } }
        public string ItemE { get { return itemE; } }
        internal string LimitsText { get { return limitsText; } }

        /// <summary>A notice about aerodromes: its Item A names them.</summary>
        public bool IsAerodrome { get { return scope == NotamScope2.Aerodrome; } }

        /// <summary>Item E, then the schedule and the limits as written, each on a line of its own.</summary>
        public string Description
        {
            get
            {
                string text = itemE;
                if (schedule.Length > 0) text += "\n" + schedule;
                if (limitsText.Length > 0) text += "\n" + limitsText;
                return text;
            }
        }

        /// <summary>True if the notice was issued in the FIR, or names the FIR in Item A.</summary>
        public bool BelongsToFir(IcaoEntity fir)
        {
            return this.fir == fir || this.itemA.Contains(fir);
        }

        /// <summary>True if Item A names the location.</summary>
        public bool AppliesTo(IcaoEntity location)
        {
            return this.itemA.Contains(location);
        }

        /// <summary>True if any part of the validity lies between from and to (inclusive).</summary>
        internal bool IsValidBetween(DateTime from, DateTime to)
        {
            return validFrom <= to && validTo >= from;
        }

        static readonly Regex coordinate = new Regex(
            @"\b(\d{2})(\d{2})(\d{2})?(?:[.,]\d+)?\s?([NS])\s?(\d{3})(\d{2})(\d{2})?(?:[.,]\d+)?\s?([EW])\b",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// The coordinates written in Item E ("5130N00012W", "513012N 0001230W"), in order, or null
        /// when there are none. mirrorCoords tells that the text closes them as a ring (the last
        /// repeats the first); the repeat is left out of the result.
        /// </summary>
        public EarthPosition[] GetCoordinatesFromNotam(out bool mirrorCoords)
        {
            mirrorCoords = false;
            List<EarthPosition> points = new List<EarthPosition>();
            foreach (Match m in coordinate.Matches(itemE))
            {
                double lat = Degrees(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
                double lon = Degrees(m.Groups[5].Value, m.Groups[6].Value, m.Groups[7].Value);
                if (lat > 90 || lon > 180) continue;
                if (string.Equals(m.Groups[4].Value, "S", StringComparison.OrdinalIgnoreCase)) lat = -lat;
                if (string.Equals(m.Groups[8].Value, "W", StringComparison.OrdinalIgnoreCase)) lon = -lon;
                points.Add(new EarthPosition(lon, lat));
            }
            if (points.Count == 0) return null;
            if (points.Count > 2 && points[0] == points[points.Count - 1])
            {
                mirrorCoords = true;
                points.RemoveAt(points.Count - 1);
            }
            return points.ToArray();
        }

        static double Degrees(string degrees, string minutes, string seconds)
        {
            double value = int.Parse(degrees, CultureInfo.InvariantCulture) + int.Parse(minutes, CultureInfo.InvariantCulture) / 60.0;
            if (seconds.Length > 0) value += int.Parse(seconds, CultureInfo.InvariantCulture) / 3600.0;
            return value;
        }

        protected override string KindName { get { return "NOTAM " + code1 + code2; } }

        public override string ToString(EntityInformationFormattingType format)
        {
            EntityText text = new EntityText(KindName, Name, Identifier);
            text.Add("Limits", VerticalGeometry.ToFriendlyVfrString());
            text.Add("Text", Description);
            return text.Format(format);
        }
    }
}
