using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Navigation
{
  /// <summary>
  /// Options dictating when GlideSafe should calculate glide projections.
  /// </summary>
  public class GlideSafeOptions : BufferedOptions
  {
		/// <summary>
		/// The default computes glides only over water.
		/// </summary>
		private GlideSafeMode mode = GlideSafeMode.WhenOverWater;

		public GlideSafeOptions() { }
		public GlideSafeMode Mode
		{
			get { return mode; }
			set
			{
				if ( value != mode )
				{
					mode = value;
					// Raised only on an actual change, and it drives GlideSafe to recalculate.
					NotifyPropertyChanged();
				}
			}
		}
	}
}
