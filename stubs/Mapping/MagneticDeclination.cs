// Stand-in for Garvelix.Mapping.MagneticDeclination (outside library): declination from a
// degree-2 spherical harmonic model of the earth's field (IGRF-13 epoch 2020 main field and
// secular variation, public coefficients), computed for the position and date.
using System;

namespace Garvelix.Mapping
{
    public enum MagneticDeclinationWarning
    {
        None,
        /// <summary>The date lies outside the years the model is good for.</summary>
        OutsideModelDates,
        /// <summary>The horizontal field is weak (near a magnetic pole), so the value is unreliable.</summary>
        NearMagneticPole,
    }

    public class MagneticDeclination
    {
        const double Epoch = 2020.0;
        const double ValidFrom = 2015.0, ValidUntil = 2030.0;
        const double EarthRadiusKm = 6371.2;

        // Schmidt semi-normalised Gauss coefficients (nT) and their yearly change (nT/year):
        // g10, g11, h11, g20, g21, h21, g22, h22.
        static readonly double[] main = { -29404.8, -1450.9, 4652.5, -2499.6, 2982.0, -2991.6, 1677.0, -734.6 };
        static readonly double[] secular = { 5.7, 7.4, -25.9, -11.0, -7.0, -30.2, -2.1, -22.4 };

        /// <summary>
        /// Declination in degrees, east positive, at the latitude and longitude (degrees) and
        /// altitude (feet) on the given date.
        /// </summary>
        public float CalculateDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning)
        {
            double year = date.Year + (date.DayOfYear - 1) / (DateTime.IsLeapYear(date.Year) ? 366.0 : 365.0);
            warning = year < ValidFrom || year > ValidUntil ? MagneticDeclinationWarning.OutsideModelDates : MagneticDeclinationWarning.None;
            double t = Math.Max(ValidFrom, Math.Min(ValidUntil, year)) - Epoch;
            double[] c = new double[main.Length];
            for (int i = 0; i < c.Length; i++) c[i] = main[i] + secular[i] * t;
            double g10 = c[0], g11 = c[1], h11 = c[2], g20 = c[3], g21 = c[4], h21 = c[5], g22 = c[6], h22 = c[7];

            double theta = (90.0 - latitude) * Math.PI / 180.0; // colatitude
            double phi = longitude * Math.PI / 180.0;
            double sin = Math.Sin(theta), cos = Math.Cos(theta);
            if (sin < 1e-9) sin = 1e-9;
            double r = EarthRadiusKm / (EarthRadiusKm + altitude * 0.0003048);
            double f1 = r * r * r, f2 = f1 * r;
            double sqrt3 = Math.Sqrt(3.0);

            // North (X) and east (Y) components.
            double x = f1 * (g10 * -sin + (g11 * Math.Cos(phi) + h11 * Math.Sin(phi)) * cos)
                + f2 * (g20 * -3 * sin * cos
                    + (g21 * Math.Cos(phi) + h21 * Math.Sin(phi)) * sqrt3 * (cos * cos - sin * sin)
                    + (g22 * Math.Cos(2 * phi) + h22 * Math.Sin(2 * phi)) * sqrt3 * sin * cos);
            double y = f1 * (g11 * Math.Sin(phi) - h11 * Math.Cos(phi)) * sin / sin
                + f2 * ((g21 * Math.Sin(phi) - h21 * Math.Cos(phi)) * sqrt3 * sin * cos
                    + 2 * (g22 * Math.Sin(2 * phi) - h22 * Math.Cos(2 * phi)) * (sqrt3 / 2) * sin * sin) / sin;

            if (Math.Sqrt(x * x + y * y) < 2000.0 && warning == MagneticDeclinationWarning.None)
                warning = MagneticDeclinationWarning.NearMagneticPole;
            return (float)(Math.Atan2(y, x) * 180.0 / Math.PI);
        }
    }
}
