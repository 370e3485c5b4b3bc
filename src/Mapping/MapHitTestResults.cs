using System.Collections.Generic;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// What lies under a point of the map: rendered entities, smallest first, and the objects the
	/// overlays report.
	/// </summary>
	internal class MapHitTestResults
	{
		private List<EntityRenderResult> entityResults = new List<EntityRenderResult>();
		private List<object> overlayResults = new List<object>();

		public List<EntityRenderResult> EntityResults
		{
			get { return entityResults; }
		}

		public List<object> OverlayResults
		{
			get { return overlayResults; }
		}
	}
}
