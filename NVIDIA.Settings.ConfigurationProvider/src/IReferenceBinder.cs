using System;
using System.Linq.Expressions;

namespace NVIDIA.Settings.ConfigurationProvider {
    /// <summary>
    ///     Defines referential relationship
    /// </summary>
    public interface IReferenceBinder {
        /// <summary>
        ///     Pointing to the property with the same name
        /// </summary>
        /// <param name="target">The name of the target to be binded</param>
        void PointsTo(string target);

        /// <summary>
        ///     Points to the same property name as the given expression
        /// </summary>
        /// <typeparam name="T">Type of the target</typeparam>
        /// <param name="targetExpression">Target expression</param>
        void PointsTo<T>(Expression<Func<T>> targetExpression);
    }
}
