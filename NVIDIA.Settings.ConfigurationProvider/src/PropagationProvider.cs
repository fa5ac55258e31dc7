using System.Collections.Generic;

namespace NVIDIA.Settings.ConfigurationProvider
{
    /// <summary>
    /// A provider whose values are linked to other setting names; other providers receive its
    /// changes through propagation.
    /// </summary>
    public abstract class PropagationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Function returns a boolean value indicating whether given configuration property is supported by this configuration provider
        /// false shows this provider cannot provide value for requested property
        /// true indicates this provider can support given property
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public abstract bool Contains(string propertyName);

        /// <summary>
        /// Reads the configuration according to provider's implemetation
        /// Property should be supported by read configuration provider via checking Contains function beforehand
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public abstract object Read(string propertyName);

        /// <summary>
        /// By default this provider is read-only; subclasses must override Write to accept values.
        /// </summary>
        public virtual void Write(string propertyName, object value)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Removes the property's value from this provider.
        /// </summary>
        public abstract void Clear(string propertyName);

        /// <summary>
        /// Get a list of property names that is linked to source property.
        /// </summary>
        /// <param name="propertyName"> Source Property Name </param>
        /// <returns></returns>
        public abstract IEnumerable<string> GetSharedSourceTargets(string propertyName);

        /// <summary>
        /// Configuration Level of this provider, this value will be used to resolve ordering while multiple configuration providers are used
        /// </summary>
        public abstract int Level { get; protected set; }

        /// <summary>
        /// List of propeties which can be propagated when the properties listed in PropagateCondition are true
        /// </summary>
        public abstract IEnumerable<string> PropagateTargetProperties { get; protected set; }
    }
}
