/*
 * Groups point-of-interest rendering in a static class whose one method takes render-entity event
 * data and the point.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;

using System.Drawing;

using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;

namespace Garvelix.PelroZo.Mapping
{
	internal static class PointOfInterestRendering
	{
		public static void RenderPointOfInterest(RenderEntityEventArgs e, PointOfInterest poi) {
			
		}
	}
}
