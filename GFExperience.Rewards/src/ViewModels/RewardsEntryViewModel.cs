/*
 * Loads the user's rewards list and opens the dialogs for claiming a reward, using reactive
 * commands and Prism region navigation. A refresh opens a session and signs the GPU id with that
 * session's sign mode, public key and nonce plus the client and driver versions. It then requests
 * the collection with the current client IP. The resulting RewardsEntries stream drives the list
 * panel navigation, the count of new rewards and the empty-list message. Opening the list panel
 * starts a refresh, and the claim command picks a terms or claim dialog. Failures from either
 * command are logged and shown through RefreshRewardsErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;

using Flame.Core;
using NVIDIA.UpdateService.Analytics;
using NVIDIA.UpdateService.Hardware;
using Touchstone.Infrastructure.Dialogs;
using ReactiveUI;
using ReactiveUI.Xaml;

using GFExperience.Rewards.Dialogs;
using GFExperience.Rewards.Models;
using GFExperience.Rewards.Views;
using GFExperience.WebService.Parameters;
using GFExperience.WebService.Response;
using GFExperience.WebService.Rewards;

using Microsoft.Practices.Prism.Regions;

using Touchstone.Infrastructure;

using ILog = Flame.Core.Logging.ILog<GFExperience.Rewards.ViewModels.RewardsEntryViewModel>;
using LocalizableResXResourceDictionary = Touchstone.Resources.Localization.ILocalizableResourceDictionary;

namespace GFExperience.Rewards.ViewModels
{
    /// <summary>
    /// Exported as a shared MEF part, so every importer of the interface gets one instance and its
    /// single set of subscriptions.
    /// </summary>
    [Export(typeof(IRewardsEntryViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RewardsEntryViewModel : Bindable, IRewardsEntryViewModel, INavigationAware
    {
        /// <summary>
        /// Both version strings are read once at construction and go into every signing payload
        /// built during a refresh.
        /// </summary>
        private readonly string _clientVersion;
        private readonly System.Reactive.Concurrency.IScheduler _contextScheduler;
        private readonly IRewardsDialogNavigationService _dialogNavigationService;
        private readonly LocalizableResXResourceDictionary _dictionary;
        private readonly string _driverVersion;
        private readonly IHardwarePropertyReader _hardwareProperty;
        private readonly ILog _logger;
        private readonly IRegionManager _regionManager;
        private readonly IRewardsRequester _rewardsRequester;
        private readonly ITargetedContent _targetedContent;

        /// <summary>
        /// Null until a navigation supplies a non-blank address; it is read each time a refresh
        /// runs or a claim context is built.
        /// </summary>
        private string _clientIpAddress;
        private bool _isListPanelOpened;
        private bool _isNotificationEnabled;

        /// <summary>
        /// These helpers are null until BindCommandWithBehaviors assigns them, which is why the
        /// matching getters fall back to false, zero or an empty sequence.
        /// </summary>
        private ReactiveUI.ObservableAsPropertyHelper<bool> _isRefreshingRewards;
        private ReactiveUI.ObservableAsPropertyHelper<int> _notificationContents;
        private string _refreshRewardsErrorMessage;
        private IReactiveAsyncCommand _refreshRewardsListCommand;
        private ReactiveUI.ObservableAsPropertyHelper<IEnumerable<IRewardEntry>> _rewardsEntries;
        private IReactiveCommand _triggerClaimRewardCommand;

        [ImportingConstructor]
        public RewardsEntryViewModel(IRegionManager regionManager, IRewardsRequester rewardsRequester, IHardwarePropertyReader hardwareProperty, IRewardsDialogNavigationService dialogNavigationService, System.Reactive.Concurrency.IScheduler contextScheduler, IProductVersion productVersion, SystemInformationParameter system, LocalizableResXResourceDictionary dictionary, ITargetedContent targetedContent, ILog logger)
        {
            _regionManager = regionManager;
            _rewardsRequester = rewardsRequester;
            _hardwareProperty = hardwareProperty;
            _dialogNavigationService = dialogNavigationService;
            _contextScheduler = contextScheduler;
            _dictionary = dictionary;
            _targetedContent = targetedContent;
            _logger = logger;

            _clientVersion = productVersion.ClientVersion.ToString();
            _driverVersion = system.DriverVersion;

            // Subscriptions are wired before the flag is set; the notification filter reads
            // IsNotificationEnabled each time the entries change, so the flag only needs to be
            // true by the first refresh.
            BindCommandWithBehaviors();

            IsNotificationEnabled = true;
        }

        #region Properties

        public bool IsListPanelOpened
        {
            get { return _isListPanelOpened; }
            set { this.RaiseAndSetIfChanged(x => x.IsListPanelOpened, ref _isListPanelOpened, value); }
        }

        public bool IsNotificationEnabled
        {
            get { return _isNotificationEnabled; }
            set { this.RaiseAndSetIfChanged(x => x.IsNotificationEnabled, ref _isNotificationEnabled, value); }
        }

        public bool IsRefreshingRewards
        {
            // True only while ItemsInflight reports at least one running refresh.
            get { return _isRefreshingRewards != null && _isRefreshingRewards.Value; }
        }

        public int NotificationContents
        {
            // Keeps the last computed count, because empty lists and a disabled flag are filtered
            // out before counting instead of resetting it to zero.
            get { return _notificationContents == null ? 0 : _notificationContents.Value; }
        }

        public string RefreshRewardsErrorMessage
        {
            get { return _refreshRewardsErrorMessage; }
            set { this.RaiseAndSetIfChanged(x => x.RefreshRewardsErrorMessage, ref _refreshRewardsErrorMessage, value); }
        }

        public ICommand RefreshRewardsListCommand
        {
            get { return _refreshRewardsListCommand; }
        }

        public IEnumerable<IRewardEntry> RewardsEntries
        {
            get { return _rewardsEntries == null ? Enumerable.Empty<IRewardEntry>() : _rewardsEntries.Value; }
        }

        public ICommand TriggerClaimRewardCommand
        {
            get { return _triggerClaimRewardCommand; }
        }

        #endregion

        /// <summary>
        /// Always true, so Prism reuses this instance for every navigation request to its view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing or blank address leaves the earlier value in place rather than clearing
            // it.
            var clientIpAddress = navigationContext.Parameters[NavigationContextNames.ClientIpAddress];
            if (!string.IsNullOrWhiteSpace(clientIpAddress))
            {
                _clientIpAddress = clientIpAddress;
            }
        }

        private void BindCommandWithBehaviors()
        {
            #region Implementation of refresh rewards command

            // Each execution runs the session-then-collection chain below, and the last collection
            // it yields becomes RewardsEntries.
            _refreshRewardsListCommand = new ReactiveAsyncCommand();
            _rewardsEntries =
                _refreshRewardsListCommand
                    .RegisterAsyncObservable(__ =>
                                             _rewardsRequester.EstablishSessionAsync()
                                                 .Select(x =>
                                                 {
                                                     // A null session stops the chain with an exception
                                                     // instead of sending a request without signing data.
                                                     if (x == null)
                                                     {
                                                         throw new ArgumentNullException("x", "Could not establish session successfully, not able to retrieve rewards");
                                                     }

                                                     var payload = new SigningPayload(x.SignMode,
                                                                                      x.PublicKey,
                                                                                      x.Nonce,
                                                                                      _clientVersion,
                                                                                      _driverVersion);
                                                     var signedGpuId = _hardwareProperty.GetSignedGpuId(payload);

                                                     // This Select yields an observable of collections,
                                                     // and the SelectMany that follows flattens it into
                                                     // the collections themselves.
                                                     return _rewardsRequester.GetRewardsCollectionAsync(x, signedGpuId, _clientIpAddress);
                                                 })
                                                 .SelectMany(x => x))
                    .ToProperty(this, x => x.RewardsEntries);

            // Zip pairs the nth start with the nth completion, so each pair measures one refresh;
            // the cast to int drops the fraction, turning 2.9 seconds into 2.
            _refreshRewardsListCommand
                .AsyncStartedNotification
                .Timestamp()
                .Zip(_refreshRewardsListCommand
                         .AsyncCompletedNotification
                         .Timestamp(),
                     (started, completed) =>
                     {
                         return (completed.Timestamp - started.Timestamp);
                     })
                .Subscribe(x =>
                {
                    _targetedContent.CollectElementsPresentationInformation(ContentType.RewardsDataGrid, (int)x.TotalSeconds);
                });

            // ItemsInflight counts running executions, so overlapping refreshes keep the flag true
            // until the count drops back to 0.
            _isRefreshingRewards =
                _refreshRewardsListCommand
                    .ItemsInflight
                    .Select(x => x > 0)
                    .ToProperty(this, x => x.IsRefreshingRewards, false);

            // Shows the message panel while the rewards list is refreshing
            this.WhenAny(x => x.IsRefreshingRewards, x => x.Value)
                .Where(x => x)
                .ObserveOn(_contextScheduler)
                .Subscribe(_ =>
                {
                    _logger.Info("Triggered refresh rewards collection");
                    // The message panel is shown first; the open-page click is recorded only when
                    // the navigation result is true, and a null or false result is skipped.
                    _regionManager.RequestNavigate("RewardsListPanelRegion", ViewNames.RewardsListMessagePanelView, result =>
                                                                                                            {
                                                                                                                if (result.Result != null && result.Result.Value)
                                                                                                                {
                                                                                                                    _targetedContent.CollectElementClick(ContentType.OpenRewardsPage);
                                                                                                                }
                                                                                                            });
                });
            // Refresh failures, including the null-session exception, are reported here and
            // replace the error message.
            _refreshRewardsListCommand.ThrownExceptions.Subscribe(OnSubscriptionFailure);

            // Counts entries whose persona status is New, for example 2 when a list of 5 holds two
            // New entries; the count is skipped while notifications are disabled or the list is
            // empty.
            _notificationContents =
                this.WhenAny(x => x.RewardsEntries, x => x.Value)
                    .Where(x => IsNotificationEnabled && x != null && x.Any())
                    .Select(x => x.Count(t => t.Persona.Status == PersonaStatus.New))
                    .ToProperty(this, x => x.NotificationContents, 0);

            #endregion

            // A non-empty list replaces the message panel, shown at the start of the refresh, with
            // the list view in the same region.
            this.WhenAny(x => x.RewardsEntries, x => x.Value)
                .Where(x => x != null && x.Any())
                .Subscribe(__ =>
                {
                    _logger.Info("Found rewards entry refreshed, display lists");
                    _regionManager.RequestNavigate("RewardsListPanelRegion", ViewNames.RewardsListPanelView);
                 });

            // An empty, non-null list keeps the message panel and fills it with the unavailable
            // text; a null list matches neither this branch nor the one above.
            this.WhenAny(x => x.RewardsEntries, x => x.Value)
                .Where(x => x != null && !x.Any())
                .Subscribe(_ =>
                {
                    _logger.Info("Rewards entry refreshed but it does not contains any available entries");

                    // This sets the message from a resource lookup, so the text shown depends on
                    // the active localization dictionary.
                    RefreshRewardsErrorMessage = _dictionary.FindResource("RewardsUnavailableMessage");
                    _targetedContent.CollectElementClick(ContentType.ReadMoreRewardsPage);
                });

            #region Implementation of trigger claiming rewards

            // The command parameter is cast with as, so a parameter that is not an IRewardEntry
            // reaches BuildInitialDialogNotification as null.
            _triggerClaimRewardCommand = new ReactiveCommand();
            var triggerClaimingReward =
                _triggerClaimRewardCommand.Select(x => x as IRewardEntry);

            triggerClaimingReward
                .Select(BuildInitialDialogNotification)
                .Do(x =>
                {
                    // The terms-document click is recorded when the notification is built, before
                    // switching to the context scheduler for the dialog itself.
                    if (x is TermsDialogNotification)
                    {
                        _targetedContent.CollectElementClick(ContentType.TermsDocument);
                    }
                })
                .ObserveOn(_contextScheduler)
                // A failure is reported and the pipeline subscribes again, so later claims still
                // open their dialogs.
                .Do(_ => { }, OnSubscriptionFailure)
                .Retry()
                .Subscribe(x =>
                           {
                               // The notification already carries the document URI, fallback text
                               // and claim context, so no further argument is passed.
                               _dialogNavigationService.Navigate(x, null);
                           }, OnSubscriptionFailure);

            // Exceptions from the command itself also go to the shared handler, which writes the
            // list-retrieval failure message.
            _triggerClaimRewardCommand.ThrownExceptions.Subscribe(OnSubscriptionFailure);

            // refreshes the rewards entries whenever the list panel is opened
            this.WhenAny(x => x.IsListPanelOpened, x => x.Value)
                .Where(x => x)
                .InvokeCommand(_refreshRewardsListCommand);

            #endregion
        }

        /// <summary>
        /// Chooses the dialog by persona status: a New reward opens the terms dialog for its
        /// TermsUri, and any other status opens the claim dialog for its RedeemInstructionUri. Each
        /// variant supplies its own fallback text and content predicate. Both share one context
        /// built from the entry and the current client IP.
        /// </summary>
        private OpenDialogNotification BuildInitialDialogNotification(IRewardEntry entry)
        {
            OpenDialogNotification notification;
            ClaimRewardDialogContext context =
                new ClaimRewardDialogContext(entry, _clientIpAddress);

            if (entry.Persona.Status == PersonaStatus.New)
            {
                _logger.InfoFormat("Claiming new reward, open terms dialog {0}", entry.TermsUri);
                notification = _dialogNavigationService.BuildNotification<TermsDialogNotification>(entry.TermsUri,
                                                                                                   _dictionary.FindResource("TermsDocumentFallbackMessage"),
                                                                                                   (content) => _dialogNavigationService.RewardsDocumentationContentPredicate(content, RewardsDialogNavigationService.TermsDocumentExpression),
                                                                                                   context);

            }
            else
            {
                _logger.InfoFormat("Open claim dialog {0}", entry.RedeemInstructionUri);
                notification = _dialogNavigationService.BuildNotification<ClaimDialogNotification>(entry.RedeemInstructionUri,
                                                                                                   _dictionary.FindResource("ClaimDocumentFallbackMessage"),
                                                                                                   (content) => _dialogNavigationService.RewardsDocumentationContentPredicate(content, RewardsDialogNavigationService.RedeemDocumentExpression),
                                                                                                   context);
            }

            _logger.InfoFormat("Specified reward status is {0}, build notification to open dialog for {1}", entry.Persona.Status, notification.DialogContentViewName);
            return notification;
        }

        /// <summary>
        /// Handles failures from both commands and from the claim pipeline.
        /// </summary>
        private void OnSubscriptionFailure(Exception e)
        {
            var exception = e as AggregateException;
            if (exception != null)
            {
                // Each inner exception is logged and reported as handled by returning true, so
                // Handle does not rethrow.
                exception.Handle((t) =>
                {
                    _logger.Error(t);
                    return true;
                });
            }
            else
            {
                _logger.ErrorFormat("Unexpected failure occurred : {0}", e);
            }

            // Set on every failure, so a failed claim also shows the rewards-list retrieval
            // message.
            RefreshRewardsErrorMessage = _dictionary.FindResource("RetrieveRewardsListFailureMessage");
        }
    }
}
