/*
 * Starts the rewards feature when the module is initialized. Initialize subscribes to command-line
 * actions, starts the view controller's navigation attempt and builds observables over IsNavigated
 * and OpenListPanelRequested. The entry view model's list panel opens only while a GotoRewards
 * request and a successful navigation are both true. Each time navigation succeeds, a
 * MonetizationRewardsClaim element click is recorded through the targeted-content service.
 */
namespace GFExperience.Rewards
{
    using System;
    using System.ComponentModel.Composition;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Flame.Core.Logging;
    using GFExperience.Rewards.ViewModels;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.MefExtensions.Modularity;
    using Microsoft.Practices.Prism.Modularity;
    using NVIDIA.UpdateService.Analytics;
    using ReactiveUI;
    using Touchstone.Infrastructure;
    using Touchstone.Infrastructure.Extensions.Tasks;

    [ModuleExport(typeof(RewardsModule))]
    public class RewardsModule : ReactiveObject, IModule
    {
        private readonly IRewardsViewController _controller;
        private readonly IRewardsEntryViewModel _entryViewModel;
        private readonly ITargetedContent _targetedContent;

        private readonly IEventAggregator _eventAggregator;
        private readonly ILog<RewardsModule> _logger;
        private bool _isNavigated;
        private bool _openListPanelRequested;

        [ImportingConstructor]
        public RewardsModule(IRewardsViewController controller, IEventAggregator eventAggregator,
            IRewardsEntryViewModel entryViewModel, ITargetedContent targetedContent, ILog<RewardsModule> logger)
        {
            _logger = logger;
            _controller = controller;
            _eventAggregator = eventAggregator;
            _entryViewModel = entryViewModel;
            _targetedContent = targetedContent;
        }

        public bool IsNavigated
        {
            get { return _isNavigated; }
            set { this.RaiseAndSetIfChanged(ref _isNavigated, value); }
        }

        public bool OpenListPanelRequested
        {
            get { return _openListPanelRequested; }
            set { this.RaiseAndSetIfChanged(ref _openListPanelRequested, value); }
        }

        public void Initialize()
        {
            // The handler is registered before navigation starts, so a GotoRewards action arriving
            // while navigation is pending is kept in OpenListPanelRequested and applied once
            // IsNavigated turns true.
            RegisterEventHandler();
            _controller.NavigateViewAsync().Then(OnNavigationCompleted, true);
            var confirmedNavigatedObservable = this.WhenAny(x => x.IsNavigated, x => x.Value);
            // WhenAny emits the current value first, so CombineLatest yields false at start; a
            // request of true with navigation still false gives false, and IsNavigated later
            // turning true makes it true.
            var openPanelRequestedObservable =
                this.WhenAny(x => x.OpenListPanelRequested, x => x.Value)
                    .CombineLatest(confirmedNavigatedObservable, (openRequested, navigateSucceed) =>
                    {
                        if (!openRequested) return false;
                        return navigateSucceed;
                    });
            openPanelRequestedObservable.Subscribe(x => { _entryViewModel.IsListPanelOpened = x; });
            // Where drops false values, so the click is recorded only when IsNavigated becomes
            // true, not when navigation fails or reports false.
            confirmedNavigatedObservable.Where(x => x).Subscribe(_ =>
            {
                _targetedContent.CollectElementClick(ContentType.MonetizationRewardsClaim, null);
            });
        }

        /// <summary>
        /// On fault each inner exception is logged and marked handled and IsNavigated stays false;
        /// otherwise the boolean result is copied to IsNavigated. The same task is returned so the
        /// chain keeps the original outcome.
        /// </summary>
        private Task<bool> OnNavigationCompleted(Task<bool> task)
        {
            if (task.IsFaulted)
            {
                task.Exception.Handle(e =>
                {
                    _logger.ErrorFormat("Failed to initialize initial navigation view for rewards. {0}", e);
                    return true;
                });
            }
            else
            {
                IsNavigated = task.Result;
                _logger.Info(task.Result
                    ? "Navigated to initial rewards entry view"
                    : "Did not navigate initial rewards entry view");
            }
            return task;
        }

        private void RegisterEventHandler()
        {
            // Any command-line action other than GotoRewards sets the request flag to false, which
            // closes the list panel through the combined observable; if GetEvent returns null, no
            // handler is attached.
            _eventAggregator.GetEvent<CompositePresentationEvent<CommandLineActionType>>()?.Subscribe(
                action => { OpenListPanelRequested = (action == CommandLineActionType.GotoRewards); });
        }
    }
}
