using System;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Provides a base class for dynamic terrain classes.
	/// </summary>
	/// <remarks>
	/// Garvelix.PelroZo.Mapping.TerrainLayer is a member of this class hierarchy
	/// that supports terrain re-generation after terrain settings changes a.k.a. dynamic
	/// terrain generation.
	/// </remarks>
	abstract class DynamicTerrainBase
	{
		/// <summary>
		/// Represents the stateful, cached generated terrain implementation
		/// that is dependent on the properties of this class.
		/// </summary>
		public abstract int CacheToken { get; }

		/// <summary>
		/// Generates the sea level (lowest land) color for a given terrain elevation.
		/// </summary>
		/// <param name="terrainElevation">Terrain elevation to check.</param>
		/// <returns>Sea level (lowest land) color.</returns>
		public abstract Color GetTerrainColor(float terrainElevation);

		/// <summary>
		/// Signals that the tiles need redrawing, indicating that the terrain needs to regenerate bitmaps.
		/// </summary>
		public event EventHandler TilesNeedRedrawing;

		/// <summary>
		/// The handler is raised with this instance as the sender; when no handler is attached,
		/// nothing happens.
		/// </summary>
		protected virtual void OnTilesNeedRedrawing(EventArgs e)
		{
			if (this.TilesNeedRedrawing != null)
			{
				TilesNeedRedrawing(this, e);
			}
		}
	}
}
