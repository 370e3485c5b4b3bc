using System;
using System.IO;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// The hardware the program runs on.
	/// </summary>
	static class PelroZoHardware
	{
		/// <summary>
		/// The file, in the documents folder, that WriteDeviceIdentifier writes.
		/// </summary>
		const string DeviceIdentifierFileName = "deviceid.txt";

		/// <summary>
		/// A Windows CE device is a generic mobile device; anything else is a PC.
		/// </summary>
		public static PelroZoHardwareType HardwareType
		{
			get
			{
				return Environment.OSVersion.Platform == PlatformID.WinCE
					? PelroZoHardwareType.GenericMobileDevice
					: PelroZoHardwareType.PC;
			}
		}

		/// <summary>
		/// Writes this device's identifier, a single line, to deviceid.txt in the documents
		/// folder, where it can be read when the device is registered.
		/// </summary>
		public static void WriteDeviceIdentifier()
		{
			File.WriteAllText(
				Path.Combine(StorageServices.Instance.DocumentsPath, DeviceIdentifierFileName),
				StorageServices.Instance.UniqueDeviceIdentifier + "\r\n");
		}
	}
}
