/*
 * Caches terrain polygons clipped to a margin around the projection's clipping region, so repeated
 * draws of the same raw geometry skip re-clipping. Each call first checks whether the cached
 * region still contains the projection's region; when it does not, it clears every entry and
 * stores an inflated copy. Only then does it look up the geometry, or clip and store it.
 */
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
    internal class TerrainClippingCache
    {
        private EarthClippingRegion clippingRegion;
        private Dictionary<PolygonGeometry, PolygonGeometry> clippedPositions;

        public TerrainClippingCache()
        {
            clippedPositions = new Dictionary<PolygonGeometry, PolygonGeometry>();
        }

        public PolygonGeometry GetClippedPositions(PolygonGeometry rawGeometry, MercatorProjection projection)
        {
            if (clippingRegion == null || !clippingRegion.Contains(projection.ClippingRegion))
            {
                clippedPositions.Clear();
                clippingRegion = projection.ClippingRegion.Clone();
                // The 50 margin lets the view move a little without clearing the cache.
                clippingRegion.Inflate(50);
            }

            PolygonGeometry polyGeom;
            if (!clippedPositions.TryGetValue(rawGeometry, out polyGeom))
            {
                // need to use points, not world points
                EarthPosition[] rawPositions = rawGeometry.GetPoints();
                polyGeom = null;

                if (rawPositions != null)
                {
                    EarthPosition[] clippedPositions = GeometryUtilities.SutherlandHodgman(clippingRegion, rawPositions);

                    if (clippedPositions.Length >= 3)
                    {
                        polyGeom = new PolygonGeometry(clippedPositions, clippingRegion, GeometryLabelHint.None);
                    }
                }

                // Null is stored too, so a geometry with no points or fewer than 3 clipped
                // vertices is not clipped again; the local array shadows the field, hence this.
                this.clippedPositions[rawGeometry] = polyGeom;
            }

            return polyGeom;
        }
    }
}
