namespace NVIDIA.Settings.ConfigurationProvider
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Handles property reference
    /// A propertyReference contains source property and the list of its target implementations
    /// When an update is happened on source, target implementation are being notified for getting the updates
    /// </summary>
    public sealed class PropertyReference : IPropertyReference, IPropertyReferenceBind
    {
        #region Fields

        /// <summary>
        ///   List of Target implementation
        /// </summary>
        private readonly IList<string> _targets = new Collection<string>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyReference"/> class.
        /// </summary>
        /// <param name="source">source property name</param>
        internal PropertyReference(string source)
        {
            // The source name is fixed at construction; PropertyChain.Assign looks references up
            // by this exact, case-sensitive string.
            this.Source = source;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///   Gets source property
        /// </summary>
        public string Source { get; private set; }

        /// <summary>
        ///   Gets targets consist of implementations of PropertyChain
        /// </summary>
        public ReadOnlyCollection<string> Targets
        {
            get
            {
                // A new read-only wrapper is built on each get; it reflects later Add and Remove
                // calls but cannot change the list itself.
                return new ReadOnlyCollection<string>(this._targets);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Adds target to the reference list
        /// </summary>
        /// <param name="implementation">
        /// Type of implementation of <see cref="PropertyChain"/>
        /// </param>
        public void Add(string implementation)
        {
            // Targets stay unique, so pointing the same implementation twice leaves one entry.
            if (!this._targets.Contains(implementation))
            {
                this._targets.Add(implementation);
            }
        }

        /// <summary>
        /// Removes target from the reference list
        /// </summary>
        /// <param name="implementation">
        /// Type of implementation of <see cref="PropertyChain"/>
        /// </param>
        public void Remove(string implementation)
        {
            // Removing a target that is not listed does nothing rather than failing.
            if (this._targets.Contains(implementation))
            {
                this._targets.Remove(implementation);
            }
        }

        #endregion
    }
}
