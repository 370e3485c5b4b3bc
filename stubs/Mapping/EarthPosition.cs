// Stand-in for Garvelix.Mapping.EarthPosition (outside geodesy library): a longitude/latitude
// pair in degrees, with the text forms the program reads and writes.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Mapping
{
    public struct EarthPosition
    {
        private double longitude;
        private double latitude;

        public EarthPosition(double longitude, double latitude)
        {
            this.longitude = longitude;
            this.latitude = latitude;
        }

        /// <summary>No position: both coordinates NaN. Equal to itself.</summary>
        public static readonly EarthPosition Unknown = new EarthPosition(double.NaN, double.NaN);

        /// <summary>A fixed valid position (0,0) used where a placeholder position is needed.</summary>
        public static readonly EarthPosition PelroZo = new EarthPosition(0.0, 0.0);

        public static EarthPosition FromRadians(double longitude, double latitude)
        {
            return new EarthPosition(longitude * 180.0 / Math.PI, latitude * 180.0 / Math.PI);
        }

        public double LongitudeInDegrees { get { return this.longitude; } set { this.longitude = value; } }
        public double LatitudeInDegrees { get { return this.latitude; } set { this.latitude = value; } }
        public double LongitudeInRadians { get { return this.longitude * Math.PI / 180.0; } }
        public double LatitudeInRadians { get { return this.latitude * Math.PI / 180.0; } }

        public static bool IsValid(EarthPosition p)
        {
            return !double.IsNaN(p.latitude) && !double.IsNaN(p.longitude)
                && p.latitude >= -90 && p.latitude <= 90 && p.longitude >= -180 && p.longitude <= 180;
        }

        public static bool operator ==(EarthPosition a, EarthPosition b)
        {
            return a.latitude.Equals(b.latitude) && a.longitude.Equals(b.longitude);
        }

        public static bool operator !=(EarthPosition a, EarthPosition b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is EarthPosition && (EarthPosition)obj == this; }

        public override int GetHashCode() { return this.latitude.GetHashCode() ^ (this.longitude.GetHashCode() * 397); }

        /// <summary>
        /// Packs the position into one number: latitude and longitude each in 1/100000 degree,
        /// latitude in the upper 32 bits.
        /// </summary>
        public static long ConvertToLong(EarthPosition p)
        {
            int lat = (int)Math.Round(p.latitude * 100000.0);
            int lon = (int)Math.Round(p.longitude * 100000.0);
            return ((long)lat << 32) | (uint)lon;
        }

        /// <summary>Degrees, minutes and seconds to two decimals: "N505922.75 W0020750.80".</summary>
        public string ToPlainString()
        {
            if (!IsValid(this)) return "Unknown";
            return Format(this.latitude, 'N', 'S', 2) + " " + Format(this.longitude, 'E', 'W', 3);
        }

        private static string Format(double value, char positive, char negative, int degreeDigits)
        {
            char hemisphere = value < 0 ? negative : positive;
            long hundredths = (long)Math.Round(Math.Abs(value) * 360000.0);
            long degrees = hundredths / 360000;
            long minutes = hundredths / 6000 % 60;
            double seconds = (hundredths % 6000) / 100.0;
            return hemisphere + degrees.ToString(new string('0', degreeDigits), CultureInfo.InvariantCulture)
                + minutes.ToString("00", CultureInfo.InvariantCulture)
                + seconds.ToString("00.00", CultureInfo.InvariantCulture);
        }

        public override string ToString() { return this.ToPlainString(); }

        static readonly Regex strict = new Regex(@"^\s*([NS])(\d{2})(\d{2})(\d{2}(?:\.\d+)?)\s+([EW])(\d{3})(\d{2})(\d{2}(?:\.\d+)?)\s*$", RegexOptions.IgnoreCase);

        /// <summary>Reads the ToPlainString form; throws FormatException on anything else.</summary>
        public static EarthPosition Parse(string s)
        {
            if (s == null) throw new ArgumentNullException("s");
            Match m = strict.Match(s);
            if (!m.Success) throw new FormatException("Not a position: " + s);
            double lat = Dms(m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value);
            double lon = Dms(m.Groups[6].Value, m.Groups[7].Value, m.Groups[8].Value);
            if (char.ToUpperInvariant(m.Groups[1].Value[0]) == 'S') lat = -lat;
            if (char.ToUpperInvariant(m.Groups[5].Value[0]) == 'W') lon = -lon;
            EarthPosition p = new EarthPosition(lon, lat);
            if (!IsValid(p)) throw new FormatException("Position out of range: " + s);
            return p;
        }

        static double Dms(string d, string m, string s)
        {
            double minutes = double.Parse(m, CultureInfo.InvariantCulture);
            double seconds = double.Parse(s, CultureInfo.InvariantCulture);
            if (minutes >= 60 || seconds >= 60) throw new FormatException();
            return double.Parse(d, CultureInfo.InvariantCulture) + minutes / 60.0 + seconds / 3600.0;
        }

        // Hemisphere letters either all before their numbers or all after them.
        static readonly Regex letterFirst = new Regex(@"([NSEW])\s*(-?\d+(?:\.\d+)?)((?:\s+\d+(?:\.\d+)?){0,2})()", RegexOptions.IgnoreCase);
        static readonly Regex letterLast = new Regex(@"()(-?\d+(?:\.\d+)?)((?:\s+\d+(?:\.\d+)?){0,2})\s*([NSEW])?", RegexOptions.IgnoreCase);

        /// <summary>
        /// Accepts the plain form and looser ones: hemisphere letters before or after, degrees with
        /// optional minutes and seconds separated by spaces ("51 30 N 2 10 W"), compact DDMM(SS)
        /// digits ("5130N 00210W"), or signed decimal degrees latitude first ("51.5 -2.1").
        /// Returns Unknown when nothing sensible is found.
        /// </summary>
        public static EarthPosition ParseForgiving(string s)
        {
            if (string.IsNullOrEmpty(s)) return Unknown;
            try { return Parse(s); } catch (FormatException) { }

            string text = s.Replace(",", " ").Trim();
            MatchCollection matches = (Regex.IsMatch(text, "^[NSEWnsew]") ? letterFirst : letterLast).Matches(text);
            if (matches.Count != 2) return Unknown;
            double? lat = null, lon = null;
            for (int i = 0; i < 2; i++)
            {
                Match m = matches[i];
                string letter = m.Groups[1].Length > 0 ? m.Groups[1].Value : (m.Groups[4].Length > 0 ? m.Groups[4].Value : null);
                bool isLat = letter != null ? "NS".IndexOf(char.ToUpperInvariant(letter[0])) >= 0 : i == 0;
                double value = ReadAngle(m.Groups[2].Value, m.Groups[3].Value, isLat, letter != null);
                if (letter != null && "SW".IndexOf(char.ToUpperInvariant(letter[0])) >= 0) value = -value;
                if (isLat) lat = value; else lon = value;
            }
            if (lat == null || lon == null) return Unknown;
            EarthPosition p = new EarthPosition(lon.Value, lat.Value);
            return IsValid(p) ? p : Unknown;
        }

        static double ReadAngle(string first, string rest, bool isLat, bool lettered)
        {
            string[] more = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            double value = double.Parse(first, CultureInfo.InvariantCulture);
            if (more.Length > 0)
            {
                value = Math.Abs(value);
                value += double.Parse(more[0], CultureInfo.InvariantCulture) / 60.0;
                if (more.Length > 1) value += double.Parse(more[1], CultureInfo.InvariantCulture) / 3600.0;
                return first.StartsWith("-") ? -value : value;
            }
            // Compact DDMM, DDMMSS (or DDDMM, DDDMMSS) digits when lettered and too big for degrees.
            int degreeDigits = isLat ? 2 : 3;
            string whole = first.Split('.')[0].TrimStart('-');
            if (lettered && whole.Length > degreeDigits)
            {
                string digits = first.TrimStart('-');
                int extra = whole.Length - degreeDigits;
                double d = double.Parse(whole.Substring(0, degreeDigits), CultureInfo.InvariantCulture);
                if (extra == 2)
                    return d + double.Parse(digits.Substring(degreeDigits), CultureInfo.InvariantCulture) / 60.0;
                if (extra == 4)
                    return d + double.Parse(digits.Substring(degreeDigits, 2), CultureInfo.InvariantCulture) / 60.0
                        + double.Parse(digits.Substring(degreeDigits + 2), CultureInfo.InvariantCulture) / 3600.0;
                throw new FormatException();
            }
            return value;
        }
    }
}
