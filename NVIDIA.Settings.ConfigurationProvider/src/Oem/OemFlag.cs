/*
 * Names the OEM-customizable settings; Default comes first and so has the value zero.
 */
namespace NVIDIA.Settings.ConfigurationProvider.Oem {
    internal enum OemFlag {
        Default,

        DriverUpdateNotifications,

        DownloadDriverUpdate,

        PopupNotifications,

        PMServer,

        AuthServerURL,

        AuthProtocol,

        Billboards
    }
}
