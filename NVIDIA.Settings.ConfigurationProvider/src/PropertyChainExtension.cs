namespace NVIDIA.Settings.ConfigurationProvider
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// Extends to Property Chain
    /// </summary>
    public static class PropertyChainExtension
    {
        #region Public Methods and Operators

        /// <summary>
        /// Extension method to retrieve PropertyChain's property name. This is useful to get chain property by it's definition
        /// </summary>
        /// <param name="expression">
        /// Definition body
        /// </param>
        /// <typeparam name="T">
        /// strong typed value to validation compile time type resolution
        /// </typeparam>
        /// <returns>
        /// name of the property
        /// </returns>
        public static string GetPropertyName<T>(this Expression<Func<T>> expression)
        {
            // A value-type member can appear wrapped in a Convert node when the lambda is typed as
            // object; that body is not a MemberExpression and is rejected.
            var member = expression.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("'expression' should be a member expression");
            }

            // Only the member name is returned, without its declaring type.
            return member.Member.Name;
        }

        #endregion
    }
}
