namespace NVIDIA.Settings.ConfigurationProvider
{
    using System.Linq.Expressions;

    /// <summary>
    /// Class contains extensions to configuration provider
    /// </summary>
    internal static class ConfigurationProviderExtension
    {
        #region Public Methods and Operators

        /// <summary>
        /// The body is empty, so calling this reads nothing and returns nothing; the string
        /// argument is ignored.
        /// </summary>
        public static void Get<T>(this IConfigurationProvider provider, string value)
        {
        }
        #endregion
    }
}
