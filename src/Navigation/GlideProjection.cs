/*
 * Holds one glide result: the bearing flown, and the bearing and distance from the start to where
 * the glide meets terrain.
 */
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	internal struct GlideProjection
	{
		public double InitialBearing, EventualBearing, Distance;

		public GlideProjection( double initialBearing, double eventualBearing, double distance )
		{
			InitialBearing = initialBearing;
			EventualBearing = eventualBearing;
			Distance = distance;
		}

		public override string ToString()
		{
			return new Velocity( EventualBearing, Distance ).ToString();
		}
	}
}
