using Garvelix.Mapping;
using Garvelix.PelroZo;

namespace Garvelix.PelroZo.Analysis
{
    /// <summary>
    /// Describes a snapshot of a flight log.
    /// </summary>
    internal struct FlightLogSnapshot
    {
        /// <summary>
        /// Position of the aircraft at the snapshot instant.
        /// </summary>
        public EarthPosition Position;
        /// <summary>
        /// Elapsed time from the beginning of the flight, in seconds.
        /// </summary>
        public int ElapsedTime;
        /// <summary>
        /// Altitude at the snapshot instant.
        /// </summary>
        public float Altitude;
        /// <summary>
        /// Speed at the snapshot instant.
        /// </summary>
        public float Speed;
        /// <summary>
        /// Heading at the snapshot instant.
        /// </summary>
        public float Heading;
        /// <summary>
        /// Accumulated distance from the beginning of the flight, in meters.
        /// </summary>
        internal double CumulativeDistance;
    }
}
