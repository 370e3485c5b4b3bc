namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Stacking layers of map overlays that are named rather than numbered in their own class.
	/// Overlays are drawn from low to high: the route is at 20, flight logs at 29, approach
	/// services at 31 and the aircraft at 40, so the breadcrumb trail of the journey logger sits
	/// over the planned route and the logs and under the aircraft.
	/// </summary>
	internal static class OverlayLayers
	{
		public const int JourneyLogger = 30;
	}
}
