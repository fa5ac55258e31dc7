/*
 * Declares a source that returns OEM configuration values keyed by string.
 */
using System.Collections.Generic;

namespace NVIDIA.Settings.ConfigurationProvider.Oem.Configuration {
    internal interface IDynamicXml {
        IDictionary<string, OemConfigValue> Read();
    }
}
