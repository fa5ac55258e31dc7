/*
 * Describes a 12-byte unmanaged layout: three 32-bit integers in declared order, with no padding
 * between them.
 */
using System.Runtime.InteropServices;

namespace NVIDIA.UpdateService.Analytics
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
	internal struct TargetedContentPresentationInfo
	{
		[MarshalAs(UnmanagedType.I4)]
		public int Id;
		[MarshalAs(UnmanagedType.I4)]
		public int TotalSeconds;
		[MarshalAs(UnmanagedType.I4)]
		public int TotalCount;
	}
}
