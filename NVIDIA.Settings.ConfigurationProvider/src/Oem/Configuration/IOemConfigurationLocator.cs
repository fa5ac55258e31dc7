/*
 * Declares a loader that turns a configuration path into string-keyed OEM values.
 */
using System.Collections.Generic;

namespace NVIDIA.Settings.ConfigurationProvider.Oem.Configuration {
    internal interface IOemConfigurationLocator {
        IDictionary<string, OemConfigValue> Load(string configPath);
    }
}
