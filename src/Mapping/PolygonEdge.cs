/*
 * An edge between two integer points, plus an integer distance.
 */
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal struct PolygonEdge
	{
		public Point Point1;
		public Point Point2;
		public int Distance;
	}
}
