using System.Runtime.InteropServices;

namespace NVIDIA.GridService.InteropServices.Bifrost
{
	/// <summary>Native structure holding a game tag.</summary>
	internal struct NVbGameTag
	{
        /// <summary>
        /// Marshaled as a pointer to a null-terminated ANSI string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string tag;
    }
}
