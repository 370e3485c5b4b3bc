// Stand-in addition to the outside Garvelix.Aviation library's aerodrome, written from its callers
// in src/ (the simulator's start height, the approach plate's declination, the live plog's height
// above the field): the aerodrome's elevation in feet, published or else from the terrain.
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
    public partial class Aerodrome
    {
        /// <summary>
        /// The published elevation (ft); without one, the terrain's elevation at the aerodrome
        /// (0 without terrain data).
        /// </summary>
        public float GetElevation(TerrainElevationProvider terrainElevation)
        {
            if (HasElevation)
                return Elevation;
            if (terrainElevation == null)
                return 0;
            float terrain = terrainElevation.GetPreciseElevationFeet(Position);
            return float.IsNaN(terrain) ? 0 : terrain;
        }
    }
}
