using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A finished render: the job it answers, the bitmap drawn (owned by this result and released
	/// by Dispose) and each rendered entity's hit-test result.
	/// </summary>
	internal class MapRenderResult : IDisposable
	{
		private MapRenderJob job;
		private Bitmap layer;
		private Dictionary<Entity, EntityRenderResult> entityRenderResults;

		public bool IsComplete;
		public int RenderTime;

		public MapRenderResult(MapRenderJob job, Bitmap layer)
		{
			this.job = job;
			this.layer = layer;
			this.entityRenderResults = new Dictionary<Entity, EntityRenderResult>();
		}

		public MapRenderJob Job
		{
			get { return job; }
		}

		public Bitmap Layer
		{
			get { return layer; }
			set { layer = value; }
		}

		public Dictionary<Entity, EntityRenderResult> EntityRenderResults
		{
			get { return entityRenderResults; }
		}

		/// <summary>
		/// A later result for the same entity replaces the earlier one.
		/// </summary>
		public void SetEntityRenderResult(Entity entity, EntityRenderResult result)
		{
			entityRenderResults[entity] = result;
		}

		public void Dispose()
		{
			if (layer != null)
			{
				layer.Dispose();
				layer = null;
			}
		}
	}
}
