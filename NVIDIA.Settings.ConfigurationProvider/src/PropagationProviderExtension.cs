/*
 * Finds the providers that hold a property and passes a written value on to them.
 */
using System.Linq;
using System.Collections.Generic;

namespace NVIDIA.Settings.ConfigurationProvider
{
    internal static class PropagationProviderExtension
    {
        public static IEnumerable<IConfigurationProvider> FindProviders(this IEnumerable<IConfigurationProvider> providers,
            string propertyName, IEnumerable<IConfigurationProvider> exclude)
        {
            return providers.Except(exclude).Where(entry => entry.Contains(propertyName));
        }

        public static void PropagateIfRequired(this IEnumerable<IConfigurationProvider> providers, string propertyName, object value)
        {
            // Providers deriving from PropagationProvider are excluded, whose default Write throws
            // NotSupportedException. The value therefore goes only to the other providers that
            // contain the property.
            var propagationProviders = providers.OfType<PropagationProvider>();

            var sharedProviders = providers.FindProviders(propertyName, propagationProviders).ToList();

            foreach (var propagationProvider in sharedProviders)
            {
                propagationProvider.Write(propertyName, value);
            }
        }
    }
}
