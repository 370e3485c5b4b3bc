// Stand-in for the sun calculations of the outside mapping library: sunrise and sunset (or the
// start and end of civil twilight) for a position and date, from the public NOAA solar position
// formulas.
using System;

namespace Garvelix.Mapping
{
    public class SunCalculations
    {
        /// <summary>Sun centre altitude at sunrise/sunset (refraction and semi-diameter allowed for).</summary>
        const double SunriseAltitude = -0.833;
        /// <summary>Sun centre altitude at the start and end of civil twilight.</summary>
        const double CivilTwilightAltitude = -6.0;

        private SunCalculations(DateTime sunrise, DateTime sunset)
        {
            this.Sunrise = sunrise;
            this.Sunset = sunset;
        }

        /// <summary>Sunrise (or morning civil twilight) in UTC; DateTime.MinValue when it does not happen that day.</summary>
        public DateTime Sunrise { get; private set; }

        /// <summary>Sunset (or evening civil twilight) in UTC; DateTime.MinValue when it does not happen that day.</summary>
        public DateTime Sunset { get; private set; }

        /// <summary>
        /// The times for the UTC date of 'date' at the position (degrees, east positive); twilight
        /// gives the start and end of civil twilight instead of sunrise and sunset.
        /// </summary>
        public static SunCalculations ForDate(double latitude, double longitude, DateTime date, bool twilight)
        {
            double altitude = twilight ? CivilTwilightAltitude : SunriseAltitude;
            DateTime day = date.Date;
            return new SunCalculations(
                EventTime(latitude, longitude, day, altitude, true),
                EventTime(latitude, longitude, day, altitude, false));
        }

        static DateTime EventTime(double latitude, double longitude, DateTime day, double altitude, bool rising)
        {
            // Two passes: the second uses the sun's position at the first estimate.
            double minutes = 720 - 4 * longitude;
            for (int pass = 0; pass < 2; pass++)
            {
                double jc = JulianCentury(day.AddMinutes(minutes));
                double declination, equationOfTime;
                SolarPosition(jc, out declination, out equationOfTime);
                double lat = latitude * Math.PI / 180, dec = declination * Math.PI / 180;
                double cosH = (Math.Sin(altitude * Math.PI / 180) - Math.Sin(lat) * Math.Sin(dec)) / (Math.Cos(lat) * Math.Cos(dec));
                if (cosH > 1 || cosH < -1 || double.IsNaN(cosH)) return DateTime.MinValue;
                double hourAngle = Math.Acos(cosH) * 180 / Math.PI;
                double noon = 720 - 4 * longitude - equationOfTime;
                minutes = rising ? noon - 4 * hourAngle : noon + 4 * hourAngle;
            }
            return DateTime.SpecifyKind(day.AddMinutes(minutes), DateTimeKind.Utc);
        }

        static double JulianCentury(DateTime utc)
        {
            double julianDay = utc.ToOADate() + 2415018.5;
            return (julianDay - 2451545.0) / 36525.0;
        }

        static void SolarPosition(double t, out double declination, out double equationOfTime)
        {
            double rad = Math.PI / 180;
            double meanLongitude = (280.46646 + t * (36000.76983 + t * 0.0003032)) % 360;
            double meanAnomaly = 357.52911 + t * (35999.05029 - 0.0001537 * t);
            double eccentricity = 0.016708634 - t * (0.000042037 + 0.0000001267 * t);
            double centre = Math.Sin(meanAnomaly * rad) * (1.914602 - t * (0.004817 + 0.000014 * t))
                + Math.Sin(2 * meanAnomaly * rad) * (0.019993 - 0.000101 * t)
                + Math.Sin(3 * meanAnomaly * rad) * 0.000289;
            double trueLongitude = meanLongitude + centre;
            double omega = 125.04 - 1934.136 * t;
            double apparentLongitude = trueLongitude - 0.00569 - 0.00478 * Math.Sin(omega * rad);
            double meanObliquity = 23 + (26 + (21.448 - t * (46.815 + t * (0.00059 - t * 0.001813))) / 60) / 60;
            double obliquity = meanObliquity + 0.00256 * Math.Cos(omega * rad);
            declination = Math.Asin(Math.Sin(obliquity * rad) * Math.Sin(apparentLongitude * rad)) / rad;
            double y = Math.Tan(obliquity * rad / 2);
            y *= y;
            double l0 = meanLongitude * rad, m = meanAnomaly * rad;
            equationOfTime = 4 / rad * (y * Math.Sin(2 * l0) - 2 * eccentricity * Math.Sin(m)
                + 4 * eccentricity * y * Math.Sin(m) * Math.Cos(2 * l0)
                - 0.5 * y * y * Math.Sin(4 * l0) - 1.25 * eccentricity * eccentricity * Math.Sin(2 * m));
        }
    }
}
