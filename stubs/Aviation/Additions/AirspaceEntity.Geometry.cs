// Stand-in addition to the outside Garvelix.Aviation library's airspace entity, written from its
// callers in src/: an airspace's outline is an area, handed to the map's area drawing as it is.
namespace Garvelix.Aviation
{
    public partial class AirspaceEntity
    {
        /// <summary>The airspace's area; null for a notice with no position (it has only a point).</summary>
        public new Garvelix.Mapping.TwoDimensionalGeometry Geometry
        {
            get { return base.Geometry as Garvelix.Mapping.TwoDimensionalGeometry; }
        }
    }
}
