// Stands in for the maximum elevation figure service of the outside Garvelix.Aviation library,
// written from its caller in src/: figures come from the terrain grids.
using System;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Maximum elevation figures for one-degree cells of latitude and longitude.
	/// </summary>
	public class GridMefService
	{
		TerrainElevationProvider terrainElevation;

		public GridMefService(TerrainElevationProvider terrainElevation)
		{
			this.terrainElevation = terrainElevation;
		}

		/// <summary>
		/// The highest terrain, in feet, of the one-degree cell whose south-west corner is at the
		/// longitude and latitude (negative where the whole cell lies below sea level); NaN without
		/// terrain data.
		/// </summary>
		public float GetMaximumObstruction(float longitude, float latitude)
		{
			return terrainElevation.Srtm30.GetMaximum(latitude + 1.0, longitude, latitude, longitude + 1.0);
		}
	}
}
