/*
 * Builds and opens the rewards document dialogs. BuildNotification wraps an HTML source URI and an
 * optional content filter in a flow-document builder, then creates the requested notification type
 * around it; Navigate passes a notification to the dialog interaction. When the caller gives no
 * callback, closing a dialog whose result context is another document-viewer notification opens
 * that one next. The regexes and RewardsDocumentationContentPredicate extract a div's inner HTML
 * for such filtering.
 */
namespace GFExperience.Rewards.Dialogs
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Flame.Core.Logging;
    using Touchstone.Infrastructure.Dialogs;
    using Touchstone.Infrastructure.Documents;

    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class RewardsDialogNavigationService : IRewardsDialogNavigationService
    {
        /// <summary>
        /// Matches a div whose id is gfe-reward-instructions in either quote style; Singleline lets
        /// the lazy third group span line breaks and stop at the first closing div.
        /// </summary>
        public static readonly Regex RedeemDocumentExpression = new Regex("<div[^>]*?id=([\"'])gfe-reward-instructions([\"'])>(.*?)</div>",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        public static readonly Regex TermsDocumentExpression = new Regex("<div[^>]*?id=([\"'])gfe-reward-tandc([\"'])>(.*?)</div>",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        private readonly IFlowDocumentBuilderFactory _documentBuilderFactory;
        private readonly IDialogInteraction _interaction;
        private readonly ILog<RewardsDialogNavigationService> _logger;

        [ImportingConstructor]
        public RewardsDialogNavigationService(IFlowDocumentBuilderFactory documentBuilderFactory,
            IDialogInteraction interaction, ILog<RewardsDialogNavigationService> logger)
        {
            _documentBuilderFactory = documentBuilderFactory;
            _interaction = interaction;
            _logger = logger;
        }

        /// <summary>
        /// T needs a public constructor taking (IFlowDocumentBuilder, MessageBoxButtonType), as the
        /// claim and terms notifications have, because Activator.CreateInstance finds it only at
        /// run time. The button is always OK here, whatever default T declares.
        /// </summary>
        public OpenDocumentViewerDialogNotification BuildNotification<T>(Uri uri, string fallbackMessage,
            Func<string, string> contentPredicate = null, object content = null)
            where T : RewardsDialogNotificationBase
        {
            var source = new HtmlFlowDocumentSource(uri, contentPredicate);
            var builder = _documentBuilderFactory.Create<HtmlFlowDocumentBuilder>(source);
            var result = (T) Activator.CreateInstance(typeof (T), builder, MessageBoxButtonType.Ok);
            result.FallbackText = fallbackMessage;
            result.Content = content;
            return result;
        }

        public void Navigate(OpenDialogNotification notification, Action<OpenDialogNotification> callback = null)
        {
            // Without a callback of the caller's, the dialog closes through
            // DefaultDialogClosedCallback.
            _interaction.TriggerOpenDialog(notification, callback ?? DefaultDialogClosedCallback);
        }

        /// <summary>
        /// Returns the value of the match's last group, which for the two regexes above is the
        /// third group, the div's inner content; a missing group or a value that is empty or
        /// whitespace raises ArgumentException.
        /// </summary>
        public string RewardsDocumentationContentPredicate(string source, Regex matchExpression)
        {
            // HTML parse rule maybe simply done with regex.
            var match = matchExpression.Match(source);
            var matchingGroup = match.Groups.Cast<Group>().LastOrDefault();
            if (matchingGroup == null)
                throw new ArgumentException("Not able to find right match to read contents");
            var innerValue = matchingGroup.Value;
            if (string.IsNullOrWhiteSpace(innerValue))
                throw new ArgumentException("Match found, but inner content is unexpectedly empty");

            return innerValue;
        }

        /// <summary>
        /// Chains at most one step: the follow-up dialog is opened directly with no callback
        /// instead of through Navigate, so closing it does not come back to this method.
        /// </summary>
        private void DefaultDialogClosedCallback(OpenDialogNotification result)
        {
            var context = result.DialogResult.DialogResultContext;
            var next = context as OpenDocumentViewerDialogNotification;
            if (next != null)
            {
                _logger.InfoFormat("Opened dialog {0} specified to open following dialog {1}",
                    result.DialogContentViewName, next.DialogContentViewName);
                _interaction.TriggerOpenDialog(next, null);
            }
            else
            {
                _logger.InfoFormat("Dialog {0} closed", result.DialogContentViewName);
            }
        }
    }
}
