using System.Collections.ObjectModel;

namespace NVIDIA.Settings.ConfigurationProvider {
    /// <summary>
    ///     This interface represents one directioned relationship.
    ///     Source property refers Targets properties.
    /// </summary>
    public interface IPropertyReference {
        /// <summary>
        ///     Gets the source property name
        /// </summary>
        string Source { get; }

        /// <summary>
        ///     Gets the target properties
        /// </summary>
        ReadOnlyCollection<string> Targets { get; }
    }
}
