/*
 * Checks OemConfigurationInitializer, which reads command-line options and either stores a
 * settings file in the override store or clears stored entries by type, answering with a
 * ConfigInitStatus. The field initializer gives each test its own temporary folder, since xUnit
 * builds a new instance of the class for each test, and both stores are files in that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NVIDIA.Settings.ConfigurationProvider.Oem;
using NVIDIA.Settings.ConfigurationProvider.Oem.Configuration;
using Xunit;

namespace Parts.Tests.Settings
{
    public class OemConfigurationInitializerTests
    {
        private readonly string _dir = Store.NewFolder();

        private OemConfigurationInitializer Initializer(params string[] args) =>
            new OemConfigurationInitializer(args)
            {
                OemConfiguration = Store.Writer(_dir, "overridden.config"),
                SnapShotWriter = Store.Writer(_dir, "snapshot.config")
            };

        [Fact]
        public void ConfigurationFilesAreStoredWithTheSnapshotFlag()
        {
            var file = Path.Combine(_dir, "oem.xml");
            File.WriteAllText(file, "<settings overrideUser=\"true\"><setting name=\"DownloadDriverUpdate\" value=\"false\" type=\"oem\"/></settings>");
            // The option name is matched in either case: this test writes -Configuration and the
            // theory writes -configuration.
            var initializer = Initializer("app", "-Configuration:" + file);

            // This is known from the arguments alone, before InitializeConfiguration has run.
            Assert.True(initializer.IsOverrideRequested);
            Assert.Equal(ConfigInitStatus.ERROR_SUCCESS, initializer.InitializeConfiguration());

            var stored = Store.Read(initializer.OemConfiguration);
            // Each setting keeps its value and type; the overrideUser attribute becomes an
            // OverrideUser entry, and the snapshot flag is added for Configurator to act on.
            Assert.Equal(new OemConfigValue("false", "oem"), stored["DownloadDriverUpdate"]);
            Assert.Equal(new OemConfigValue(true, ConfigType.OverrideUserType), stored["OverrideUser"]);
            Assert.Equal(new OemConfigValue(true), stored[OverriddenConfigurationExtension.SnapShotCreationFlagKey]);

            // A second run with a changed file replaces the stored value.
            File.WriteAllText(file, "<settings><setting name=\"DownloadDriverUpdate\" value=\"true\" type=\"oem\"/></settings>");
            Assert.Equal(ConfigInitStatus.ERROR_SUCCESS, initializer.InitializeConfiguration());
            Assert.Equal(new OemConfigValue("true", "oem"), Store.Read(initializer.OemConfiguration)["DownloadDriverUpdate"]);
        }

        /// <summary>
        /// A missing folder and a missing file give different statuses, and an unclosed root
        /// element gives ERROR_OPEN_FAILED. A bad combination of options outranks a broken file:
        /// the fifth case names the same broken file yet gets ERROR_BAD_ARGUMENTS.
        /// </summary>
        [Theory]
        [InlineData("-configuration:issupported", ConfigInitStatus.OVERRIDE_SUPPORTED)]
        [InlineData("-configuration:{dir}/missing/oem.xml", ConfigInitStatus.ERROR_PATH_NOT_FOUND)]
        [InlineData("-configuration:{dir}/missing.xml", ConfigInitStatus.ERROR_FILE_NOT_FOUND)]
        [InlineData("-configuration:{dir}/broken.xml", ConfigInitStatus.ERROR_OPEN_FAILED)]
        [InlineData("-configuration:{dir}/broken.xml|-clearsettings:type_all", ConfigInitStatus.ERROR_BAD_ARGUMENTS)]
        [InlineData("-clearsettings:oem|-clearsettings:grid", ConfigInitStatus.ERROR_BAD_ARGUMENTS)]
        [InlineData("-other", ConfigInitStatus.ERROR_BAD_ARGUMENTS)]
        public void ArgumentsGiveTheirStatus(string arguments, ConfigInitStatus expected)
        {
            // An unclosed root element, so the XML cannot be parsed.
            File.WriteAllText(Path.Combine(_dir, "broken.xml"), "<settings>");

            // The pipe separates arguments within one InlineData string, and {dir} becomes the
            // test's folder.
            var initializer = Initializer(arguments.Replace("{dir}", _dir).Split('|'));

            Assert.Equal(expected, initializer.InitializeConfiguration());
            // None of these statuses, not even OVERRIDE_SUPPORTED, leaves an override file behind.
            Assert.False(File.Exists(Path.Combine(_dir, "overridden.config")));
        }

        [Fact]
        public void NoArgumentsAreRefused()
        {
            // An empty argument list throws ArgumentNullException rather than returning a status.
            Assert.Throws<ArgumentNullException>(() => new OemConfigurationInitializer(new List<string>()));
        }

        [Fact]
        public void ClearingAllRestoresTheSnapshotAndEmptiesIt()
        {
            var initializer = Initializer("-clearsettings:TYPE_ALL");
            initializer.OemConfiguration.TryUpdate(new Dictionary<string, OemConfigValue>
            {
                ["DownloadDriverUpdate"] = new OemConfigValue("false", "oem"),
                ["PMServer"] = new OemConfigValue("http://grid", "grid")
            });
            initializer.SnapShotWriter.TryUpdate(new Dictionary<string, OemConfigValue> { ["DownloadDriverUpdate"] = new OemConfigValue(true, "oem") });

            // Both stored entries, the grid one included, give way to exactly the snapshot's one
            // entry, and the snapshot can no longer be read.
            Assert.Equal(ConfigInitStatus.ERROR_SUCCESS, initializer.InitializeConfiguration());

            var stored = Store.Read(initializer.OemConfiguration);
            Assert.Equal(new OemConfigValue(true, "oem"), Assert.Single(stored).Value);
            Assert.False(initializer.SnapShotWriter.TryRead(out _));
        }

        [Fact]
        public void ClearingTypesKeepsOtherTypesAndTheirSnapshot()
        {
            // Two types are given in one option, separated by a comma.
            var initializer = Initializer("-clearsettings:oem,overrideUser");
            initializer.OemConfiguration.TryUpdate(new Dictionary<string, OemConfigValue>
            {
                ["DownloadDriverUpdate"] = new OemConfigValue("false", "oem"),
                ["PMServer"] = new OemConfigValue("http://grid", "grid"),
                ["OverrideUser"] = new OemConfigValue(true, ConfigType.OverrideUserType)
            });
            initializer.SnapShotWriter.TryUpdate(new Dictionary<string, OemConfigValue>
            {
                ["DownloadDriverUpdate"] = new OemConfigValue(true, "oem"),
                ["PMServer"] = new OemConfigValue("http://old", "grid")
            });

            // Only the oem and OverrideUser entries are touched. The oem value is put back from
            // the snapshot, OverrideUser is removed with nothing to restore, and the grid entry
            // keeps its current value rather than the older one in the snapshot. The snapshot
            // keeps just the grid entry it still covers.
            Assert.Equal(ConfigInitStatus.ERROR_SUCCESS, initializer.InitializeConfiguration());

            var stored = Store.Read(initializer.OemConfiguration);
            Assert.Equal(2, stored.Count);
            Assert.Equal(new OemConfigValue(true, "oem"), stored["DownloadDriverUpdate"]);
            Assert.Equal(new OemConfigValue("http://grid", "grid"), stored["PMServer"]);
            Assert.Equal("PMServer", Assert.Single(Store.Read(initializer.SnapShotWriter)).Key);
        }
    }
}
