namespace NVIDIA.Settings.ConfigurationProvider.Oem {
    /// <summary>
    ///     Handles the configuration's initialization. This will read the specified source and
    ///     provide the value for the caller.
    /// </summary>
    public interface IOemConfigurationInitializer {
        /// <summary>
        ///     Gets a value indicating whether override requested
        /// </summary>
        bool IsOverrideRequested { get; }

        /// <summary>
        ///     Initializes the configuration.
        /// </summary>
        ConfigInitStatus InitializeConfiguration();
    }
}
