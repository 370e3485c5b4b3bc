/*
 * Carries the data for a map render: AsyncRenderCompletedEventArgs hands a finished
 * MapRenderResult to completion handlers, and MapRenderJob bundles a projection, flags, an
 * optional pixel size and a cancellation token that each new job creates for itself.
 */
using System.Drawing;
using System.Threading;
using System;

namespace Garvelix.PelroZo.Mapping
{
	internal class AsyncRenderCompletedEventArgs : EventArgs
	{
		private MapRenderResult result;

		public AsyncRenderCompletedEventArgs(MapRenderResult result)
		{
			this.result = result;
		}

		public MapRenderResult Result
		{
			get { return result; }
		}
	}

	internal class MapRenderJob
	{
		public MercatorProjection Projection;
		public MapRenderCancellationToken CancellationToken;
		public MapRenderJobFlags Flags;
		public System.Drawing.Size PixelSize;

		public MapRenderJob(MercatorProjection projection, MapRenderJobFlags flags)
		{
			this.Projection = projection;
			this.Flags = flags;
			this.CancellationToken = new MapRenderCancellationToken();
		}

		/// <summary>
		/// Chains to the two-argument constructor first, so the job still gets its fresh
		/// cancellation token; without this overload PixelSize keeps its default empty size.
		/// </summary>
		public MapRenderJob(MercatorProjection projection, MapRenderJobFlags flags, Size pixelSize) : this(projection, flags)
		{
			this.PixelSize = pixelSize;
		}
	}
}
