/*
 * Holds a two-coordinate point in double precision, built from raw values, another point, or an
 * IntPoint.
 */
namespace ClipperLib
{
  public struct DoublePoint
  {
    public double X;
    public double Y;

    public DoublePoint(double x, double y)
    {
      this.X = x; this.Y = y;
    }

    public DoublePoint(DoublePoint dp)
    {
      this.X = dp.X; this.Y = dp.Y;
    }

    public DoublePoint(IntPoint ip)
    {
      this.X = ip.X; this.Y = ip.Y;
    }
  }
}
