/*
 * Holds one drawable stretch of a flight log track: the positions are simplified to the given
 * precision before becoming a polyline, and a flag records whether the stretch bridges a gap in
 * recording.
 */
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
  internal class FlightLogLateralGeometryPart
  {
    private PolylineGeometry geometry;
    private bool broken;

    public FlightLogLateralGeometryPart ( EarthPosition [ ] positions , bool broken , double precision )
    {
      this.broken = broken;
      positions = GeometryUtilities.ReduceLineComplexity ( positions , precision , false );
      this.geometry = new PolylineGeometry ( positions );
    }

    public PolylineGeometry Geometry
    {
      get
      {
        return this.geometry;
      }
    }

    public bool Broken
    {
      get
      {
        return this.broken;
      }
    }
  }
}
