using System;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Raised once after a job's entities and labels are drawn. IsComplete starts true; a handler
	/// clears it when part of the map (such as terrain) is not final yet.
	/// </summary>
	internal class AfterRenderEventArgs : EventArgs
	{
		private MapRenderJob job;
		private DrawingContext context;
		private object state;

		public bool IsComplete = true;

		public AfterRenderEventArgs(MapRenderJob job, DrawingContext context, object state)
		{
			this.job = job;
			this.context = context;
			this.state = state;
		}

		public MapRenderJob Job
		{
			get { return job; }
		}

		public MercatorProjection Projection
		{
			get { return job.Projection; }
		}

		public DrawingContext Context
		{
			get { return context; }
		}

		public object State
		{
			get { return state; }
		}
	}
}
