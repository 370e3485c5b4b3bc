namespace Garvelix.PelroZo
{
	/// <summary>
	/// Values handed to the operating system's own calls, which each caller declares beside itself.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// How ShowWindow shows a window (its nCmdShow).
		/// </summary>
		internal enum ShowWindowFlags
		{
			Minimize = 6,
		}
	}
}
