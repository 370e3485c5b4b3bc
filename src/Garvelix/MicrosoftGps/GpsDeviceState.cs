using System.Runtime.InteropServices;

namespace Garvelix.MicrosoftGps
{
	/// <summary>
	/// The state of the GPS Intermediate Driver and its device. The field order and sizes match
	/// the native device structure so the driver can fill an instance directly.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal class GpsDeviceState
	{
		const int MaxPrefixName = 16;
		const int MaxFriendlyName = 64;

		internal int version = 1;
		internal int size = Marshal.SizeOf(typeof(GpsDeviceState));
		internal GpsServiceState serviceState = GpsServiceState.Unknown;
		internal GpsServiceState deviceState = GpsServiceState.Unknown;
		internal FileTime lastDataReceived;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPrefixName)]
		internal string driverPrefix;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPrefixName)]
		internal string multiplexPrefix;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxFriendlyName)]
		internal string friendlyName;

		/// <summary>
		/// The state of the driver service.
		/// </summary>
		public GpsServiceState ServiceState
		{
			get { return serviceState; }
		}
	}
}
