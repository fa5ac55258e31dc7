namespace GFExperience.Rewards.Dialogs
{
    using Touchstone.Infrastructure.Dialogs;
    using Touchstone.Infrastructure.Documents;

    /// <summary>
    /// Uses TermsDialogView; keep the (builder, button) constructor, since BuildNotification
    /// creates it through Activator.
    /// </summary>
    internal sealed class TermsDialogNotification : RewardsDialogNotificationBase
    {
        public TermsDialogNotification(IFlowDocumentBuilder documentBuilder,
            MessageBoxButtonType button = MessageBoxButtonType.Ok)
            : base("TermsDialogView", documentBuilder, button)
        {
        }
    }
}
