// Stand-in for Garvelix.Mapping.Entity and its companions (outside library): a named thing on the
// map with a geometry, grouped in packages.
using System;
using System.Collections.Generic;

namespace Garvelix.Mapping
{
    /// <summary>The forms an entity can describe itself in.</summary>
    public enum EntityInformationFormattingType
    {
        Name,
        NameOnly,
        Short,
        Brief,
        Type,
        Plain,
        Full,
        Extended,
        Multiline,
        HTML,
    }

    public abstract class Entity
    {
        protected Entity() { }

        protected Entity(string name, Geometry geometry)
        {
            this.Name = name;
            this.Geometry = geometry;
        }

        public virtual string Name { get; protected set; }

        public virtual Geometry Geometry { get; protected set; }

        /// <summary>Vertical limits, or null for things without any.</summary>
        public virtual VerticalGeometry VerticalGeometry { get; protected set; }

        /// <summary>The position standing for the entity.</summary>
        public virtual EarthPosition Position
        {
            get { return this.Geometry != null ? this.Geometry.GetPosition() : EarthPosition.Unknown; }
        }

        /// <summary>A word for what kind of thing this is, from its class name.</summary>
        protected virtual string TypeName
        {
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// True when the entity need not be drawn: it has no geometry, lies outside the region, or
        /// an area smaller than minSize pixels across at pixelsPerMile.
        /// </summary>
        public virtual bool ShouldCull(EarthClippingRegion region, double pixelsPerMile, double scale, float minSize)
        {
            Geometry geometry = this.Geometry;
            if (geometry == null) return true;
            EarthClippingRegion extent = geometry.ClippingRegion;
            if (extent == null || region == null) return extent == null;
            if (!region.IntersectsWith(extent)) return true;
            if (geometry is TwoDimensionalGeometry && !(geometry is MultiPointGeometry))
            {
                double sizeInPixels = Math.Max(extent.GetApproximateWidth(), extent.GetApproximateHeight()) * pixelsPerMile;
                if (sizeInPixels < minSize) return true;
            }
            return false;
        }

        public virtual string ToString(EntityInformationFormattingType format)
        {
            string name = this.Name ?? string.Empty;
            switch (format)
            {
                case EntityInformationFormattingType.Type: return this.TypeName;
                case EntityInformationFormattingType.Name:
                case EntityInformationFormattingType.NameOnly: return name;
                case EntityInformationFormattingType.Short:
                case EntityInformationFormattingType.Brief: return this.TypeName + " " + name;
                case EntityInformationFormattingType.Multiline: return this.TypeName + "\n" + name + "\n" + this.Position.ToPlainString();
                case EntityInformationFormattingType.HTML: return "<b>" + System.Security.SecurityElement.Escape(name) + "</b><br/>" + this.Position.ToPlainString();
                default: return this.TypeName + " " + name + " " + this.Position.ToPlainString();
            }
        }

        public override string ToString() { return this.ToString(EntityInformationFormattingType.Short); }
    }

    /// <summary>A set of entities loaded together (for example from one file), with their extent.</summary>
    public class EntityPackage<T> where T : Entity
    {
        public EntityPackage(IEnumerable<T> entities)
        {
            this.Entities = new List<T>(entities);
        }

        public List<T> Entities { get; private set; }

        public int Count { get { return this.Entities.Count; } }

        /// <summary>The region covering every entity's geometry, or null when there are none.</summary>
        public EarthClippingRegion ClippingRegion
        {
            get
            {
                EarthClippingRegion region = null;
                foreach (T entity in this.Entities)
                {
                    EarthClippingRegion r = entity.Geometry != null ? entity.Geometry.ClippingRegion : null;
                    if (r == null) continue;
                    if (region == null) region = r.Clone(); else region.Union(r);
                }
                return region;
            }
        }
    }
}
