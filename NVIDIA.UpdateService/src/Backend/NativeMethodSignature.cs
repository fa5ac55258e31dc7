using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NVIDIA.UpdateService.Backend
{
    /// <summary>
    /// The backend library's functions; each is exported under its delegate's name.
    /// </summary>
    internal static class NativeMethodSignature
    {
        /// <summary>
        /// Lists every hardware attribute as a contiguous array of <see cref="GpuAttribute"/>.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate ReturnCode GetHardwareInformation(out IntPtr attributes, ref int count);

        /// <summary>
        /// Runs an update check, after an application scan when asked, and tells what it found.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate ReturnCode CheckUpdatesNow([MarshalAs(UnmanagedType.Bool)] bool scanApplications, out DaemonStatus status);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal delegate ReturnCode VOPS_GetStatus(string applicationIdentifier, out VopsStatus status);

        /// <summary>
        /// Gives the folder of an application's OPS manifest as a UTF-16 string the backend keeps.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal delegate ReturnCode VOPS_GetPath(string applicationIdentifier, out IntPtr path);

        /// <summary>
        /// Signs the primary GPU's id for the payload; the signed id is a UTF-16 string the backend keeps.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal delegate ReturnCode GetSignedGpuId(int signMode, string publicKey, string nonce, string clientVersion, string driverVersion, out IntPtr signedGpuId);

        /// <summary>
        /// Lists the updates found by the last check, one a line, as a UTF-16 string the backend keeps.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate ReturnCode GetAvailableUpdates(out IntPtr updates);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate ReturnCode VOPS_ScanApplications();

        /// <summary>
        /// Lists the applications found by the last scan, one a line, as a UTF-16 string the backend keeps.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate ReturnCode VOPS_GetScannedApplicationList(out IntPtr applications);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate ReturnCode SendTargetedContentClickInfo(
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Analytics.TargetedContentClickInfo[] clicks, int count);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate ReturnCode SendTargetedContentPresentationInfo(
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Analytics.TargetedContentPresentationInfo[] presentations, int count);

        /// <summary>
        /// Reads a list the backend hands out as UTF-16 text, one entry a line.
        /// </summary>
        internal static IList<string> ReadLines(IntPtr text)
        {
            var lines = text == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(text);
            return lines.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static readonly IEnumerable<Type> SignatureCollection = new[]
        {
            typeof(GetHardwareInformation),
            typeof(CheckUpdatesNow),
            typeof(VOPS_GetStatus),
            typeof(VOPS_GetPath),
            typeof(GetSignedGpuId),
            typeof(GetAvailableUpdates),
            typeof(VOPS_ScanApplications),
            typeof(VOPS_GetScannedApplicationList),
            typeof(SendTargetedContentClickInfo),
            typeof(SendTargetedContentPresentationInfo)
        };
    }
}
