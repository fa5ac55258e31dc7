using System;
using System.Runtime.InteropServices;

namespace NVIDIA.Win32.Kernel32
{
    /// <summary>
    /// The Windows loader functions the service binds its backend library with.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32", CharSet = CharSet.Ansi, BestFitMapping = false, SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi, BestFitMapping = false, ExactSpelling = true, SetLastError = true)]
        internal static extern IntPtr GetProcAddress(IntPtr module, string procName);
    }
}
