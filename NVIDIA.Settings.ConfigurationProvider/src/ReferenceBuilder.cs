namespace NVIDIA.Settings.ConfigurationProvider
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// Handles implementation to targets through expression evaluation on <see cref="IPropertyReference"/> 
    /// </summary>
    internal sealed class ReferenceBuilder : IReferenceBinder
    {
        #region Fields

        /// <summary>
        /// Source reference
        /// </summary>
        private readonly IPropertyReferenceBind _source;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceBuilder"/> class.
        /// </summary>
        /// <param name="source">
        /// Source reference
        /// </param>
        internal ReferenceBuilder(IPropertyReference source)
        {
            // The binder needs write access, which only IPropertyReferenceBind provides; a
            // reference without it is rejected here instead of failing later on PointsTo.
            var propertyReference = source as IPropertyReferenceBind;
            if (propertyReference == null) throw new ArgumentException();
            this._source = propertyReference;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Adds the implementation
        /// </summary>
        /// <param name="implementation">
        /// The type of PropertyChain implementation
        /// </param>
        public void PointsTo(string implementation)
        {
            this._source.Add(implementation);
        }

        /// <summary>
        /// Adds the implementation based on the expression evaluation
        /// Evaluates expression from static class to retrieve name of the type of implementation
        /// </summary>
        /// <param name="targetExpression">property/method on implementation</param>
        /// <typeparam name="T">Return type of property/method</typeparam>
        public void PointsTo<T>(Expression<Func<T>> targetExpression)
        {
            // Only the member name is kept, so two members with the same name on different types
            // map to the same target.
            var target = PropertyChainExtension.GetPropertyName(targetExpression);
            this.PointsTo(target);
        }

        #endregion
    }
}
