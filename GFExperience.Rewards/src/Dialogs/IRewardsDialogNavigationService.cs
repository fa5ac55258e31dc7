/*
 * Declares how rewards dialogs are built and opened; [InheritedExport] makes every implementing
 * class a MEF export of this interface.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel.Composition;
using Touchstone.Infrastructure.Dialogs;

namespace GFExperience.Rewards.Dialogs
{
    [InheritedExport]
    internal interface IRewardsDialogNavigationService
    {
        /// <summary>
        /// T must derive from RewardsDialogNotificationBase; contentPredicate and content default
        /// to null when omitted.
        /// </summary>
        OpenDocumentViewerDialogNotification BuildNotification<T>(Uri uri, string fallbackMessage,
            Func<string, string> contentPredicate = null, object content = null) where T : RewardsDialogNotificationBase;
        /// <summary>
        /// The callback is optional and defaults to null.
        /// </summary>
        void Navigate(OpenDialogNotification notification, Action<OpenDialogNotification> callback = null);
        string RewardsDocumentationContentPredicate(string source, Regex matchExpression);
    }
}
