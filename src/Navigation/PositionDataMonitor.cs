/*
 * Does for a PositionDataSource what FloatDataMonitor does for floats. ValueChanged fires only
 * when the position has moved at least the threshold from the last position passed on, as measured
 * by GreatCircle.CalculateDistance, or has switched to or from Unknown.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	internal class PositionDataMonitor
	{
		private PositionDataSource dataSource;
		private double threshold;
		public event EventHandler ValueChanged;
		public PositionDataMonitor(PositionDataSource dataSource, double threshold)
		{
			this.dataSource = dataSource;
			this.threshold = threshold;
			dataSource.ValueChanged += new EventHandler(this.OnSourceValueChanged);
			// No handler can be attached yet, so this call only seeds lastPosition with the
			// source's current position.
			this.UpdateValue();
		}
		private EarthPosition lastPosition = EarthPosition.Unknown;
		private void UpdateValue()
		{
			bool knownStateChanged = (this.dataSource.Position == EarthPosition.Unknown && this.lastPosition != EarthPosition.Unknown) || (this.dataSource.Position != EarthPosition.Unknown && this.lastPosition == EarthPosition.Unknown);
			// When knownStateChanged is true, short-circuit evaluation skips the distance call.
			if (knownStateChanged || GreatCircle.CalculateDistance(this.lastPosition, this.dataSource.Position) >= this.threshold)
			{
				this.lastPosition = this.dataSource.Position;
				this.OnValueChanged(EventArgs.Empty);
			}
		}
		protected virtual void OnValueChanged(EventArgs e)
		{
			if (this.ValueChanged != null)
			{
				this.ValueChanged(this, e);
			}
		}
		private void OnSourceValueChanged(object sender, EventArgs e)
		{
			this.UpdateValue();
		}
	}
}
