/*
 * Lists the result codes of OEM configuration initialization: zero means success, and one negative
 * value marks that overriding is supported.
 */
using System;

namespace NVIDIA.Settings.ConfigurationProvider.Oem
{
    [Flags]
    public enum ConfigInitStatus
    {
        ERROR_SUCCESS = 0,
        ERROR_INVALID_FUNCTION = 1,
        ERROR_FILE_NOT_FOUND = 2,
        ERROR_PATH_NOT_FOUND = 3,
        ERROR_CANNOT_MAKE = 82,
        ERROR_OPEN_FAILED = 110,
        ERROR_BAD_ARGUMENTS = 160,
        ERROR_API_UNAVAILABLE = 0x3DE1,
        OVERRIDE_SUPPORTED = -0x3DE1
    }
}
