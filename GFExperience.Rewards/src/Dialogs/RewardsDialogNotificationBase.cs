/*
 * Base for rewards dialog notifications: forwards the document builder and button to
 * OpenDocumentViewerDialogNotification and sets DialogContentViewName from the subclass's view
 * name, the name the close callback logs.
 */
namespace GFExperience.Rewards.Dialogs
{
    using Touchstone.Infrastructure.Dialogs;
    using Touchstone.Infrastructure.Documents;

    internal abstract class RewardsDialogNotificationBase : OpenDocumentViewerDialogNotification
    {
        protected RewardsDialogNotificationBase(string viewName, IFlowDocumentBuilder documentBuilder,
            MessageBoxButtonType button = MessageBoxButtonType.Ok)
            : base(documentBuilder, button)
        {
            DialogContentViewName = viewName;
        }
    }
}
