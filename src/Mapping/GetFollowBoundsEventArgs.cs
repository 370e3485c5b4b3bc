/*
 * Carries the control's client rectangle to GetFollowBounds handlers, which may replace
 * FollowBounds; FollowBounds starts equal to the client rectangle, so no handler means the whole
 * control.
 */
using System;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	public class GetFollowBoundsEventArgs : EventArgs
	{
		private Rectangle controlBounds;
		private Rectangle followBounds;

		public GetFollowBoundsEventArgs(Rectangle controlBounds)
		{
			this.controlBounds = controlBounds;
			this.followBounds = controlBounds;
		}

		public Rectangle ControlBounds
		{
			get { return controlBounds; }
		}

		public Rectangle FollowBounds
		{
			get { return followBounds; }
			set { followBounds = value; }
		}
	}
}
