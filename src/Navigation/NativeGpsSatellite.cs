/*
 * One satellite entry, giving identifier, elevation, azimuth and signal-to-noise ratio as
 * integers.
 */
namespace Garvelix.PelroZo.Navigation
{
	internal struct NativeGpsSatellite
	{
		public int Identifier;
		public int Elevation;
		public int Azimuth;
		public int SignalNoiseRatio;
	}
}
