namespace NVIDIA.Settings.ConfigurationProvider {
    /// <summary>
    ///     This interface adds/removes reference on definition
    /// </summary>
    internal interface IPropertyReferenceBind {
        /// <summary>
        ///     Adds a reference to the implementation of this class
        /// </summary>
        /// <param name="implementation">The name of the property to add binding</param>
        void Add(string implementation);

        /// <summary>
        ///     Removes a published reference from the implementation of this class
        /// </summary>
        /// <param name="implementation">The name of the property to remove binding</param>
        void Remove(string implementation);
    }
}
