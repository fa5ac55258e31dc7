namespace NVIDIA.Settings.ConfigurationProvider
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// Default implementation of property chain
    /// </summary>
    public class DefaultPropertyChain : PropertyChain
    {
        #region Public Methods and Operators

        /// <summary>
        /// Retrieves instance of <see cref="IReferenceBinder"/>
        /// Evaluates the expression to extract the name of source
        /// </summary>
        /// <param name="sourceExpression">
        /// Lembda expression
        /// </param>
        /// <typeparam name="T">
        /// Strong typed value
        /// </typeparam>
        /// <returns>
        /// Instance of <see cref="IReferenceBinder"/>
        /// </returns>
        public IReferenceBinder Assign<T>(Expression<Func<T>> sourceExpression)
        {
            // Only a plain member access works here; for example () => obj.Foo gives "Foo", while
            // a method call throws ArgumentException.
            var source = PropertyChainExtension.GetPropertyName(sourceExpression);
            return base.Assign(source);
        }

        /// <summary>
        /// Un assigns target implemetation from chain for given target
        /// </summary>
        /// <param name="targetExpression">
        /// target property
        /// </param>
        /// <typeparam name="T">
        /// strong typed value
        /// </typeparam>
        public void UnAssignTarget<T>(Expression<Func<T>> targetExpression)
        {
            // The member name alone is used as the target, matching how PointsTo<T> stores it.
            var target = PropertyChainExtension.GetPropertyName(targetExpression);
            base.UnAssignTarget(target);
        }

        #endregion
    }
}
