/*
 * Checks Configurator, which stacks configuration providers by level and carries OEM overrides
 * into user settings. The first test uses in-memory providers only. The others keep the override
 * store and the snapshot store as files in a fresh temporary folder. When the override store
 * carries the snapshot flag, Initialize writes the override into the linked user settings, saves
 * their earlier values to the snapshot and drops the flag. PromoteOverriddenToUserValue then keeps
 * the user values and removes the override and its snapshot.
 */
using System;
using System.Collections.Generic;
using NVIDIA.Settings;
using NVIDIA.Settings.ConfigurationProvider;
using NVIDIA.Settings.ConfigurationProvider.Oem.Configuration;
using Xunit;

namespace Parts.Tests.Settings
{
    public class ConfiguratorTests
    {
        /// <summary>An override of DownloadDriverUpdate as the initializer stores it, flagged for a snapshot.</summary>
        private static void StoreJustAppliedOverride(OemValueWriter overrides)
        {
            // The flag goes in the same update as the override, which is how
            // OemConfigurationInitializer stores a settings file; without it Initialize writes no
            // snapshot.
            overrides.TryUpdate(new Dictionary<string, OemConfigValue>
            {
                ["DownloadDriverUpdate"] = new OemConfigValue("false", "oem"),
                [OverriddenConfigurationExtension.SnapShotCreationFlagKey] = new OemConfigValue(true)
            });
        }

        [Fact]
        public void HighestLevelAnswersAndASecondProviderOfTheSameTypeIsRefused()
        {
            var user = new UserProvider(0, ("A", 1), ("B", 2));
            var machine = new MachineProvider(5, ("A", 10));
            var configurator = new Configurator(new IConfigurationProvider[] { user, machine });

            // A is held by both providers and comes from the machine provider, because level 5 is
            // above 0; only the user provider holds B, so B falls through to it.
            Assert.Equal(10, configurator.GetValue("A"));
            Assert.Equal(2, configurator.GetValue("B"));
            // The write goes only to the provider that answers A, so the user value stays 1.
            configurator.SetValue("A", 11);
            Assert.Equal(11, machine.Values["A"]);
            Assert.Equal(1, user.Values["A"]);

            // Refused although its level 9 is above both; MachineProvider, which derives from
            // UserProvider, sat beside the first UserProvider without complaint.
            Assert.Throws<ArgumentException>(() => configurator.AddProvider(new UserProvider(9, ("A", 0))));

            // Initialize without providers leaves none to answer any key.
            configurator.Initialize();
            Assert.Throws<KeyNotFoundException>(() => configurator.GetValue("A"));
        }

        [Fact]
        public void OverrideReachesUserSettingsIsReportedAndCanBePromoted()
        {
            var dir = Store.NewFolder();
            var overrides = Store.Writer(dir, "overridden.config");
            var snapshot = Store.Writer(dir, "snapshot.config");
            StoreJustAppliedOverride(overrides);
            var user = new UserProvider(0, ("AutoDownloadDriverUpdates", true), ("UpdateIncludesGraphicsDriver", true), ("DisplayPopupNotifications", true));
            var oem = Store.Customization(overrides);
            var configurator = new Configurator { SnapShotWriter = snapshot };

            // The links built by Store.Customization carry the one override into two user
            // settings.
            configurator.Initialize(new IConfigurationProvider[] { user, oem });

            // The user settings take the override's string "false", not a bool;
            // DisplayPopupNotifications is not linked and keeps its true.
            Assert.Equal("false", user.Values["AutoDownloadDriverUpdates"]);
            Assert.Equal("false", user.Values["UpdateIncludesGraphicsDriver"]);
            Assert.Equal(true, user.Values["DisplayPopupNotifications"]);
            Assert.True(configurator.IsValueOverridden(() => user.AutoDownloadDriverUpdates));
            // The snapshot keeps the user's earlier true under the override's key and type, and
            // the flag is gone from the override store.
            Assert.Equal(new OemConfigValue(true, "oem"), Store.Read(snapshot)["DownloadDriverUpdate"]);
            Assert.Null(Store.Read(overrides)[OverriddenConfigurationExtension.SnapShotCreationFlagKey]);

            // Promotion leaves the user values as they are and removes the key from both stores,
            // so the setting is no longer reported overridden.
            configurator.PromoteOverriddenToUserValue();

            Assert.False(configurator.IsValueOverridden(() => user.AutoDownloadDriverUpdates));
            Assert.Equal("false", user.Values["AutoDownloadDriverUpdates"]);
            Assert.Equal("false", user.Values["UpdateIncludesGraphicsDriver"]);
            Assert.Null(Store.Read(snapshot)["DownloadDriverUpdate"]);
            Assert.Null(Store.Read(overrides)["DownloadDriverUpdate"]);
        }

        [Fact]
        public void SnapshotIsTakenOnlyWhenAnOverrideWasJustApplied()
        {
            var dir = Store.NewFolder();
            var overrides = Store.Writer(dir, "overridden.config");
            var snapshot = Store.Writer(dir, "snapshot.config");
            overrides.TryUpdate(new Dictionary<string, OemConfigValue> { ["DownloadDriverUpdate"] = new OemConfigValue("false", "oem") });
            var user = new UserProvider(0, ("AutoDownloadDriverUpdates", true), ("UpdateIncludesGraphicsDriver", true));

            // Same override but no flag: it still reaches the user setting, and no snapshot file
            // is written.
            new Configurator { SnapShotWriter = snapshot }.Initialize(new IConfigurationProvider[] { user, Store.Customization(overrides) });

            Assert.Equal("false", user.Values["AutoDownloadDriverUpdates"]);
            Assert.False(snapshot.TryRead(out _));
        }

        [Fact]
        public void SnapshotPassesOverTargetsThatNoProviderHolds()
        {
            var dir = Store.NewFolder();
            var overrides = Store.Writer(dir, "overridden.config");
            var snapshot = Store.Writer(dir, "snapshot.config");
            StoreJustAppliedOverride(overrides);
            // The user provider lacks UpdateIncludesGraphicsDriver, one of the override's targets;
            // Initialize, the snapshot and promotion pass over it without failing.
            var user = new UserProvider(0, ("AutoDownloadDriverUpdates", true));

            var configurator = new Configurator { SnapShotWriter = snapshot };
            configurator.Initialize(new IConfigurationProvider[] { user, Store.Customization(overrides) });

            Assert.Equal("false", user.Values["AutoDownloadDriverUpdates"]);
            Assert.Equal(new OemConfigValue(true, "oem"), Store.Read(snapshot)["DownloadDriverUpdate"]);
            configurator.PromoteOverriddenToUserValue();
            Assert.False(configurator.IsValueOverridden(() => user.AutoDownloadDriverUpdates));
        }
    }
}
