// Stand-in for the grid reference part of the outside mapping library: Ordnance Survey (British
// National Grid) references, read from text and turned into positions with the public OSGB36
// transverse Mercator and Helmert formulas.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Mapping
{
    /// <summary>An easting and northing in metres on a national grid.</summary>
    public struct GridReference
    {
        public GridReference(double easting, double northing)
        {
            this.Easting = easting;
            this.Northing = northing;
        }

        public static readonly GridReference Invalid = new GridReference(double.NaN, double.NaN);

        public double Easting { get; private set; }
        public double Northing { get; private set; }

        public static bool IsValid(GridReference reference)
        {
            return !double.IsNaN(reference.Easting) && !double.IsNaN(reference.Northing);
        }
    }

    /// <summary>The Ordnance Survey national grid of Great Britain.</summary>
    public static class OSGridReference
    {
        static readonly Regex lettered = new Regex(@"^\s*([A-HJ-Z])([A-HJ-Z])\s*(\d+)\s*(\d*)\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Reads "SU 123 456", "SU123456", "TG 51409 13177" and the like (2 to 10 digits). Anything
        /// else, or a reference off the grid, gives GridReference.Invalid.
        /// </summary>
        public static GridReference Parse(string text)
        {
            if (text == null) return GridReference.Invalid;
            Match m = lettered.Match(text);
            if (!m.Success) return GridReference.Invalid;
            string digits = m.Groups[3].Value + m.Groups[4].Value;
            if (digits.Length < 2 || digits.Length > 10 || digits.Length % 2 != 0) return GridReference.Invalid;
            if (m.Groups[4].Value.Length != 0 && m.Groups[3].Value.Length != m.Groups[4].Value.Length) return GridReference.Invalid;

            int l1 = char.ToUpperInvariant(m.Groups[1].Value[0]) - 'A';
            int l2 = char.ToUpperInvariant(m.Groups[2].Value[0]) - 'A';
            if (l1 > 7) l1--;
            if (l2 > 7) l2--;
            int e100km = ((l1 - 2) % 5) * 5 + (l2 % 5);
            int n100km = (19 - (l1 / 5) * 5) - (l2 / 5);
            if (e100km < 0 || e100km > 6 || n100km < 0 || n100km > 12) return GridReference.Invalid;

            int half = digits.Length / 2;
            double unit = Math.Pow(10, 5 - half);
            double e = int.Parse(digits.Substring(0, half), CultureInfo.InvariantCulture) * unit;
            double n = int.Parse(digits.Substring(half), CultureInfo.InvariantCulture) * unit;
            return new GridReference(e100km * 100000 + e, n100km * 100000 + n);
        }

        // Airy 1830 ellipsoid and the national grid's projection.
        const double AiryA = 6377563.396, AiryB = 6356256.909;
        const double F0 = 0.9996012717;
        const double Lat0 = 49 * Math.PI / 180, Lon0 = -2 * Math.PI / 180;
        const double E0 = 400000, N0 = -100000;
        // WGS84 ellipsoid.
        const double WgsA = 6378137, WgsB = 6356752.314245;

        /// <summary>The WGS84 position of the grid reference (its south-west corner).</summary>
        public static EarthPosition GridReferenceToPosition(GridReference reference)
        {
            if (!GridReference.IsValid(reference)) return EarthPosition.Unknown;
            double a = AiryA, b = AiryB;
            double e2 = 1 - (b * b) / (a * a);
            double n = (a - b) / (a + b), n2 = n * n, n3 = n * n * n;
            double northing = reference.Northing, easting = reference.Easting;

            double lat = Lat0, m = 0;
            do
            {
                lat = (northing - N0 - m) / (a * F0) + lat;
                double ma = (1 + n + 1.25 * n2 + 1.25 * n3) * (lat - Lat0);
                double mb = (3 * n + 3 * n2 + 21.0 / 8 * n3) * Math.Sin(lat - Lat0) * Math.Cos(lat + Lat0);
                double mc = (15.0 / 8 * n2 + 15.0 / 8 * n3) * Math.Sin(2 * (lat - Lat0)) * Math.Cos(2 * (lat + Lat0));
                double md = 35.0 / 24 * n3 * Math.Sin(3 * (lat - Lat0)) * Math.Cos(3 * (lat + Lat0));
                m = b * F0 * (ma - mb + mc - md);
            } while (Math.Abs(northing - N0 - m) >= 0.00001);

            double sinLat = Math.Sin(lat), cosLat = Math.Cos(lat);
            double nu = a * F0 / Math.Sqrt(1 - e2 * sinLat * sinLat);
            double rho = a * F0 * (1 - e2) / Math.Pow(1 - e2 * sinLat * sinLat, 1.5);
            double eta2 = nu / rho - 1;
            double tan = Math.Tan(lat), tan2 = tan * tan, tan4 = tan2 * tan2, tan6 = tan4 * tan2;
            double sec = 1 / cosLat;
            double nu3 = nu * nu * nu, nu5 = nu3 * nu * nu, nu7 = nu5 * nu * nu;
            double vii = tan / (2 * rho * nu);
            double viii = tan / (24 * rho * nu3) * (5 + 3 * tan2 + eta2 - 9 * tan2 * eta2);
            double ix = tan / (720 * rho * nu5) * (61 + 90 * tan2 + 45 * tan4);
            double x = sec / nu;
            double xi = sec / (6 * nu3) * (nu / rho + 2 * tan2);
            double xii = sec / (120 * nu5) * (5 + 28 * tan2 + 24 * tan4);
            double xiia = sec / (5040 * nu7) * (61 + 662 * tan2 + 1320 * tan4 + 720 * tan6);
            double de = easting - E0, de2 = de * de, de3 = de2 * de, de4 = de2 * de2, de5 = de4 * de, de6 = de3 * de3, de7 = de6 * de;
            double osgbLat = lat - vii * de2 + viii * de4 - ix * de6;
            double osgbLon = Lon0 + x * de - xi * de3 + xii * de5 - xiia * de7;

            // OSGB36 to WGS84 through earth-centred coordinates and a Helmert transformation.
            double cx, cy, cz;
            ToCartesian(osgbLat, osgbLon, AiryA, AiryB, out cx, out cy, out cz);
            const double tx = 446.448, ty = -125.157, tz = 542.060, s = -20.4894e-6;
            const double arcsec = Math.PI / (180 * 3600);
            const double rx = 0.1502 * arcsec, ry = 0.2470 * arcsec, rz = 0.8421 * arcsec;
            double x2 = tx + (1 + s) * cx - rz * cy + ry * cz;
            double y2 = ty + rz * cx + (1 + s) * cy - rx * cz;
            double z2 = tz - ry * cx + rx * cy + (1 + s) * cz;
            double wgsLat, wgsLon;
            FromCartesian(x2, y2, z2, WgsA, WgsB, out wgsLat, out wgsLon);
            return EarthPosition.FromRadians(wgsLon, wgsLat);
        }

        static void ToCartesian(double lat, double lon, double a, double b, out double x, out double y, out double z)
        {
            double e2 = 1 - (b * b) / (a * a);
            double nu = a / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
            x = nu * Math.Cos(lat) * Math.Cos(lon);
            y = nu * Math.Cos(lat) * Math.Sin(lon);
            z = nu * (1 - e2) * Math.Sin(lat);
        }

        static void FromCartesian(double x, double y, double z, double a, double b, out double lat, out double lon)
        {
            double e2 = 1 - (b * b) / (a * a);
            double p = Math.Sqrt(x * x + y * y);
            lat = Math.Atan2(z, p * (1 - e2));
            for (int i = 0; i < 10; i++)
            {
                double nu = a / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
                lat = Math.Atan2(z + e2 * nu * Math.Sin(lat), p);
            }
            lon = Math.Atan2(y, x);
        }
    }
}
