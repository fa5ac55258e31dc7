using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using NVIDIA.Settings.ConfigurationProvider;

namespace NVIDIA.Settings {
    /// <summary>
    ///     Keeps all the information for the providers and supplyies information to
    ///     the loosely coupled components. It propagates provided information among
    ///     the hierarchical providers. This configurator supplyies pluggable provider
    ///     funtionality.
    /// </summary>
    public interface IConfigurator {
        /// <summary>
        /// Removal does not re-run propagation, so values already copied into other sources stay
        /// there.
        /// </summary>
        void RemoveProvider(IConfigurationProvider provider);

        /// <summary>
        ///     Initializes the configurator with the given providers. Passing no providers clears the configurator.
        /// </summary>
        /// <param name="providers"></param>
        void Initialize(IEnumerable<IConfigurationProvider> providers = null);

        /// <summary>
        ///     Evaluates if the value of the given property is overridden by OEM. Only properties
        ///     which are actively only included in OEM Customization Profile will be evaluated if
        ///     they are being overridden.
        /// </summary>
        /// <returns>True if the property contains OEM's value, false if the property contains user value</returns>
        bool IsValueOverridden<T>(Expression<Func<T>> propertyExpression);

        /// <summary>
        ///     Copies the overridden value to the target property which was using the overridden value.
        ///     Example: PMServer property was following the value of OEM Customization Profile's PMServer.
        ///     This call copies the PMServer of OEM Customization Profile to PMServer property. After this,
        ///     PMServer property will follow the value of the underlying configuration.
        /// </summary>
        void PromoteOverriddenToUserValue();
    }
}
