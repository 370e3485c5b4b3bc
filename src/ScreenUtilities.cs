/*
 * Windows CE helpers for the soft input panel, the backlight and the idle timers; the power and
 * timer calls return at once on other platforms, and input panel failures are swallowed.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.WindowsCE.Forms;

namespace Garvelix.PelroZo
{
	internal static class ScreenUtilities
	{
		[DllImport("coredll.dll", SetLastError = true)]
		static extern int SetPowerRequirement(string DeviceName, DevicePowerState State, uint dwDeviceFlags, string Name, ulong Reserved);
		
		[DllImport("coredll.dll")]
		static extern void SystemIdleTimerReset();
		
		[DllImport("aygshell.dll", SetLastError = true)]
		static extern void SHIdleTimerReset();
		
		[DllImport("coredll.dll", SetLastError = true)]
		static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);
		
		[DllImport("coredll.dll")]
		static extern IntPtr LoadLibrary(string lpFileName);
		
		[DllImport("coredll.dll", SetLastError = true)]
		static extern bool FreeLibrary(IntPtr hModule);

		/// <summary>
		/// Creates a new InputPanel on every call and ignores any exception, such as on a device
		/// without one.
		/// </summary>
		public static void ToggleInputPanel()
		{
			try
			{
				InputPanel inputPanel = new InputPanel();
				inputPanel.Enabled = !inputPanel.Enabled;
			}
			catch
			{
			}
		}
		
		public static void SetInputPanel(bool enabled)
		{
			try
			{
				InputPanel inputPanel = new InputPanel();
				inputPanel.Enabled = enabled;
			}
			catch
			{
			}
		}
		
		public static void SetBacklightOn()
		{
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
				return;
			
			SetPowerRequirement("BKL1:", DevicePowerState.D0, 1, null, 0);
		}
		
		private static bool shellLibraryPresent = false;
		
		/// <summary>
		/// Loads aygshell.dll only to test that it exists, then frees it; off Windows CE the flag
		/// stays false.
		/// </summary>
		static ScreenUtilities()
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				IntPtr hModule = LoadLibrary("aygshell.dll");
				ScreenUtilities.shellLibraryPresent = hModule != IntPtr.Zero;
				if (ScreenUtilities.shellLibraryPresent)
					FreeLibrary(hModule);
			}
		}
		
		/// <summary>
		/// Resets the system idle timer, then the shell one while aygshell.dll is present; if that
		/// call throws once, the flag is cleared and later calls skip it.
		/// </summary>
		public static void ResetIdleTimer()
		{
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
				return;
			
			ScreenUtilities.SystemIdleTimerReset();
			
			if (ScreenUtilities.shellLibraryPresent)
			{
				try
				{
					ScreenUtilities.SHIdleTimerReset();
				}
				catch
				{
					ScreenUtilities.shellLibraryPresent = false;
				}
			}
			
			ScreenUtilities.keybd_event(0x01, 0, 0x4, 0);
			ScreenUtilities.keybd_event(0x01, 0, 0x6, 0);
		}
	}
}
