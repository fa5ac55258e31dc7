/*
 * Shows a terms document in a dialog and lets the user accept it to carry on with claiming a
 * reward. On activation the view model keeps the claim context from the incoming notification. The
 * accept command is enabled only while the document is neither loading nor failed to load.
 * Accepting sets a Yes result, attaches a claim notification built from the kept context, and
 * closes the dialog. A failed load is reported to targeted content as a Terms element click, and a
 * designer variant implements the same interface with no command.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GFExperience.Rewards.Dialogs;
using GFExperience.Rewards.Models;
using Flame.Core.Logging;
using NVIDIA.UpdateService.Analytics;
using ReactiveUI;
using ReactiveUI.Xaml;
using Touchstone.Infrastructure.Documents;
using Touchstone.Infrastructure.Dialogs;
using Touchstone.Infrastructure.Dialogs.Specialized;
using Touchstone.Resources.Localization;

namespace GFExperience.Rewards.ViewModels.Dialogs
{
    /// <summary>
    /// NonShared gives each import its own instance, so the kept claim context belongs to one
    /// dialog.
    /// </summary>
    [Export(typeof(ITermsDialogViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class TermsDialogViewModel : DocumentViewerViewModel, ITermsDialogViewModel
    {
        private readonly IRewardsDialogNavigationService _dialogNavigationService;
        private readonly ITargetedContent _targetedContent;
        private readonly ILocalizableResourceDictionary _dictionary;
        private readonly ILog<DocumentViewerViewModel> _logger;

        private ReactiveCommand _acceptCommand;
        /// <summary>
        /// Set only during activation; while it is null, accepting logs an error instead of
        /// attaching a claim notification.
        /// </summary>
        private ClaimRewardDialogContext _dialogContext;

        [ImportingConstructor]
        public TermsDialogViewModel(IFlowDocumentBuilderFactory documentBuilder,
                                    ILocalizableResourceDictionary dictionary,
                                    IRewardsDialogNavigationService dialogNavigationService,
                                    IScheduler contextScheduler,
                                    ITargetedContent targetedContent,
                                    ILog<DocumentViewerViewModel> logger)
            : base(documentBuilder, contextScheduler, logger)
        {
            _dictionary = dictionary;
            _dialogNavigationService = dialogNavigationService;
            _targetedContent = targetedContent;
            _logger = logger;

            // Commands are bound before activation, but the accept handler reads the context when
            // it runs, so a context set later is still used.
            BindCommands();
        }

        public ICommand AcceptCommand
        {
            get { return _acceptCommand; }
        }

        public override Task<object> OnContentRegionActivated(object context = null)
        {
            var notification = context as RewardsDialogNotificationBase;
            if (notification != null)
            {
                // A notification whose content is not a claim context sets this to null, while a
                // context that is not a notification leaves the earlier value in place.
                _dialogContext = notification.Content as ClaimRewardDialogContext;
            }

            return base.OnContentRegionActivated(context);
        }

        private void BindCommands()
        {
            var loadingFailed = this.WhenAny(x => x.IsDocumentLoadingFailed, x => x.Value);

            loadingFailed.Where(x => x).Subscribe(_ =>
            {
                _targetedContent.CollectElementClick(ContentType.Terms, null);
            });

            // For example, failed=false and loading=true gives a disabled command; when loading
            // turns false it becomes enabled, and a failure disables it again.
            _acceptCommand = loadingFailed.CombineLatest(this.WhenAny(x => x.IsLoadingDocument, x => x.Value),
                                                         (loadFailed, onLoading) => !loadFailed && !onLoading).ToCommand();

            _acceptCommand.Subscribe(_ =>
            {
                DialogResult.Result = MessageBoxResult.Yes;
                if (_dialogContext != null)
                {
                    // The notification points at the entry's redeem-instruction URI, uses a
                    // localized fallback message, and matches content against the redeem document
                    // expression.
                    DialogResult.DialogResultContext = _dialogNavigationService.BuildNotification<ClaimDialogNotification>(_dialogContext.RewardEntry.RedeemInstructionUri,
                                                                                                                           _dictionary.FindResource("ClaimDocumentFallbackMessage"),
                                                                                                                           content => _dialogNavigationService.RewardsDocumentationContentPredicate(content, RewardsDialogNavigationService.RedeemDocumentExpression),
                                                                                                                           _dialogContext);
                }
                else
                {
                    _logger.Error("User agreed terms to claim rewards but context does not exist to claim reward actually. Do not proceed.");
                }
                // Runs in both branches, so the dialog closes even when no claim notification was
                // attached.
                CloseDialog();
            });
        }
    }

    internal sealed class TermsDialogViewModelDesigner : DocumentViewerViewModel, ITermsDialogViewModel
    {
        public TermsDialogViewModelDesigner(IFlowDocumentBuilderFactory documentBuilder, IScheduler contextScheduler, ILog<DocumentViewerViewModel> logger )
            : base(documentBuilder, contextScheduler, logger)
        { }

        /// <summary>
        /// Passes nulls to the base so the designer can build the view model without any services.
        /// </summary>
        public TermsDialogViewModelDesigner()
            : base(null, null, null)
        { }

        public System.Windows.Input.ICommand AcceptCommand
        {
            // Always null, so the designer has no command to bind accept to.
            get { return null; }
        }
    }
}
