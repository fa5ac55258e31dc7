namespace NVIDIA.Settings.ConfigurationProvider {
    /// <summary>
    ///     The interface which all implementor needs to satisfy to make it accessible from <see cref="IConfigurator" />
    /// </summary>
    public interface IConfigurationProvider {
        /// <summary>
        ///     Checks if the provider contains given property
        /// </summary>
        /// <param name="propertyName">The property to check</param>
        /// <returns>True if the speicifed property exists in the provider, otherwise false</returns>
        bool Contains(string propertyName);

        /// <summary>
        ///     Reads the property which is provided by this provider.
        /// </summary>
        /// <param name="propertyName">The property name to read</param>
        /// <returns>Returns the value associated with given property name</returns>
        object Read(string propertyName);

        /// <summary>
        ///     Writes the property with given value to this provider
        /// </summary>
        /// <param name="propertyName">The property name to be set/overwrite</param>
        /// <param name="value">The value which will be assigned to the property</param>
        void Write(string propertyName, object value);

        /// <summary>
        /// Gets the priority level. The high number represents that the configuration's
        /// overrides lower level configurations.
        /// </summary>
        int Level { get; }
    }
}
