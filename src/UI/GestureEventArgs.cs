using System;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Data of a GestureAwareControl's Gesture event: the direction of the swipe it reports.
	/// </summary>
	internal class GestureEventArgs : EventArgs
	{
		private SwipeDirection direction;

		public GestureEventArgs(SwipeDirection direction)
		{
			this.direction = direction;
		}

		public SwipeDirection Direction
		{
			get { return direction; }
		}
	}
}
