/*
 * Defines the DataContext of the rewards entry view and both list panel views: an integer
 * NotificationContents, refresh progress and error, and refresh and claim commands, with only the
 * two flags settable.
 */
using System.Collections.Generic;
using System.Windows.Input;
using GFExperience.WebService.Response;

namespace GFExperience.Rewards.ViewModels
{
    public interface IRewardsEntryViewModel
    {
        int NotificationContents { get; }
        bool IsNotificationEnabled { get; set; }
        bool IsListPanelOpened { get; set; }
        bool IsRefreshingRewards { get; }
        string RefreshRewardsErrorMessage { get; }
        ICommand RefreshRewardsListCommand { get; }
        ICommand TriggerClaimRewardCommand { get; }

        IEnumerable<IRewardEntry> RewardsEntries { get; }
    }
}
