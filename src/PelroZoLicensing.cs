using System;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Constants shared by the licensing classes.
	/// </summary>
	static class PelroZoLicensing
	{
		/// <summary>
		/// The licence code carried by the licence of a device that has not been registered.
		/// </summary>
		public static readonly Guid UnregisteredProductLicenseGuid = new Guid("{6C1B2E4A-3F0D-4B8E-9A57-2D41C8E07F93}");
	}
}
