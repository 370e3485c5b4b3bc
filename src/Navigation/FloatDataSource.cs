/*
 * Holds one float reading, NaN until first fed, and raises ValueChanged when FeedData stores a
 * different value.
 */
using System;

namespace Garvelix.PelroZo.Navigation
{
	internal class FloatDataSource
	{
		private float value = float.NaN;
		public event EventHandler ValueChanged;
		public FloatDataSource()
		{
		}
		public void FeedData(float value)
		{
			// NaN never equals itself, so feeding NaN over NaN still raises the event, and
			// monitors then ignore it.
			if (value != this.value)
			{
				this.value = value;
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
		public float Value
		{
			get
			{
				return this.value;
			}
		}
	}
}
