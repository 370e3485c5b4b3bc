/*
 * Passes on a FloatDataSource's changes only when the value has moved by at least the threshold
 * from the last value passed on, or has switched between NaN and a number.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	internal class FloatDataMonitor
	{
		private FloatDataSource dataSource;
		private float threshold;
		public event EventHandler ValueChanged;
		public FloatDataMonitor(FloatDataSource dataSource, float threshold)
		{
			this.dataSource = dataSource;
			this.threshold = threshold;
			dataSource.ValueChanged +=  new EventHandler(this.OnSourceValueChanged);
			this.UpdateValue();
		}
		private float lastValue = float.NaN;
		private void UpdateValue()
		{
			// Differences are measured from the last passed-on value, so drift adds up: with
			// threshold 2 and last 10, a source value of 11.5 is ignored and 12 fires. NaN makes
			// the difference test false, which is why this separate check exists.
			bool knownStateChanged = (float.IsNaN(this.dataSource.Value) && !float.IsNaN(this.lastValue)) || (!float.IsNaN(this.dataSource.Value) && float.IsNaN(this.lastValue));
			if (knownStateChanged || Math.Abs(this.lastValue - this.dataSource.Value) >= this.threshold)
			{
				this.lastValue = this.dataSource.Value;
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
