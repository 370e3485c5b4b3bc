// Stand-in for the altimetry helpers of the outside Garvelix.Aviation library: the pressure the
// ICAO standard atmosphere gives at an altitude.
using System;

namespace Garvelix.Aviation
{
    public static class Altimetry
    {
        /// <summary>
        /// The standard atmosphere pressure in hPa at an altitude in feet (1013.25 hPa at sea
        /// level, 15°C falling 1.98°C per 1000 ft), as the troposphere formula gives it.
        /// </summary>
        public static double ConvertAltitudeToPressure(double altitudeFeet)
        {
            return 1013.25 * Math.Pow(1.0 - 6.8755856e-6 * altitudeFeet, 5.2558797);
        }
    }
}
