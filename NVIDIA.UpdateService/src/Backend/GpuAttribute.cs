using System.Runtime.InteropServices;

namespace NVIDIA.UpdateService.Backend
{
    /// <summary>
    /// One hardware attribute as the backend lists it: the GPU it belongs to (-1 for the system),
    /// its name and its value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal sealed class GpuAttribute
    {
        public int Id;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Name;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Value;
    }
}
