using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Asks the handlers to draw one entity of the render list. The handler leaves its hit-test
	/// data in Result (one) or Results (several); with neither, the entity gets an empty result.
	/// </summary>
	internal class RenderEntityEventArgs : EventArgs
	{
		private MapRenderJob job;
		private List<Entity> renderList;
		private int entityIndex;
		private MercatorProjection projection;
		private DrawingContext context;
		private ProjectedDataCache projectedDataCache;
		private LabelContext labelContext;
		private object state;

		public EntityRenderResult[] Results;
		public bool AllowPreview;

		public RenderEntityEventArgs(MapRenderJob job, List<Entity> renderList, int entityIndex, MercatorProjection projection, DrawingContext context,
			ProjectedDataCache projectedDataCache, LabelContext labelContext, object state)
		{
			this.job = job;
			this.renderList = renderList;
			this.entityIndex = entityIndex;
			this.projection = projection;
			this.context = context;
			this.projectedDataCache = projectedDataCache;
			this.labelContext = labelContext;
			this.state = state;
		}

		public MapRenderJob Job
		{
			get { return job; }
		}

		/// <summary>
		/// The entities of this render, in drawing order, after culling.
		/// </summary>
		public List<Entity> RenderList
		{
			get { return renderList; }
		}

		public int EntityIndex
		{
			get { return entityIndex; }
		}

		public Entity Entity
		{
			get { return renderList[entityIndex]; }
		}

		public MercatorProjection Projection
		{
			get { return projection; }
		}

		public DrawingContext Context
		{
			get { return context; }
		}

		public ProjectedDataCache ProjectedDataCache
		{
			get { return projectedDataCache; }
		}

		public LabelContext LabelContext
		{
			get { return labelContext; }
		}

		public object State
		{
			get { return state; }
		}

		/// <summary>
		/// Whether the drawing goes to a printer rather than the screen.
		/// </summary>
		public bool Printing
		{
			get { return context.Printing; }
		}

		/// <summary>
		/// The single result; setting it replaces Results with that one entry.
		/// </summary>
		public EntityRenderResult Result
		{
			get { return Results != null && Results.Length > 0 ? Results[0] : null; }
			set { Results = value == null ? null : new EntityRenderResult[] { value }; }
		}
	}
}
