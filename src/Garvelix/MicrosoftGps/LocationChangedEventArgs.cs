using System;

namespace Garvelix.MicrosoftGps
{
	/// <summary>
	/// Contains information about the event happening.
	/// </summary>
	internal class LocationChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Readers get the exact instance passed in; the argument object holds no copy.
		/// </summary>
		private GpsPosition position;

		/// <summary>
		/// Constructor supplied with the position of GPS device.
		/// </summary>
		/// <param name="position">GPS device position.</param>
		public LocationChangedEventArgs(GpsPosition position)
		{
			this.position = position;
		}

		/// <summary>
		/// Gets coordinates, direction, velocity and the time of the fix.
		/// </summary>
		public GpsPosition Position
		{
			get
			{
				return position;
			}
		}
	}
}
