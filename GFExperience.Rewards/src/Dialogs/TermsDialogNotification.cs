/*
 * A dialog notification fixed to the terms view; like the claim notification, it keeps the
 * (document builder, button) constructor that BuildNotification calls by reflection.
 */
namespace GFExperience.Rewards.Dialogs
{
    using GFExperience.Rewards.Views;
    using Touchstone.Infrastructure.Dialogs;
    using Touchstone.Infrastructure.Documents;

    internal sealed class TermsDialogNotification : RewardsDialogNotificationBase
    {
        public TermsDialogNotification(IFlowDocumentBuilder documentBuilder,
            MessageBoxButtonType button = MessageBoxButtonType.Ok)
            : base(ViewNames.TermsDialogView, documentBuilder, button)
        {
        }
    }
}
