/*
 * Platform invoke declarations for the Windows CE coredll.dll, covering memory status and GDI
 * drawing calls, plus a helper that reads physical memory figures.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace Garvelix.PelroZo
{
	static class DrawingMethods
	{
		[DllImport("CoreDll.dll")]
		public static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);
		
		[DllImport("CoreDll.dll")]
		public static extern Int32 GetSystemMemoryDivision(
			ref UInt32 lpdwStorePages,
			ref UInt32 lpdwRamPages,
			ref UInt32 lpdwPageSize);
	 
		/// <summary>
		/// Passed by reference to GlobalMemoryStatus, so its fields must keep this order; a C#
		/// struct is laid out sequentially by default.
		/// </summary>
		public struct MEMORYSTATUS
		{
			public uint dwLength;			// sizeof(MEMORYSTATUS)
			public uint dwMemoryLoad;		// percent of memory in use
			public uint dwTotalPhys;		// bytes of physical memory
			public uint dwAvailPhys;		// free physical memory bytes
			public uint dwTotalPageFile;	// bytes of paging file
			public uint dwAvailPageFile;	// free bytes of paging file
			public uint dwTotalVirtual;	// user bytes of address space
			public uint dwAvailVirtual;	// free user bytes
		}

		/// <summary>
		/// dwRop is the raster operation code, passed straight through to the native call.
		/// </summary>
		[DllImportAttribute("coredll.dll")]
		public static extern bool StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, UInt32 dwRop);

		[DllImport("coredll.dll")]
		public static extern bool Polygon(IntPtr hdc, Point[] points, int nCount);

		[DllImport("coredll.dll")]
		public static extern IntPtr CreatePatternBrush(IntPtr hImage);

		[DllImport("coredll.dll")]
		public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hBrush);

		[DllImport("coredll.dll")]
		public static extern bool DeleteObject(IntPtr hBrush);

		[DllImport("coredll.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("coredll.dll")]
		public static extern bool DeleteDC(IntPtr hdc);

		/// <summary>
		/// Returns only total and available physical memory in bytes from one GlobalMemoryStatus
		/// call; the struct's other fields are not returned.
		/// </summary>
		public static void GetMemoryStatus(out uint totalPhysical, out uint availablePhysical)
		{
			MEMORYSTATUS status = new MEMORYSTATUS();
			GlobalMemoryStatus( ref status );
			totalPhysical = status.dwTotalPhys;
			availablePhysical = status.dwAvailPhys;
		}	
	}
}
