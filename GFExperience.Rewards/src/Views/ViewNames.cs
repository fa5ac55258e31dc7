/*
 * Holds the export names for the rewards views and dialogs; each value equals its constant name,
 * and the views' export attributes reference these constants.
 */
namespace GFExperience.Rewards.Views
{
    public static class ViewNames
    {
        public const string ClaimRewardDialogView = "ClaimRewardDialogView";
        public const string RewardsEntryView = "RewardsEntryView";
        public const string RewardsListPanelView = "RewardsListPanelView";
        public const string RewardsListMessagePanelView = "RewardsListMessagePanelView";
        public const string TermsDialogView = "TermsDialogView";
    }
}
