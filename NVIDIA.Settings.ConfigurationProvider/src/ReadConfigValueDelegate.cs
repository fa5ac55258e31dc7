namespace NVIDIA.Settings.ConfigurationProvider {
    /// <summary>
    ///     [ReadConfigValue] Helper
    /// </summary>
    /// <param name="propertyName"> Property name to read </param>
    /// <param name="value"> Value associated with the property name </param>
    /// <returns> Returns true if the return value is vaild otherwise return false </returns>
    public delegate bool ReadConfigValue(string propertyName, out object value);
}
