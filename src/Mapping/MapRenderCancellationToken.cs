namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Cancellation flag of one render job. The UI thread sets it while the render thread reads it
	/// between entities, so the field is volatile.
	/// </summary>
	internal class MapRenderCancellationToken
	{
		private volatile bool cancelled;

		public bool Cancelled
		{
			get { return cancelled; }
			set { cancelled = value; }
		}
	}
}
