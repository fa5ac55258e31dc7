using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using NVIDIA.Settings.ConfigurationProvider.Oem.Configuration;
using Xunit;

namespace Parts.Tests.Settings
{
    public class OemValueWriterTests
    {
        private readonly string _dir = Store.NewFolder();

        [Fact]
        public void UpdateReplacesSavedValuesUnlessToldNotToButSavedNullsStay()
        {
            var writer = Store.Writer(_dir, "values.config");
            writer.TryUpdate(new Dictionary<string, OemConfigValue>
            {
                ["A"] = new OemConfigValue("1", "oem"),
                ["B"] = new OemConfigValue("2", "oem"),
                ["C"] = null
            });

            // With false, keys already saved keep their values and only the new key D is added.
            writer.TryUpdate(new Dictionary<string, OemConfigValue>
            {
                ["A"] = new OemConfigValue("10", "oem"),
                ["C"] = new OemConfigValue("30", "oem"),
                ["D"] = new OemConfigValue("40", "oem")
            }, false);
            var stored = Store.Read(writer);
            Assert.Equal("1", stored["A"].Value);
            Assert.Equal("2", stored["B"].Value);
            // A key saved as null stays null.
            Assert.Null(stored["C"]);
            Assert.Equal("40", stored["D"].Value);

            // The default mode replaces saved values, but a saved null is still not replaced. Keys
            // A, B, C and D make a count of 4.
            writer.TryUpdate(new Dictionary<string, OemConfigValue>
            {
                ["A"] = new OemConfigValue("10", "oem"),
                ["C"] = new OemConfigValue("30", "oem")
            });
            stored = Store.Read(writer);
            Assert.Equal("10", stored["A"].Value);
            Assert.Null(stored["C"]);
            Assert.Equal(4, stored.Count);
        }

        [Fact]
        public void ClearByTypeKeepsOtherTypesAndNullsWhileAllTypesRemovesTheFile()
        {
            var writer = Store.Writer(_dir, "values.config");
            writer.TryUpdate(new Dictionary<string, OemConfigValue>
            {
                ["A"] = new OemConfigValue("1", ConfigType.OverrideUserType),
                ["B"] = new OemConfigValue("2", "grid"),
                ["C"] = null
            });

            // The type is matched regardless of case. C is kept because a null entry has no type
            // to match.
            writer.TryClear("overrideuser");
            var stored = Store.Read(writer);
            Assert.Equal(new[] { "B", "C" }, stored.Keys);

            // Clearing every type deletes the file itself.
            writer.TryClear(ConfigType.Alltype);
            Assert.False(File.Exists(Path.Combine(_dir, "values.config")));
        }

        [Fact]
        public void FilesNotHoldingAConfigurationAreNotReadButAnUpdateReplacesThem()
        {
            var path = Path.Combine(_dir, "values.config");
            var writer = new OemOverriddenValue(path);
            using (var stream = File.Create(path))
            {
                // This file holds another serialized object. Reading it fails with an empty map,
                // not null, and clearing leaves its bytes untouched.
                new BinaryFormatter().Serialize(stream, new List<Version> { new Version(1, 0) });
            }
            var foreign = File.ReadAllBytes(path);

            Assert.False(writer.TryRead(out var values));
            Assert.Empty(values);
            writer.TryClear(ConfigType.Alltype);
            Assert.Equal(foreign, File.ReadAllBytes(path));

            // An empty file cannot be read either, yet an update overwrites it.
            File.WriteAllBytes(path, new byte[0]);
            Assert.False(writer.TryRead(out _));
            writer.TryUpdate(new Dictionary<string, OemConfigValue> { ["A"] = new OemConfigValue("1") });
            Assert.Equal("1", Store.Read(writer)["A"].Value);
        }

        [Fact]
        public void XmlSettingsAreReadWithTheirTypesAndTheOverrideUserFlag()
        {
            var path = Path.Combine(_dir, "oem.xml");
            // Settings inside nested elements are found, a setting with no value reads as empty,
            // and one with no name is skipped. "yes" does not count as true.
            File.WriteAllText(path, "<settings overrideUser=\"yes\"><group><setting name=\"A\" value=\"1\" type=\"oem\"/></group><setting name=\"B\"/><setting value=\"x\"/></settings>");

            var values = new OemConfigurationLocator().Load(path);

            Assert.Equal(3, values.Count);
            Assert.Equal(new OemConfigValue("1", "oem"), values["A"]);
            Assert.Equal(new OemConfigValue(string.Empty), values["B"]);
            Assert.Equal(new OemConfigValue(false, ConfigType.OverrideUserType), values["OverrideUser"]);

            File.WriteAllText(path, "<settings><setting name=\"A\" value=\"1\"/></settings>");
            // Without the attribute, OverrideUser is false with the default type. The type is part
            // of value equality.
            Assert.Equal(new OemConfigValue(false), new OemConfigurationLocator().Load(path)["OverrideUser"]);
        }
    }
}
