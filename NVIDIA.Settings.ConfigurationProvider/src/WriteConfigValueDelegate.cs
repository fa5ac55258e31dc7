namespace NVIDIA.Settings.ConfigurationProvider {
    /// <summary>
    ///     [WriteConfigValue] Helper
    /// </summary>
    /// <param name="propertyName"> The property to be written </param>
    /// <param name="value"> The value to write </param>
    /// <returns> Returns true if the value is successfully saved, false otherwise </returns>
    public delegate bool WriteConfigValue(string propertyName, object value);
}
