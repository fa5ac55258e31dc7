/*
 * Test helpers: an in-memory user settings provider and a subclass of a separate type. Store makes
 * temporary folders, file-backed OEM value stores and the customization provider over one of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NVIDIA.Settings.ConfigurationProvider;
using NVIDIA.Settings.ConfigurationProvider.Oem;
using NVIDIA.Settings.ConfigurationProvider.Oem.Configuration;

namespace Parts.Tests.Settings
{
    /// <summary>
    /// A user settings store over an in-memory map, read and written through per-name delegates;
    /// a write of null fails.
    /// </summary>
    internal class UserProvider : StringMappedConfigurationProvider
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public UserProvider(int level, params (string Name, object Value)[] values) : base(level)
        {
            foreach (var (name, value) in values)
            {
                Values[name] = value;
                // The delegate uses the name it is handed. A removed entry makes the read report
                // failure although the name stays registered, so Contains still answers true.
                ReadFunctionDictionary[name] = (string n, out object v) => Values.TryGetValue(n, out v);
                WriteFunctionDictionary[name] = (n, v) =>
                {
                    // Rejecting null lets tests reach the provider's write-failure path.
                    if (v == null) return false;
                    Values[n] = v;
                    return true;
                };
            }
        }

        /// <summary>
        /// Gives tests a member expression, () =&gt; user.AutoDownloadDriverUpdates, that names
        /// this setting.
        /// </summary>
        public object AutoDownloadDriverUpdates => Read(nameof(AutoDownloadDriverUpdates));
    }

    /// <summary>
    /// A distinct type, so Configurator takes it beside a UserProvider.
    /// </summary>
    internal sealed class MachineProvider : UserProvider
    {
        public MachineProvider(int level, params (string Name, object Value)[] values) : base(level, values)
        {
        }
    }

    internal static class Store
    {
        public static string NewFolder()
        {
            // The Guid in N format makes the folder name unique for each call.
            var dir = Path.Combine(Path.GetTempPath(), "parts-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static OemValueWriter Writer(string dir, string name) => new OemOverriddenValue(Path.Combine(dir, name));

        public static IDictionary<string, OemConfigValue> Read(OemValueWriter writer)
        {
            // The TryRead result is ignored; callers get whatever it put out.
            writer.TryRead(out var values);
            return values;
        }

        /// <summary>The customization provider over a given store, linked as the program links it.</summary>
        public static OemCustomizationProvider Customization(OemValueWriter store, int level = 5)
        {
            var chain = new DefaultPropertyChain();
            // The links are built from the keys stored at this moment, so the store must be filled
            // before the provider is made.
            OemCustomizationProviderExtension.InitializeDefaultOemPropertyChain(null, Read(store).Keys, chain);
            // The default level 5 sits above the user providers at level 0.
            return new OemCustomizationProvider(level, chain) { OemConfig = store };
        }
    }
}
