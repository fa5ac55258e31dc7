using System.Threading.Tasks;
using System.ComponentModel.Composition;

namespace GFExperience.Rewards
{
    /// <summary>
    ///     Defines a controller for application views.
    /// </summary>
    [InheritedExport]
    public interface IRewardsViewController
    {
        /// <summary>
        ///     Asynchronously navigates to the application view.
        /// </summary>
        /// <returns>A task, that upon completion signals whether or not the navigation succeeded.</returns>
        /// <remarks>
        ///     Only <code>true</code> should be returned if navigation succeeded. Otherwise, exceptions should be
        ///     raised.
        /// </remarks>
        Task<bool> NavigateViewAsync();
    }
}
