using System;

namespace Garvelix.MicrosoftGps
{
	/// <summary>
	/// This class contains information about the device.
	/// </summary>
	internal class DeviceStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Fixed for the life of the event argument; there is no setter.
		/// </summary>
		private GpsDeviceState deviceState;

		/// <summary>
		/// Constructor supplied with the state of GPS device.
		/// </summary>
		/// <param name="deviceState">GPS device state.</param>
		public DeviceStateChangedEventArgs(GpsDeviceState deviceState)
		{
			this.deviceState = deviceState;
		}

		/// <summary>
		/// GPS device state.
		/// </summary>
		public GpsDeviceState DeviceState
		{
			get
			{
				return deviceState;
			}
		}
	}
}
