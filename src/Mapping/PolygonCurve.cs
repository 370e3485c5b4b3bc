/*
 * Describes an arc by its centre, radius, start and sweep angles, and its length.
 */
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal struct PolygonCurve
	{
		public PointF Centre;
		public float Radius;
		public float StartAngle;
		public float SweepAngle;
		public float Length;
	}
}
