/*
 * Builds the default links from OEM flags to the named settings they control. A link is added only
 * when that flag is among the loaded OEM keys. DownloadDriverUpdate is linked to two settings, so
 * both resolve to the same OEM value.
 */
using System.Collections.Generic;
using NVIDIA.Settings.ConfigurationProvider.Oem.Configuration;

namespace NVIDIA.Settings.ConfigurationProvider.Oem
{
    internal static class OemCustomizationProviderExtension
    {
        public static void InitializeDefaultOemPropertyChain(this OemCustomizationProvider provider, ICollection<string> availableOemKeys, PropertyChain propertyChain)
        {
            AssignChain(availableOemKeys, propertyChain, OemFlag.DownloadDriverUpdate, "AutoDownloadDriverUpdates");
            AssignChain(availableOemKeys, propertyChain, OemFlag.DownloadDriverUpdate, "UpdateIncludesGraphicsDriver");
            AssignChain(availableOemKeys, propertyChain, OemFlag.DriverUpdateNotifications, "DisplayEnabledUpdatesNotifyBalloon");
            AssignChain(availableOemKeys, propertyChain, OemFlag.PMServer, "GridServerUrl");
            AssignChain(availableOemKeys, propertyChain, OemFlag.AuthServerURL, "AuthServerUrl");
            AssignChain(availableOemKeys, propertyChain, OemFlag.PopupNotifications, "DisplayPopupNotifications");
            AssignChain(availableOemKeys, propertyChain, OemFlag.Billboards, "DisplayDriverBillboards");
        }

        private static void AssignChain(ICollection<string> availableOemKeys, PropertyChain propertyChain, OemFlag oemKey, string namedProperty)
        {
            var skey = oemKey.ToString();

            // A missing flag gets no link, so its target name falls back to a direct lookup by the
            // provider.
            if (!availableOemKeys.Contains(skey))
            {
                return;
            }

            propertyChain.Assign(skey).PointsTo(namedProperty);
        }
    }
}
