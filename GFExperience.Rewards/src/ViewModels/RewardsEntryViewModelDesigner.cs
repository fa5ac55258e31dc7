/*
 * Implements the rewards entry view model with no services: an empty entry list, no refresh in
 * progress, a zero new-reward count and settable commands, so views can bind to it at design time.
 */
using System.Collections.Generic;
using System.Windows.Input;

using GFExperience.WebService.Response;

namespace GFExperience.Rewards.ViewModels
{
    internal sealed class RewardsEntryViewModelDesigner : IRewardsEntryViewModel
    {
        /// <summary>
        /// The list is created empty and never filled, so bound views show no entries.
        /// </summary>
        private readonly List<IRewardEntry> _rewardsEntries = new List<IRewardEntry>();

        public RewardsEntryViewModelDesigner()
        { }

        #region IRewardsEntryViewModel Implementation

        public bool IsListPanelOpened { get; set; }
        public bool IsNotificationEnabled { get; set; }
        public bool IsRefreshingRewards { get { return false; } }
        public int NotificationContents { get { return 0; } }
        public string RefreshRewardsErrorMessage { get; private set; }
        public ICommand RefreshRewardsListCommand { get; set; }
        public IEnumerable<IRewardEntry> RewardsEntries { get { return _rewardsEntries; } }
        public ICommand TriggerClaimRewardCommand { get; set; }

        #endregion
    }
}
