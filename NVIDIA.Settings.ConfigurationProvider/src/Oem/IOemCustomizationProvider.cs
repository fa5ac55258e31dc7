/*
 * Maps an OEM key to its target properties and gives a property's configuration type name.
 */
using System.Collections.Generic;

namespace NVIDIA.Settings.ConfigurationProvider.Oem {
    internal interface IOemCustomizationProvider {
        IEnumerable<string> GetTargets(string oemKey);

        string ReadConfigType(string property);
    }
}
