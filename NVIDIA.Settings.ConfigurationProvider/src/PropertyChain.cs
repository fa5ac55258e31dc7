namespace NVIDIA.Settings.ConfigurationProvider
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Implements Chain of responsibility pattern
    /// </summary>
    public abstract class PropertyChain
    {
        #region Fields

        /// <summary>
        /// Table of property references
        /// </summary>
        protected readonly ICollection<IPropertyReference> ReferenceTable = new Collection<IPropertyReference>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyChain"/> class.
        /// Hide constructor to avoid sub-classes to be added by third parties
        /// A valid implementation is only expected
        /// </summary>
        internal PropertyChain()
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Retrieves instance of <see cref="IReferenceBinder"/> for the source property
        /// </summary>
        /// <param name="source">
        /// source property
        /// </param>
        /// <returns>
        /// Instance of <see cref="IReferenceBinder"/>
        /// </returns>
        public IReferenceBinder Assign(string source)
        {
            // A null, empty or whitespace-only source is rejected, so the table never holds such a
            // key.
            if (String.IsNullOrWhiteSpace(source)) throw new ArgumentNullException();
            // Source names are matched with ordinal, case-sensitive equality.
            var existingReference = this.ReferenceTable.FirstOrDefault(x => x.Source == source);

            // Reusing the existing entry keeps one reference per source, so repeated Assign calls
            // add to its targets instead of duplicating it.
            if (existingReference != null)
            {
                // Source property reference is already exists in reference `table`. 
                // No need to create a new one.
                return new ReferenceBuilder(existingReference);
            }
            var propertyReference = new PropertyReference(source);
            this.AddReference(propertyReference);
            return new ReferenceBuilder(propertyReference);
        }

        /// <summary>
        /// Finds reference by source
        /// </summary>
        /// <param name="source">
        /// source name
        /// </param>
        /// <returns>
        /// <see cref="IPropertyReference"/>
        /// </returns>
        public IEnumerable<IPropertyReference> FindReferenceBySource(string source)
        {
            // The query is deferred; it runs against the table as it is when enumerated, not when
            // this is called.
            return this.ReferenceTable.Where(x => x.Source == source);
        }

        /// <summary>
        /// Retrieves reference based on target type name
        /// </summary>
        /// <param name="target">
        /// return name of the type
        /// </param>
        /// <returns>
        /// Reference table
        /// </returns>
        public IEnumerable<IPropertyReference> FindReferenceByTarget(string target)
        {
            // Also deferred; a target can be listed under several sources, so this may yield more
            // than one reference.
            return this.ReferenceTable.Where(x => x.Targets.Contains(target));
        }

        /// <summary>
        /// Retrieves reference on execution of the <paramref name="targetExpression"/>
        /// </summary>
        /// <param name="targetExpression">
        /// Lambda expression that returns a member
        /// </param>
        /// <typeparam name="T">
        /// strong type
        /// </typeparam>
        /// <returns>
        /// <see cref="IPropertyReference"/>
        /// </returns>
        public IEnumerable<IPropertyReference> FindReferenceByTarget<T>(Expression<Func<T>> targetExpression)
        {
            var target = PropertyChainExtension.GetPropertyName(targetExpression);
            return this.FindReferenceByTarget(target);
        }

        /// <summary>
        /// Un assign target implementation
        /// </summary>
        /// <param name="target">
        /// Target property name to point to
        /// </param>
        public void UnAssignTarget(string target)
        {
            // ToList takes a copy first, because the loop removes entries from ReferenceTable and
            // enumerating it live would throw.
            var references = this.ReferenceTable.Where(x => x.Targets.Contains(target)).ToList();
            foreach (var reference in references)
            {
                var bind = reference as IPropertyReferenceBind;
                // A reference without IPropertyReferenceBind keeps its target and so is never
                // dropped by the next line.
                if (bind != null) bind.Remove(target);
                // A source left with no targets is removed from the table, so it no longer shows
                // up in lookups.
                if (!reference.Targets.Any()) this.ReferenceTable.Remove(reference);
            }
        }

        /// <summary>
        /// Removes reference from the table
        /// </summary>
        /// <param name="reference">
        /// <see cref="IPropertyReference"/>
        /// </param>
        public void RemoveReference(IPropertyReference reference)
        {
            // Removing a reference that is not in the table does nothing.
            if (this.ReferenceTable.Contains(reference))
            {
                this.ReferenceTable.Remove(reference);
            }
        }

        /// <summary>
        /// Removes reference from the table
        /// </summary>
        /// <param name="references">
        /// <see cref="IEnumerable{T}"/>
        /// </param>
        public void RemoveReference(IEnumerable<IPropertyReference> references)
        {
            // ToList takes a copy first, because the references may be a deferred query over
            // ReferenceTable, which the loop removes entries from.
            foreach (var reference in references.ToList())
            {
                this.RemoveReference(reference);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds reference into the table
        /// </summary>
        /// <param name="reference">
        /// <see cref="IPropertyReference"/>
        /// </param>
        private void AddReference(IPropertyReference reference)
        {
            this.ReferenceTable.Add(reference);
        }

        #endregion
    }
}
