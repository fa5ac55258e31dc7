/*
 * A dialog notification fixed to the claim-reward view; its public (document builder, button)
 * constructor is the shape BuildNotification needs to create it by reflection.
 */
namespace GFExperience.Rewards.Dialogs
{
    using GFExperience.Rewards.Views;
    using Touchstone.Infrastructure.Dialogs;
    using Touchstone.Infrastructure.Documents;

    internal sealed class ClaimDialogNotification : RewardsDialogNotificationBase
    {
        public ClaimDialogNotification(IFlowDocumentBuilder documentBuilder,
            MessageBoxButtonType button = MessageBoxButtonType.Ok)
            : base(ViewNames.ClaimRewardDialogView, documentBuilder, button)
        {
        }
    }
}
