namespace NVIDIA.Settings.ConfigurationProvider.Oem.Configuration
{
    /// <summary>
    /// Have configuration setting types...
    /// </summary>
    internal static class ConfigType
    {
        /// <summary>
        /// Over ride key value pair belong to a type.
        /// </summary>
        internal static readonly string OverrideUserType = "overrideUser";

        /// <summary>
        /// TryClear wipes every entry when given this type.
        /// </summary>
        internal static readonly string Alltype = "TYPE_ALL";
    }
}
