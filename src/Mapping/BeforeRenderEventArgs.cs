using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Raised once before a job's entities are drawn. Handlers may paint the background, supply the
	/// fonts for the session and set the State object that every RenderEntity and AfterRender of
	/// the same job receives.
	/// </summary>
	internal class BeforeRenderEventArgs : EventArgs
	{
		private MapRenderJob job;
		private ProjectedDataCache projectedDataCache;
		private List<Entity> entities;
		private DrawingContext context;

		public MapFonts ScaledFonts;
		public MapFonts UnscaledFonts;
		public object State;
		public bool AllowPreview;

		public BeforeRenderEventArgs(MapRenderJob job, ProjectedDataCache projectedDataCache, List<Entity> entities, DrawingContext context)
		{
			this.job = job;
			this.projectedDataCache = projectedDataCache;
			this.entities = entities;
			this.context = context;
		}

		public MapRenderJob Job
		{
			get { return job; }
		}

		public MercatorProjection Projection
		{
			get { return job.Projection; }
		}

		public ProjectedDataCache ProjectedDataCache
		{
			get { return projectedDataCache; }
		}

		/// <summary>
		/// Every entity found in the view, before culling.
		/// </summary>
		public List<Entity> Entities
		{
			get { return entities; }
		}

		public DrawingContext Context
		{
			get { return context; }
		}
	}
}
