/*
 * Holds the latest EarthPosition, Unknown until first fed, and raises ValueChanged whenever
 * FeedData stores a position unequal to the current one; PositionDataMonitor instances filter
 * these changes by distance.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	internal class PositionDataSource
	{
		private EarthPosition position = EarthPosition.Unknown;
		public event EventHandler ValueChanged;
		public PositionDataSource()
		{
		}
		public void FeedData(EarthPosition position)
		{
			if (position != this.position)
			{
				this.position = position;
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
		public EarthPosition Position
		{
			get
			{
				return this.position;
			}
		}
	}
}
