using System;
using log4net;
using NVIDIA.UpdateService.Backend;

namespace NVIDIA.UpdateService.Analytics
{
    /// <summary>
    /// Values are sent to the backend as numbers, so existing values must keep their number; the
    /// gaps between groups are part of that numbering.
    /// </summary>
    public enum ContentType
    {
        SpecialUpdateDownload = 1,
        SuccessfulDriverInstall = 2,
        SuccessfulSelfInstall = 3,
        InitiateDriverInstall = 4,
        InitiatedSelfInstall = 5,
        CancelledDriverInstall = 6,
        InitiatedClientUpdateAutomaticDownload = 7,
        InitiatedDriverAutomaticDownload = 8,
        InitiatedDriverManualDownload = 9,
        GamesTab = 10,
        DriversTab = 11,
        MyRigTab = 12,
        PreferencesTab = 13,
        ShieldTab = 14,
        GameLaunch = 20,
        GameOptimize = 21,
        GameCustomize = 22,
        GameRevert = 23,
        GameBopsOptimize = 24,
        GameBopsCustomize = 25,
        GameBopsRevert = 26,
        MyRidTileOptimize = 30,
        MyRigTileStreaming = 31,
        MyRigTileShadowPlay = 32,
        MyRigTileLedVisualizer = 33,
        MyRigTileOverview = 34,
        OptimizeAll = 40,
        ReleaseHighlights = 41,
        UINotification = 42,
        UINotificationDismissed = 43,
        UIGfeLaunch = 44,
        UIGfeExit = 45,
        ErrorGfeMustClose = 61,
        ErrorCannotConnectNvidia = 62,
        ErrorBackendInitializationFailure = 63,
        ErrorShadowPlayCannotActivate = 64,
        ErrorGameCannotBeOptimized = 65,
        ErrorShadowPlayDisconnect = 66,
        ErrorShieldConnection = 67,
        Default = 1000,
    }

    /// <summary>
    /// Laid out for native marshalling as two 32-bit integers followed by a UTF-16 string pointer;
    /// field order matters.
    /// </summary>
    internal struct TargetedContentClickInfo
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
        public Int32 Id;

        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
        public Int32 TotalClicks;

        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        public string ClickedUrl;
    }

    public interface ITargetedContent
    {
        void CollectInitiatedInstallation(string url, bool isSelfUpdate = false);
        void CollectSuccessfulInstallation(string url, bool isSelfUpdate = false);
        void CollectCancelledDriverInstallation(string url);

        /// <summary>
        /// elementName is optional and defaults to null.
        /// </summary>
        void CollectElementClick(ContentType contentType, string elementName = null);
        void CollectElementsPresentationInformation(ContentType contentType, int seconds, string url = null);

        void SendCollectedInformation();
    }
}
