using System;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Marks an option that belongs to this device only (screen-dependent sizes, which tiles are
	/// shown) and so is left out when settings are shared between devices. The settings file
	/// itself still holds it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	internal class NoCloudAttribute : Attribute
	{
		public NoCloudAttribute()
		{
		}
	}
}
