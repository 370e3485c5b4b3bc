/*
 * Reports the processor architecture on Windows CE by calling GetSystemInfo, and UNKNOWN on every
 * other platform. Two structures describe the result for OS major version 5 and later and for
 * earlier versions; both imports bind the same native entry point and differ only in the out type,
 * so the version check picks which layout is read.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvelix.PelroZo
{
	public class SysInfo
	{
		/// <summary>
		/// The native value is cast straight to this enum, so a number not listed here still comes
		/// back, as an unnamed value.
		/// </summary>
		public enum ProcessorArchitecture : int
		{
			PROCESSOR_ARCHITECTURE_INTEL = 0,
			PROCESSOR_ARCHITECTURE_MIPS = 1,
			PROCESSOR_ARCHITECTURE_ALPHA = 2,
			PROCESSOR_ARCHITECTURE_PPC = 3,
			PROCESSOR_ARCHITECTURE_SHX = 4, // Hitachi
			PROCESSOR_ARCHITECTURE_ARM = 5,
			PROCESSOR_ARCHITECTURE_IA64 = 6,
			PROCESSOR_ARCHITECTURE_ALPHA64 = 7,
			PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF,
		}
	
		/// <summary>
		/// Here the first 32 bits are dwOemId, whose low 16 bits carry the architecture.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SYSTEM_INFO_WCE30
		{
			[MarshalAs(UnmanagedType.U4)]
			public int dwOemId;
			
			[MarshalAs(UnmanagedType.U2)]
			public short wProcessorArch;
			
			[MarshalAs(UnmanagedType.U2)]
			public short wReserved;
			
			[MarshalAs(UnmanagedType.U4)]
			public int dwPageSize;
			
			public uint lpMinimumApplicationAddress;
			public uint lpMaximumApplicationAddress;
			
			[MarshalAs(UnmanagedType.U4)]
			public int dwActiveProcessorMask;
			
			[MarshalAs(UnmanagedType.U4)]
			public int dwNumberOfProcessors;
			
			[MarshalAs(UnmanagedType.U4)]
			public int dwProcessorType;
			
			[MarshalAs(UnmanagedType.U4)]
			public int dwAllocationGranularity;
			
			[MarshalAs(UnmanagedType.U2)]
			public short dwProcessorLevel;
			
			[MarshalAs(UnmanagedType.U2)]
			public short dwProcessorRevision;
		}
		
		/// <summary>
		/// Here the architecture is the first 16-bit field.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SYSTEM_INFO_WCE50
		{
			[MarshalAs(UnmanagedType.U2)]
			public short wProcessorArch;
			
			[MarshalAs(UnmanagedType.U2)]
			public short wReserved;
			
			[MarshalAs(UnmanagedType.U4)]
			public int dwPageSize;
			
			public uint lpMinimumApplicationAddress;
			public uint lpMaximumApplicationAddress;
			
			[MarshalAs(UnmanagedType.U4)]
			public int dwActiveProcessorMask;
			
			[MarshalAs(UnmanagedType.U4)]
			public int dwNumberOfProcessors;
			
			[MarshalAs(UnmanagedType.U4)]
			public int dwProcessorType;
			
			[MarshalAs(UnmanagedType.U4)]
			public int dwAllocationGranularity;
			
			[MarshalAs(UnmanagedType.U2)]
			public short dwProcessorLevel;
			
			[MarshalAs(UnmanagedType.U2)]
			public short dwProcessorRevision;
		}
	
		[DllImport("coredll", EntryPoint = "GetSystemInfo", SetLastError = true)]
		private static extern void GetSystemInfo30(out SYSTEM_INFO_WCE30 pSi);

		[DllImport("coredll", EntryPoint = "GetSystemInfo", SetLastError = true)]
		private static extern void GetSystemInfo50(out SYSTEM_INFO_WCE50 pSi);

		public static ProcessorArchitecture GetProcessorArchitecture()
		{
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
				return ProcessorArchitecture.PROCESSOR_ARCHITECTURE_UNKNOWN;
			
			if (Environment.OSVersion.Version.Major >= 5)
			{
				SYSTEM_INFO_WCE50 si50;
				GetSystemInfo50(out si50);
				return (ProcessorArchitecture)si50.wProcessorArch;
			}
			else
			{
				SYSTEM_INFO_WCE30 si30;
				GetSystemInfo30(out si30);
				// The mask keeps the low 16 bits, so 0x00000005 maps to ARM.
				return (ProcessorArchitecture)(si30.dwOemId & 0xFFFF);
			}
		}
	}
}
