/*
 * Tests a point against an item's data under a Mercator projection; every implementation must
 * assign area before it returns.
 */
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    internal delegate bool HitTest(PointF point, object hitTestData, MercatorProjection projection, out double area);
}
