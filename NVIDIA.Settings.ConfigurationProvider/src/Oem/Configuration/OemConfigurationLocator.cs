namespace NVIDIA.Settings.ConfigurationProvider.Oem.Configuration
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// OEM extracted configuration locator.
    /// </summary>
    internal class OemConfigurationLocator : IOemConfigurationLocator
    {
        #region Public Methods and Operators

        /// <summary>
        /// Loads and deserializes the config path.
        /// </summary>
        /// <param name="configPath">
        /// The config path.
        /// </param>
        /// <returns>
        /// The <see cref="IDictionary"/>.
        /// </returns>
        public IDictionary<string, OemConfigValue> Load(string configPath)
        {
            // The directory is checked first, so a missing folder raises
            // DirectoryNotFoundException rather than FileNotFoundException.
            var dir = Path.GetDirectoryName(configPath);
            if (string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir))
            {
                throw new DirectoryNotFoundException();
            }

            if (string.IsNullOrWhiteSpace(configPath) || !File.Exists(configPath))
            {
                throw new FileNotFoundException("Given path is empty", configPath);
            }

            // Parsing errors come back as FileLoadException from DynamicXml.
            var dynamicXml = new DynamicXml(configPath);
            return dynamicXml.Read();
        }

        #endregion
    }
}
