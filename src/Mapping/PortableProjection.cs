using System.Drawing;
using Garvelix;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping {
  public abstract class PortableProjection {

    /// <summary>
    /// Primary method to convert a position into a platform coordinate. Invalid values are returned as NaN
    /// coordinates.
    /// </summary>
    public abstract PointF WorldToLocalPlatform(EarthPosition position);

    /// <summary>
    /// Primary method to convert a platform coordinate into a position.
    /// </summary>
    public abstract EarthPosition LocalToWorldPlatform(PointF point);

    /// <summary>
    /// The scale of the projection
    /// </summary>
    public abstract double Scale { get; set; }

    /// <summary>
    /// The length of one nautical mile in platform coordinates
    /// </summary>
    public abstract float WholeMile { get; }

    /// <summary>
    /// The length of one metre in platform coordinates
    /// </summary>
    public float Metre {
      // A nautical mile is 1852 metres. For example, a WholeMile of 92.6 gives 0.05 per metre.
      get { return WholeMile / 1852f; }
    }

    /// <summary>
    /// Gets the bounds of the client (screen) area
    /// </summary>
    public abstract RectangleF GetClientBoundsInPlatformCoordinates();

    /// <summary>
    /// Gets the ClippingRegion that can be used for Earth geography searches to find what falls
    /// into the visible square of the screen
    /// </summary>
    public abstract EarthClippingRegion ClippingRegion { get; }
    
    protected PortableProjection() {}

    /// <summary>
    /// Both coordinates are NaN. Callers have to test with float.IsNaN, because == never matches
    /// NaN.
    /// </summary>
    public static readonly PointF InvalidPoint = new PointF(float.NaN, float.NaN);
  }
}
