// Stand-in for Garvelix.Mapping.Managers.EarthClippingManager (outside library): finds the
// entities of a MapDataManager that fall in a region.
using System;
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
    public class EarthClippingManager : IDisposable
    {
        private MapDataManager mapData;

        public EarthClippingManager(MapDataManager mapData)
        {
            this.mapData = mapData;
        }

        /// <summary>The map data's entities that are not culled for the region and scale.</summary>
        public List<Entity> GetEntities(EarthClippingRegion region, double pixelsPerMile, double scale, float minSize)
        {
            List<Entity> result = new List<Entity>();
            if (this.mapData == null) return result;
            foreach (Entity entity in this.mapData.GetEntities())
            {
                if (!entity.ShouldCull(region, pixelsPerMile, scale, minSize)) result.Add(entity);
            }
            return result;
        }

        public void Dispose()
        {
            this.mapData = null;
        }
    }
}
