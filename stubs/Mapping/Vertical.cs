// Stand-in for the vertical part of Garvelix.Mapping (outside library): levels (altitude, flight
// level, height above ground, pressure level) and vertical limits of a volume.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Mapping
{
    public enum VerticalPositionType
    {
        Invalid,
        /// <summary>Feet above mean sea level.</summary>
        Altitude,
        /// <summary>Hundreds of feet on the standard pressure setting.</summary>
        FlightLevel,
        /// <summary>A pressure level in hectopascals.</summary>
        Pressure,
        /// <summary>Feet above the reference (ground) elevation.</summary>
        Reference,
        /// <summary>Feet above ground level as published (AGL).</summary>
        ReferenceToGround,
        /// <summary>No upper limit.</summary>
        Unlimited,
    }

    public struct VerticalPosition
    {
        private readonly VerticalPositionType type;
        private readonly int value;

        /// <summary>An altitude in feet above mean sea level.</summary>
        public VerticalPosition(int altitude) : this(VerticalPositionType.Altitude, altitude) { }

        public VerticalPosition(VerticalPositionType type, int value)
        {
            this.type = type;
            this.value = value;
        }

        public static readonly VerticalPosition Invalid = new VerticalPosition(VerticalPositionType.Invalid, 0);
        public static readonly VerticalPosition SeaLevel = new VerticalPosition(VerticalPositionType.Altitude, 0);
        public static readonly VerticalPosition Surface = new VerticalPosition(VerticalPositionType.Reference, 0);
        public static readonly VerticalPosition Unlimited = new VerticalPosition(VerticalPositionType.Unlimited, UnlimitedAltitude);

        /// <summary>The altitude (feet) used for an unlimited level.</summary>
        public const int UnlimitedAltitude = 99999;

        public static VerticalPosition FlightLevel(int level) { return new VerticalPosition(VerticalPositionType.FlightLevel, level); }
        public static VerticalPosition Altitude(int feet) { return new VerticalPosition(VerticalPositionType.Altitude, feet); }

        public VerticalPositionType Type { get { return this.type; } }
        public int Value { get { return this.value; } }

        /// <summary>
        /// The altitude in feet above mean sea level, with the ground at groundElevation feet.
        /// Flight levels and pressure levels use the standard atmosphere.
        /// </summary>
        public int GetAltitude(int groundElevation)
        {
            switch (this.type)
            {
                case VerticalPositionType.Altitude: return this.value;
                case VerticalPositionType.FlightLevel: return this.value * 100;
                case VerticalPositionType.Reference:
                case VerticalPositionType.ReferenceToGround: return groundElevation + this.value;
                case VerticalPositionType.Pressure:
                    return (int)Math.Round(145366.45 * (1 - Math.Pow(this.value / 1013.25, 0.190284)));
                case VerticalPositionType.Unlimited: return UnlimitedAltitude;
                default: return 0;
            }
        }

        public static bool operator ==(VerticalPosition a, VerticalPosition b) { return a.type == b.type && a.value == b.value; }
        public static bool operator !=(VerticalPosition a, VerticalPosition b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is VerticalPosition && (VerticalPosition)obj == this; }
        public override int GetHashCode() { return ((int)this.type << 24) ^ this.value; }

        /// <summary>"FL65", "2500ft", "1500ft AGL", "SFC", "950hPa", "UNL"; FromPlainString reads them back.</summary>
        public string ToPlainString()
        {
            string v = this.value.ToString(CultureInfo.InvariantCulture);
            switch (this.type)
            {
                case VerticalPositionType.Altitude: return v + "ft";
                case VerticalPositionType.FlightLevel: return "FL" + v;
                case VerticalPositionType.Reference: return this.value == 0 ? "SFC" : v + "ft AGL";
                case VerticalPositionType.ReferenceToGround: return v + "ft GND";
                case VerticalPositionType.Pressure: return v + "hPa";
                case VerticalPositionType.Unlimited: return "UNL";
                default: return "---";
            }
        }

        public override string ToString() { return this.ToPlainString(); }

        static readonly Regex plain = new Regex(@"^\s*(?:(FL)\s*(\d+)|(\d+)\s*(FT|')?\s*(AGL|GND|AMSL|MSL|ALT)?|(\d+)\s*(HPA|MB)|(SFC|GND|SURFACE|MSL|UNL|UNLIMITED))\s*$", RegexOptions.IgnoreCase);

        /// <summary>Reads a level; a bare number is feet above sea level. Throws FormatException.</summary>
        public static VerticalPosition FromPlainString(string s)
        {
            Match m = s == null ? Match.Empty : plain.Match(s);
            if (!m.Success) throw new FormatException("Not a level: " + s);
            if (m.Groups[1].Success) return FlightLevel(int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
            if (m.Groups[3].Success)
            {
                int feet = int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
                string suffix = m.Groups[5].Value.ToUpperInvariant();
                if (suffix == "AGL") return new VerticalPosition(VerticalPositionType.Reference, feet);
                if (suffix == "GND") return new VerticalPosition(VerticalPositionType.ReferenceToGround, feet);
                return Altitude(feet);
            }
            if (m.Groups[6].Success) return new VerticalPosition(VerticalPositionType.Pressure, int.Parse(m.Groups[6].Value, CultureInfo.InvariantCulture));
            string word = m.Groups[8].Value.ToUpperInvariant();
            if (word == "MSL") return SeaLevel;
            if (word == "UNL" || word == "UNLIMITED") return Unlimited;
            return Surface;
        }
    }

    /// <summary>The vertical limits of a volume: a bottom and a top, each with an optional higher alternative (Max).</summary>
    public class VerticalGeometry
    {
        public VerticalGeometry(VerticalPosition bottom, VerticalPosition top)
            : this(bottom, top, VerticalPosition.Invalid, VerticalPosition.Invalid) { }

        public VerticalGeometry(VerticalPosition bottom, VerticalPosition top, VerticalPosition bottomMax, VerticalPosition topMax)
        {
            this.Bottom = bottom;
            this.Top = top;
            this.BottomMax = bottomMax;
            this.TopMax = topMax;
        }

        public VerticalPosition Bottom { get; private set; }
        public VerticalPosition Top { get; private set; }
        /// <summary>Invalid unless the bottom is "whichever is higher" of Bottom and this.</summary>
        public VerticalPosition BottomMax { get; private set; }
        /// <summary>Invalid unless the top is "whichever is higher" of Top and this.</summary>
        public VerticalPosition TopMax { get; private set; }

        public int GetTopAltitude(int groundElevation) { return Higher(this.Top, this.TopMax, groundElevation); }
        public int GetBottomAltitude(int groundElevation) { return Higher(this.Bottom, this.BottomMax, groundElevation); }

        static int Higher(VerticalPosition p, VerticalPosition max, int groundElevation)
        {
            int altitude = p.GetAltitude(groundElevation);
            return max != VerticalPosition.Invalid ? Math.Max(altitude, max.GetAltitude(groundElevation)) : altitude;
        }

        /// <summary>"FL65/2500ft" style: top over bottom.</summary>
        public string ToFriendlyVfrString()
        {
            return ToFriendlyVfrString(int.MaxValue);
        }

        /// <summary>As above; a flight level top above maximumFlightLevel is shown as "FL{maximum}+".</summary>
        public string ToFriendlyVfrString(int maximumFlightLevel)
        {
            string top = this.Top.Type == VerticalPositionType.FlightLevel && this.Top.Value > maximumFlightLevel
                ? "FL" + maximumFlightLevel.ToString(CultureInfo.InvariantCulture) + "+"
                : this.Top.ToPlainString();
            return top + "/" + this.Bottom.ToPlainString();
        }

        public override string ToString() { return this.ToFriendlyVfrString(); }
    }
}
