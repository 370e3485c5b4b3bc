/*
 * Fix quality kinds; Unknown is zero, so a default NativeGpsPosition reports it.
 */
namespace Garvelix.PelroZo.Navigation
{
	internal enum GpsFixQuality
	{
		Unknown,
		Gps,
		DGps
	}
}
