/*
 * Runs in one of two modes chosen from the command line. When the arguments ask the OEM
 * initializer for an override, it prints only the initializer's status and exits. Otherwise it
 * builds a Configurator over the in-memory UserSettings followed by an OemCustomizationProvider,
 * promotes overridden values when -promote is given, and prints three settings, each marked when
 * overridden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NVIDIA.Settings;
using NVIDIA.Settings.ConfigurationProvider;
using NVIDIA.Settings.ConfigurationProvider.Oem;

namespace SettingsExample
{
    /// <summary>
    /// The library caller's part: hands override arguments to the initializer, otherwise combines
    /// the user's settings with the vendor override and shows what the override reached.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // With no arguments, the initializer gets a one-element list holding an empty string
            // rather than an empty list.
            var initializer = new OemConfigurationInitializer(args.DefaultIfEmpty(string.Empty).ToList());
            if (initializer.IsOverrideRequested)
            {
                // The status is printed both by name and as its number, and the exit code stays 0
                // whatever the status is.
                var status = initializer.InitializeConfiguration();
                Console.WriteLine("status: {0} ({1})", status, (int)status);
                return 0;
            }

            var user = new UserSettings();
            // The user settings come first in the provider array, ahead of the vendor provider.
            var configurator = new Configurator(new IConfigurationProvider[] { user, new OemCustomizationProvider(1) });
            // This is reached only when the initializer did not take the arguments as an override
            // request.
            if (args.Contains("-promote"))
            {
                configurator.PromoteOverriddenToUserValue();
                Console.WriteLine("overridden values promoted to user values");
            }

            // The value is read from the user settings, and the lambda names the property whose
            // override state the configurator reports.
            Show("AutoDownloadDriverUpdates", user.AutoDownloadDriverUpdates, configurator.IsValueOverridden(() => user.AutoDownloadDriverUpdates));
            Show("UpdateIncludesGraphicsDriver", user.UpdateIncludesGraphicsDriver, configurator.IsValueOverridden(() => user.UpdateIncludesGraphicsDriver));
            Show("DisplayEnabledUpdatesNotifyBalloon", user.DisplayEnabledUpdatesNotifyBalloon, configurator.IsValueOverridden(() => user.DisplayEnabledUpdatesNotifyBalloon));
            return 0;
        }

        private static void Show(string name, object value, bool overridden)
        {
            Console.WriteLine("{0} = {1}{2}", name, value, overridden ? " (overridden)" : string.Empty);
        }
    }

    /// <summary>The example's own user settings, kept in memory.</summary>
    internal sealed class UserSettings : StringMappedConfigurationProvider
    {
        /// <summary>
        /// Every setting starts as true and lives only for this run.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>
        {
            ["AutoDownloadDriverUpdates"] = true,
            ["UpdateIncludesGraphicsDriver"] = true,
            ["DisplayEnabledUpdatesNotifyBalloon"] = true
        };

        public UserSettings()
        {
            foreach (var name in _values.Keys)
            {
                // Each read and write function uses the name it is called with rather than the key
                // it was registered under. A read of an unknown name returns false, and every
                // write succeeds.
                ReadFunctionDictionary[name] = (string n, out object value) => _values.TryGetValue(n, out value);
                WriteFunctionDictionary[name] = (n, value) => { _values[n] = value; return true; };
            }
        }

        public object AutoDownloadDriverUpdates => Read(nameof(AutoDownloadDriverUpdates));

        public object UpdateIncludesGraphicsDriver => Read(nameof(UpdateIncludesGraphicsDriver));

        public object DisplayEnabledUpdatesNotifyBalloon => Read(nameof(DisplayEnabledUpdatesNotifyBalloon));
    }
}
