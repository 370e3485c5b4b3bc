/*
 * Memoises, per airspace, the maximum terrain elevation under its clipping region, read from the
 * provider's Srtm30 data. When the provider reports changed data availability, all cached values
 * are dropped and RedrawNeeded is raised.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Mapping
{
    class AirspaceTerrainElevationCache
    {
        public event EventHandler RedrawNeeded;

        private TerrainElevationProvider terrainElevation;
        private Dictionary<AirspaceEntity, int> cachedValues;

        public AirspaceTerrainElevationCache(TerrainElevationProvider terrainElevation)
        {
            this.terrainElevation = terrainElevation;
            terrainElevation.TerrainDataAvailabilityChanged += OnDependentItemChanged;

            cachedValues = new Dictionary<AirspaceEntity, int>();
        }

        protected virtual void OnRedrawNeeded(EventArgs e)
        {
            if (RedrawNeeded != null)
                RedrawNeeded(this, e);
        }

        void OnDependentItemChanged(object sender, EventArgs e)
        {
            cachedValues.Clear();
            // Clearing first means handlers that redraw see recomputed elevations, not stale ones.
            this.OnRedrawNeeded(e);
        }
        
        public int GetMaximumTerrainElevationUnderAirspace(AirspaceEntity airspace)
        {
            int value;
            if (!cachedValues.TryGetValue(airspace, out value))
            {
                // The int cast truncates, e.g. 1234.9 becomes 1234; the result is stored so later
                // calls for this airspace skip the lookup.
                value = (int)terrainElevation.Srtm30.GetMaximumElevation(airspace.Geometry.ClippingRegion);
                cachedValues[airspace] = value;
            }

            return value;
        }
    }
}
