/*
 * Counts analytics events in memory and forwards them to the native backend in batches. Install,
 * cancel and element-click calls all become click counts keyed by content type plus URL or element
 * name, while presentation calls add seconds and a count per content type. Both tallies share one
 * lock. SendCollectedInformation takes a snapshot and empties the tallies under that lock, then
 * passes each non-empty batch to a backend function loaded through the native accessor, logging
 * any non-OK return code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        MonetizationRewardsClaim = 70,
        RewardsDataGrid = 71,
        OpenRewardsPage = 72,
        ReadMoreRewardsPage = 73,
        TermsDocument = 74,
        Terms = 75,
        ClaimCode = 76,
        ClaimCodeRetrieval = 77,
        ClaimCodeNotFound = 78,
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

    /// <summary>
    /// Implementations accumulate through the Collect methods and flush with
    /// SendCollectedInformation; the install methods pick a self-update or driver content type from
    /// isSelfUpdate.
    /// </summary>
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

    /// <summary>
    /// Collects what the user clicked and was shown, per content type, and hands it to the backend.
    /// </summary>
    public sealed class TargetedContent : ITargetedContent
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used only when sending, to load the two backend functions that receive the batches.
        /// </summary>
        private readonly NativeMethodAccessor _nativeMethod;

        /// <summary>
        /// Guards both dictionaries so that collection from several threads and the snapshot in
        /// SendCollectedInformation do not interleave.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Click counts per content type and clicked URL or element name.
        /// </summary>
        private readonly IDictionary<Tuple<ContentType, string>, int> _clicks = new Dictionary<Tuple<ContentType, string>, int>();

        /// <summary>
        /// One running total per content type, whose Id is set to the content type's number.
        /// </summary>
        private readonly IDictionary<ContentType, TargetedContentPresentationInfo> _presentations = new Dictionary<ContentType, TargetedContentPresentationInfo>();

        public TargetedContent(NativeMethodAccessor methods)
        {
            _nativeMethod = methods;
        }

        public void CollectInitiatedInstallation(string url, bool isSelfUpdate = false)
        {
            // Installs are stored as clicks keyed by URL, so starting the same driver twice counts
            // 2 under InitiateDriverInstall.
            CollectElementClick(isSelfUpdate ? ContentType.InitiatedSelfInstall : ContentType.InitiateDriverInstall, url);
        }

        public void CollectSuccessfulInstallation(string url, bool isSelfUpdate = false)
        {
            CollectElementClick(isSelfUpdate ? ContentType.SuccessfulSelfInstall : ContentType.SuccessfulDriverInstall, url);
        }

        public void CollectCancelledDriverInstallation(string url)
        {
            CollectElementClick(ContentType.CancelledDriverInstall, url);
        }

        public void CollectElementClick(ContentType contentType, string elementName = null)
        {
            // Tuple compares its items by value, so an equal type and name share one counter; a
            // null name is its own key, distinct from any text.
            var key = Tuple.Create(contentType, elementName);
            lock (_syncRoot)
            {
                int clicks;
                // A missing key leaves clicks at 0, so the first click stores 1 and the next
                // stores 2.
                _clicks.TryGetValue(key, out clicks);
                _clicks[key] = clicks + 1;
            }
        }

        public void CollectElementsPresentationInformation(ContentType contentType, int seconds, string url = null)
        {
            lock (_syncRoot)
            {
                TargetedContentPresentationInfo presentation;
                // A missing type yields the default value with zero totals, and the changed copy
                // is written back below; two showings of 5 and 7 seconds give TotalSeconds 12 and
                // TotalCount 2.
                _presentations.TryGetValue(contentType, out presentation);
                presentation.Id = (int)contentType;
                presentation.TotalSeconds += seconds;
                presentation.TotalCount++;
                _presentations[contentType] = presentation;
            }
        }

        /// <summary>
        /// Sends what was collected since the last call, then starts afresh.
        /// </summary>
        public void SendCollectedInformation()
        {
            TargetedContentClickInfo[] clicks;
            TargetedContentPresentationInfo[] presentations;
            lock (_syncRoot)
            {
                // Each key becomes one record holding the content type's number, its count and the
                // URL or element name.
                clicks = _clicks.Select(x => new TargetedContentClickInfo { Id = (int)x.Key.Item1, TotalClicks = x.Value, ClickedUrl = x.Key.Item2 }).ToArray();
                presentations = _presentations.Values.ToArray();
                // Clearing inside the same lock means a click collected during the send goes into
                // the next batch, never into both batches or neither.
                _clicks.Clear();
                _presentations.Clear();
            }

            // Empty batches are not sent, so a call with nothing collected makes no backend call.
            if (clicks.Any())
            {
                // The loaded function receives the array and its length; its return code is only
                // logged, and the cleared data is not restored.
                LogFailure(_nativeMethod.Load<NativeMethodSignature.SendTargetedContentClickInfo>()(clicks, clicks.Length));
            }

            if (presentations.Any())
            {
                LogFailure(_nativeMethod.Load<NativeMethodSignature.SendTargetedContentPresentationInfo>()(presentations, presentations.Length));
            }
        }

        /// <summary>
        /// Any code other than RETURN_CODE_OK is written as a warning and nothing is thrown, so the
        /// presentation batch is still sent after the click batch fails.
        /// </summary>
        private static void LogFailure(ReturnCode retCode)
        {
            if (retCode != ReturnCode.RETURN_CODE_OK)
            {
                Logger.WarnFormat("Failed to send targeted content information, {0}", retCode);
            }
        }
    }
}
