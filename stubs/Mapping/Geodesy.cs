// Stand-in for the geodesy part of Garvelix.Mapping (outside library): great circle and rhumb
// line courses on a spherical earth (distances in nautical miles, bearings in true degrees),
// bearing arithmetic and wind-triangle velocities.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Garvelix.Mapping
{
    /// <summary>A course from Start to Finish along some kind of line.</summary>
    public abstract class CourseBase
    {
        /// <summary>Mean earth radius in nautical miles (6371 km / 1852 m).</summary>
        public const double EarthRadius = 3440.0648;

        private readonly EarthPosition start;
        private readonly EarthPosition finish;

        protected CourseBase(EarthPosition start, EarthPosition finish)
        {
            this.start = start;
            this.finish = finish;
        }

        public EarthPosition Start { get { return this.start; } }
        public EarthPosition Finish { get { return this.finish; } }

        /// <summary>Length in nautical miles.</summary>
        public abstract double Distance { get; }

        /// <summary>Initial true heading in degrees (for a rhumb line, the heading all the way).</summary>
        public abstract double Heading { get; }

        /// <summary>The position the given distance (nm) along the course from Start.</summary>
        protected abstract EarthPosition GetPositionAlong(double distance);

        /// <summary>
        /// Positions along the course from Start to Finish, no further apart than spacing (nm),
        /// both ends included.
        /// </summary>
        public EarthPosition[] GetPositions(double spacing)
        {
            double distance = this.Distance;
            int steps = spacing > 0 ? Math.Max(1, (int)Math.Ceiling(distance / spacing)) : 1;
            steps = Math.Min(steps, 10000);
            EarthPosition[] positions = new EarthPosition[steps + 1];
            positions[0] = this.start;
            for (int i = 1; i < steps; i++)
            {
                positions[i] = this.GetPositionAlong(distance * i / steps);
            }
            positions[steps] = this.finish;
            return positions;
        }

        /// <summary>The region covering the course (sampled every few miles).</summary>
        public EarthClippingRegion ClippingRegion
        {
            get
            {
                EarthClippingRegion region = new EarthClippingRegion(this.start);
                foreach (EarthPosition p in this.GetPositions(Math.Max(this.Distance / 50, 1)))
                {
                    region.AddRangePoint(p);
                }
                return region;
            }
        }

        internal static double ToRadians(double d) { return d * Math.PI / 180.0; }
        internal static double ToDegrees(double r) { return r * 180.0 / Math.PI; }
    }

    public class GreatCircle : CourseBase
    {
        public GreatCircle(EarthPosition start, EarthPosition finish) : base(start, finish) { }

        public override double Distance { get { return CalculateDistance(this.Start, this.Finish); } }
        public override double Heading { get { return CalculateHeading(this.Start, this.Finish); } }

        protected override EarthPosition GetPositionAlong(double distance)
        {
            return CalculatePosition(this.Start, this.Heading, distance);
        }

        /// <summary>Great circle distance in nautical miles (haversine).</summary>
        public static double CalculateDistance(EarthPosition p1, EarthPosition p2)
        {
            double lat1 = p1.LatitudeInRadians, lat2 = p2.LatitudeInRadians;
            double dLat = lat2 - lat1;
            double dLon = p2.LongitudeInRadians - p1.LongitudeInRadians;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(Math.Max(0, 1 - a)));
        }

        /// <summary>Initial true heading from p1 to p2, 0 to 360 degrees.</summary>
        public static double CalculateHeading(EarthPosition p1, EarthPosition p2)
        {
            double lat1 = p1.LatitudeInRadians, lat2 = p2.LatitudeInRadians;
            double dLon = p2.LongitudeInRadians - p1.LongitudeInRadians;
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            return BearingUtilities.Normalize(ToDegrees(Math.Atan2(y, x)));
        }

        /// <summary>The position reached from p along the true bearing after distance nm.</summary>
        public static EarthPosition CalculatePosition(EarthPosition p, double bearing, double distance)
        {
            double delta = distance / EarthRadius;
            double theta = ToRadians(bearing);
            double lat1 = p.LatitudeInRadians, lon1 = p.LongitudeInRadians;
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(delta) + Math.Cos(lat1) * Math.Sin(delta) * Math.Cos(theta));
            double lon2 = lon1 + Math.Atan2(Math.Sin(theta) * Math.Sin(delta) * Math.Cos(lat1),
                Math.Cos(delta) - Math.Sin(lat1) * Math.Sin(lat2));
            lon2 = (lon2 + 3 * Math.PI) % (2 * Math.PI) - Math.PI;
            return EarthPosition.FromRadians(lon2, lat2);
        }

        /// <summary>
        /// Distance (nm) of position from the great circle through start and finish; positive to
        /// the right of the course.
        /// </summary>
        public static double CalculateCrossTrackError(EarthPosition start, EarthPosition finish, EarthPosition position)
        {
            double alongTrack;
            return CalculateCrossTrackError(start, finish, position, out alongTrack);
        }

        /// <summary>As above, also giving the distance (nm) along the course to the abeam point.</summary>
        public static double CalculateCrossTrackError(EarthPosition start, EarthPosition finish, EarthPosition position, out double distanceFromStart)
        {
            double d13 = CalculateDistance(start, position) / EarthRadius;
            double theta13 = ToRadians(CalculateHeading(start, position));
            double theta12 = ToRadians(CalculateHeading(start, finish));
            double xt = Math.Asin(Math.Sin(d13) * Math.Sin(theta13 - theta12));
            double at = Math.Acos(Math.Max(-1, Math.Min(1, Math.Cos(d13) / Math.Cos(xt))));
            // Behind the start the along-track distance is negative.
            if (Math.Cos(theta13 - theta12) < 0) at = -at;
            distanceFromStart = at * EarthRadius;
            return xt * EarthRadius;
        }
    }

    public class RhumbLine : CourseBase
    {
        public RhumbLine(EarthPosition start, EarthPosition finish) : base(start, finish) { }

        public override double Distance { get { return CalculateDistance(this.Start, this.Finish); } }
        public override double Heading { get { return CalculateHeading(this.Start, this.Finish); } }

        protected override EarthPosition GetPositionAlong(double distance)
        {
            return CalculatePosition(this.Start, this.Heading, distance);
        }

        static double StretchedLatitudeDifference(double lat1, double lat2)
        {
            return Math.Log(Math.Tan(Math.PI / 4 + lat2 / 2) / Math.Tan(Math.PI / 4 + lat1 / 2));
        }

        static double WrapLongitudeDifference(double dLon)
        {
            if (Math.Abs(dLon) > Math.PI) dLon = dLon > 0 ? -(2 * Math.PI - dLon) : (2 * Math.PI + dLon);
            return dLon;
        }

        /// <summary>Constant true heading from p1 to p2, 0 to 360 degrees.</summary>
        public static double CalculateHeading(EarthPosition p1, EarthPosition p2)
        {
            double dPsi = StretchedLatitudeDifference(p1.LatitudeInRadians, p2.LatitudeInRadians);
            double dLon = WrapLongitudeDifference(p2.LongitudeInRadians - p1.LongitudeInRadians);
            return BearingUtilities.Normalize(ToDegrees(Math.Atan2(dLon, dPsi)));
        }

        /// <summary>Rhumb line distance in nautical miles.</summary>
        public static double CalculateDistance(EarthPosition p1, EarthPosition p2)
        {
            double lat1 = p1.LatitudeInRadians, lat2 = p2.LatitudeInRadians;
            double dLat = lat2 - lat1;
            double dPsi = StretchedLatitudeDifference(lat1, lat2);
            double q = Math.Abs(dPsi) > 1e-12 ? dLat / dPsi : Math.Cos(lat1);
            double dLon = WrapLongitudeDifference(p2.LongitudeInRadians - p1.LongitudeInRadians);
            return Math.Sqrt(dLat * dLat + q * q * dLon * dLon) * EarthRadius;
        }

        /// <summary>The position reached from p on a constant true heading after distance nm.</summary>
        public static EarthPosition CalculatePosition(EarthPosition p, double heading, double distance)
        {
            double delta = distance / EarthRadius;
            double theta = ToRadians(heading);
            double lat1 = p.LatitudeInRadians, lon1 = p.LongitudeInRadians;
            double dLat = delta * Math.Cos(theta);
            double lat2 = lat1 + dLat;
            if (Math.Abs(lat2) > Math.PI / 2) lat2 = lat2 > 0 ? Math.PI - lat2 : -Math.PI - lat2;
            double dPsi = StretchedLatitudeDifference(lat1, lat2);
            double q = Math.Abs(dPsi) > 1e-12 ? dLat / dPsi : Math.Cos(lat1);
            double lon2 = lon1 + delta * Math.Sin(theta) / q;
            lon2 = (lon2 + 3 * Math.PI) % (2 * Math.PI) - Math.PI;
            return EarthPosition.FromRadians(lon2, lat2);
        }
    }

    public static class BearingUtilities
    {
        /// <summary>The angle brought into 0 (inclusive) to 360 (exclusive).</summary>
        public static double Normalize(double angle)
        {
            angle %= 360.0;
            if (angle < 0) angle += 360.0;
            return angle >= 360.0 ? 0.0 : angle;
        }

        /// <summary>
        /// The turn from bearing 'from' to bearing 'to', -180 to 180: positive when 'to' is
        /// clockwise (to the right) of 'from'.
        /// </summary>
        public static double GetDifference(double from, double to)
        {
            double d = Normalize(to - from);
            return d > 180.0 ? d - 360.0 : d;
        }

        /// <summary>True when the two bearings are within tolerance degrees of each other.</summary>
        public static bool AreAnglesClose(double a, double b, double tolerance)
        {
            return Math.Abs(GetDifference(a, b)) <= tolerance;
        }

        /// <summary>True when bearing a lies anticlockwise (to the left) of bearing b.</summary>
        public static bool IsToTheLeftOf(double a, double b)
        {
            return GetDifference(b, a) < 0;
        }

        static readonly string[] points = { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW" };

        /// <summary>The nearest of the 16 compass points, e.g. 100 gives "E".</summary>
        public static string GetCompassPoint(double bearing)
        {
            return points[(int)Math.Round(Normalize(bearing) / 22.5) % 16];
        }
    }

    /// <summary>
    /// A direction (true degrees) and a speed (knots). For wind the direction is the one it blows
    /// from.
    /// </summary>
    public struct Velocity
    {
        private double direction;
        private readonly double speed;

        public Velocity(double direction, double speed)
        {
            this.direction = direction;
            this.speed = speed;
        }

        public static readonly Velocity Invalid = new Velocity(double.NaN, double.NaN);

        public double Direction { get { return this.direction; } set { this.direction = value; } }
        public double Speed { get { return this.speed; } }

        public static bool operator ==(Velocity a, Velocity b) { return a.direction.Equals(b.direction) && a.speed.Equals(b.speed); }
        public static bool operator !=(Velocity a, Velocity b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Velocity && (Velocity)obj == this; }
        public override int GetHashCode() { return this.direction.GetHashCode() ^ (this.speed.GetHashCode() * 397); }

        /// <summary>"060/100".</summary>
        public override string ToString()
        {
            if (this == Invalid) return "---/---";
            return ((int)Math.Round(BearingUtilities.Normalize(this.direction)) % 360).ToString("000", CultureInfo.InvariantCulture)
                + "/" + Math.Round(this.speed).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Track and groundspeed flying the heading at the airspeed in the wind.</summary>
        public static Velocity FindTrackAndGroundspeed(Velocity wind, double heading, double airspeed)
        {
            double h = CourseBase.ToRadians(heading);
            double toward = CourseBase.ToRadians(wind.direction + 180.0);
            double north = airspeed * Math.Cos(h) + wind.speed * Math.Cos(toward);
            double east = airspeed * Math.Sin(h) + wind.speed * Math.Sin(toward);
            return new Velocity(BearingUtilities.Normalize(CourseBase.ToDegrees(Math.Atan2(east, north))), Math.Sqrt(north * north + east * east));
        }

        /// <summary>
        /// Heading to fly at the airspeed to make good the track in the wind, and the groundspeed;
        /// Invalid when the wind is too strong to hold the track.
        /// </summary>
        public static Velocity FindHeadingAndGroundspeed(Velocity wind, double track, double airspeed)
        {
            double windAngle = CourseBase.ToRadians(wind.direction - track);
            double crossRatio = wind.speed * Math.Sin(windAngle) / airspeed;
            if (double.IsNaN(crossRatio) || Math.Abs(crossRatio) > 1) return Invalid;
            double correction = Math.Asin(crossRatio);
            double groundspeed = airspeed * Math.Cos(correction) - wind.speed * Math.Cos(windAngle);
            if (groundspeed <= 0) return Invalid;
            return new Velocity(BearingUtilities.Normalize(track + CourseBase.ToDegrees(correction)), groundspeed);
        }
    }
}
