namespace NVIDIA.Settings.ConfigurationProvider.Oem.Configuration
{
    /// <summary>
    /// Custom inherintence to override configuration values to be persisted to a file
    /// </summary>
    internal static class OverriddenConfigurationExtension
    {
        /// <summary>
        /// Nvidia string for folder path
        /// </summary>
        public static readonly string Nvidia = "NVIDIA Corporation";

        /// <summary>
        /// GfeName 
        /// </summary>
        public static readonly string GfeName = "GeForce Experience";

        /// <summary>
        /// The files shown never read this key.
        /// </summary>
        public static readonly string SnapShotCreationFlagKey = "IsSnapShotRequired";
    }
}
