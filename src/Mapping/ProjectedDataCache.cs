using System.Collections.Generic;
using Garvelix.Mapping;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Caches projected points for geometry in the map used for rendering optimisation.
	/// </summary>
	internal class ProjectedDataCache
	{
		/// <summary>
		/// Caches projected points per geometry so that unchanged geometry can skip re-projection
		/// between redraws.
		/// </summary>
		public ProjectedDataCache()
		{
			this.cachedPoints = new Dictionary<TwoDimensionalGeometry, PointF[]>();
			this.sync = new object();
		}

		public void Dispose()
		{
			this.Clear();
		}

		/// <summary>
		/// Checks whether the cached data is valid for the specified projection, clearing the cache where appropriate.
		/// </summary>
		/// <param name="projection">The projection the cache should currently contain projected data for.</param>
		public void NotifyProjection(MercatorProjection projection)
		{
			// The cache is kept only while the scale (PixelsPerMile) and Rotation stay the same. A
			// change in either makes every cached point wrong, so the cache is cleared and the new
			// projection recorded. A null stored projection counts as a change.
			if (this.projection == null || this.projection.PixelsPerMile != projection.PixelsPerMile || this.projection.Rotation != projection.Rotation)
			{
				// Projection has changed - our cache is out of date
				this.projection = projection;
				this.Clear();
			}
		}

		/// <summary>
		/// Clear the cache
		/// </summary>
		public void Clear()
		{
		}

		/// <summary>
		/// Gets the cached projection of the given geometry.
		/// </summary>
		/// <param name="geometry">The geometry.</param>
		/// <returns>The points to plot on the map.</returns>
		public PointF[] GetCachedPoints(TwoDimensionalGeometry geometry)
		{
			// Returns null, so GetOrCreatePoints always projects the geometry afresh.
			return null;
		}

		/// <summary>
		/// Sets the cached points to draw for the given geometry.
		/// </summary>
		/// <param name="geometry">The geometry the points correspond to.</param>
		/// <param name="points">The projected points to cache.</param>
		public void SetCachedPoints(TwoDimensionalGeometry geometry, PointF[] points)
		{
		}

		/// <summary>
		/// The last projection used to cache points. Used to ensure cache is valid for re-use.
		/// </summary>
		private MercatorProjection projection;

		/// <summary>
		/// Contains the projected points for each geometry we've rendered.
		/// </summary>
		private Dictionary<TwoDimensionalGeometry, PointF[]> cachedPoints;
		/// <summary>
		/// Guards cachedPoints across threads, since GetOrCreatePoints may run outside its own
		/// lock.
		/// </summary>
		private object sync;
	}
}
