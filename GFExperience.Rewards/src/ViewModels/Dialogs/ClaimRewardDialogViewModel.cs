/*
 * Drives the claim-reward dialog through Rx pipelines built once in the constructor. Activation
 * stores the client address and sets ClaimEntry. An Available entry runs the claim command, which
 * opens a session, signs the GPU id and requests the claim. The returned entry replaces
 * ClaimEntry, and an AlreadyClaim entry yields ClaimedCode through the same ClaimEntry stream.
 * Command failures become either an error message and flag or a logged, analytics-tagged failure.
 * ClaimedCode and the clipboard text together decide whether the copy command is enabled.
 */
#region

using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Flame.Core.Logging;
using GFExperience.Rewards.Models;
using GFExperience.WebService.Response;
using GFExperience.WebService.Rewards;
using NVIDIA.UpdateService.Analytics;
using NVIDIA.UpdateService.Hardware;
using ReactiveUI;
using ReactiveUI.Xaml;
using Touchstone.Infrastructure;
using Touchstone.Infrastructure.Documents;
using Touchstone.Infrastructure.Dialogs;
using Touchstone.Infrastructure.Dialogs.Specialized;
using Touchstone.Infrastructure.Extensions.Tasks;
using Touchstone.Infrastructure.IO;
using Touchstone.Resources;

#endregion

namespace GFExperience.Rewards.ViewModels.Dialogs
{
    /// <summary>
    /// NonShared gives each import its own instance, so ClaimEntry, _clientIp and the reactive
    /// pipelines belong to one dialog only.
    /// </summary>
    [Export(typeof (IClaimRewardDialogViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ClaimRewardDialogViewModel : DocumentViewerViewModel, IClaimRewardDialogViewModel
    {
        #region  --Constructors and Destructor--

        [ImportingConstructor]
        public ClaimRewardDialogViewModel(IFlowDocumentBuilderFactory documentBuilder,
                                          IRewardsRequester requester,
                                          IScheduler contextScheduler,
                                          IClipboardFacade clipboard,
                                          IHardwarePropertyReader hardwareProperty,
                                          IProductVersion productVersion,
                                          WebService.Parameters.SystemInformationParameter system,
                                          ITargetedContent targetedContent,
                                          ILog<DocumentViewerViewModel> logger)
            : base(documentBuilder, contextScheduler, logger)
        {
            _requester = requester;
            _clipboard = clipboard;
            _hardwareProperty = hardwareProperty;
            _targetedContent = targetedContent;
            _logger = logger;
            _clientVersion = productVersion.ClientVersion.ToString();
            _driverVersion = system.DriverVersion;
            // Runs last because the clipboard pipeline subscribes to _clipboard immediately, so
            // every field has to be assigned before this call.
            BindCommandWithBehaviors();
        }

        #endregion

        #region  --Fields--

        private readonly string _clientVersion;
        private readonly IClipboardFacade _clipboard;
        private readonly string _driverVersion;
        private readonly IHardwarePropertyReader _hardwareProperty;
        private readonly ILog<DocumentViewerViewModel> _logger;
        private readonly IRewardsRequester _requester;
        private readonly ITargetedContent _targetedContent;
        private ObservableAsPropertyHelper<string> _claimedCode;
        private IRewardEntry _claimEntry;
        private ObservableAsPropertyHelper<string> _claimErrorMessage;
        private ObservableAsPropertyHelper<bool> _claimFailed;
        private ReactiveAsyncCommand _claimRewardCommand;
        /// <summary>
        /// Set on each activation and read lazily inside the claim request.
        /// </summary>
        private string _clientIp;
        private ReactiveCommand _copyToClipboardCommand;
        private ObservableAsPropertyHelper<bool> _isCodeCopiedToClipboard;
        private ObservableAsPropertyHelper<bool> _isRetrievingCode;

        #endregion

        #region IClaimRewardDialogViewModel Members

        public string ClaimedCode
        {
            get { return _claimedCode.Value; }
        }

        public IRewardEntry ClaimEntry
        {
            get { return _claimEntry; }
            set { this.RaiseAndSetIfChanged(x => x.ClaimEntry, ref _claimEntry, value); }
        }

        public string ClaimErrorMessage
        {
            // Returns empty until the helper exists and while no RewardResponseException has
            // occurred.
            get
            {
                if (_claimErrorMessage != null)
                    return _claimErrorMessage.Value;
                return String.Empty;
            }
        }

        public bool ClaimFailed
        {
            // Once any RewardResponseException arrives this becomes true, and nothing feeds it
            // false afterwards.
            get { return _claimFailed != null && _claimFailed.Value; }
        }

        public ICommand CopyToClipboardCommand
        {
            get { return _copyToClipboardCommand; }
        }

        public bool IsCodeCopiedToClipboard
        {
            get { return _isCodeCopiedToClipboard != null && _isCodeCopiedToClipboard.Value; }
        }

        public bool IsRetrievingCode
        {
            get { return _isRetrievingCode != null && _isRetrievingCode.Value; }
        }

        #endregion

        #region  --Framework Overrides--

        public override Task<Object> OnContentRegionActivated(Object context = null)
        {
            // Any other context, including null, leaves the view model untouched and completes
            // with a null result.
            var activationContext = context as OpenDialogNotification;
            if (activationContext == null)
                return Task.FromResult<Object>(null);

            var content = activationContext.Content as ClaimRewardDialogContext;
            if (content == null)
            {
                _logger.ErrorFormat("Failed to retrieve reward entry to claim code {0}", activationContext.Content);
                return Task.FromResult<Object>(null);
            }

            // Setting ClaimEntry starts the pipeline, so an Available entry fires the claim
            // command right here; _clientIp is assigned first, so that claim sends this
            // activation's address.
            _clientIp = content.ClientIpAddress;
            ClaimEntry = content.RewardEntry;

            return base.OnContentRegionActivated(context);
        }

        #endregion

        #region  --Private/Protected Methods--

        private void BindCommandWithBehaviors()
        {
            _claimRewardCommand = new ReactiveAsyncCommand();
            // EstablishSessionAsync sessions that are null are dropped, so the claim never happens
            // for them. For each session, the nested claim observable from Select is flattened by
            // SelectMany.
            _claimRewardCommand.RegisterAsyncObservable(_ =>
                _requester.EstablishSessionAsync().Where(x => x != null).Select(x =>
                {
                    // The signing payload combines the session's sign mode, public key and nonce
                    // with the client and driver versions captured in the constructor.
                    var payload = new SigningPayload(x.SignMode, x.PublicKey, x.Nonce, _clientVersion, _driverVersion);
                    return _requester.ClaimSingleRewardAsync(x, ClaimEntry, _hardwareProperty.GetSignedGpuId(payload), _clientIp);
                }).SelectMany(x => x)).Subscribe(x =>
                    {
                        // Assigning the result re-enters the ClaimEntry stream built below. If its
                        // persona status is AlreadyClaim, the code flows into ClaimedCode from
                        // there.
                        ClaimEntry = x;
                        DialogResult.DialogResultContext = x;
                        _targetedContent.CollectElementClick(ContentType.ClaimCode, null);
                    });

            // RewardResponseException is handled by the message and flag properties, so only other
            // exceptions reach this handler.
            _claimRewardCommand.ThrownExceptions
                               .Where(x => !(x is RewardResponseException))
                               .Subscribe(HandleUnexpectedClaimFailure);

            var claimExceptions = _claimRewardCommand.ThrownExceptions.Where(x => x is RewardResponseException);
            _claimErrorMessage = claimExceptions.Cast<RewardResponseException>()
                                                .Select(x => x.ErrorMessage)
                                                .ToProperty(this, x => x.ClaimErrorMessage);

            // Every exception here is non-null, so each one maps to true.
            _claimFailed = claimExceptions.Select(x => x != null)
                                          .ToProperty(this, x => x.ClaimFailed);

            // Zip pairs the nth start with the nth completion, and the elapsed time is truncated
            // to whole seconds; for example, a 2.7 s claim reports 2.
            var notifyEstimatedTimeToClaim = _claimRewardCommand.AsyncStartedNotification.Timestamp()
                                                                .Zip(_claimRewardCommand.AsyncCompletedNotification
                                                                                        .Timestamp(),
                                                                     (started, completed) =>
                                                                     completed.Timestamp - started.Timestamp);

            notifyEstimatedTimeToClaim.Subscribe(x =>
                _targetedContent.CollectElementsPresentationInformation(ContentType.ClaimCodeRetrieval, (Int32) x.TotalSeconds, null));

            // The flag is true while at least one claim is running and false once none are.
            _isRetrievingCode = _claimRewardCommand.ItemsInflight.Select(x => x > 0).ToProperty(this, x => x.IsRetrievingCode);
            // ClaimEntry is null at construction, so nothing fires before activation; null
            // assignments are filtered out as well.
            var claimEntry = this.WhenAny(x => x.ClaimEntry, x => x.Value).Where(x => x != null);
            claimEntry.Where(x => x.Persona.Status == PersonaStatus.Available)
                      .InvokeCommand(_claimRewardCommand);

            // A missing product, claimed code or first Code element stops that emission, so
            // ClaimedCode keeps its previous value. Entries with any status other than
            // AlreadyClaim do not change it.
            _claimedCode = claimEntry.Where(x => x.Persona.Status == PersonaStatus.AlreadyClaim)
                                     .Select(x => x.Persona.Products.FirstOrDefault())
                                     .Where(x => x != null)
                                     .Select(x => x.ClaimedCodes.FirstOrDefault())
                                     .Where(x => x != null)
                                     .Select(x => x.Code.FirstOrDefault()).ToProperty(this, x => x.ClaimedCode);

            // ClaimedCode is read inside this pipeline, so _claimedCode has to be built before it.
            // Clipboard changes are ignored while no code is present. A match ignores case, so
            // "ab-12" on the clipboard matches "AB-12". Errors from the clipboard are turned into
            // false.
            _isCodeCopiedToClipboard = _clipboard.WhenAny(x => x.Text, x => x.Value)
                                                 .Where(_ => !String.IsNullOrWhiteSpace(ClaimedCode)).Select(
                                                     t => String.Compare(t, ClaimedCode, StringComparison.InvariantCultureIgnoreCase) == 0)
                                                 .Catch<Boolean, Exception>(x => Observable.Return(false))
                                                 .ToProperty(this, x => x.IsCodeCopiedToClipboard);
            _isCodeCopiedToClipboard.ThrownExceptions.Subscribe(_ => _logger.Error("Failed to access clipboard"));

            // The command is enabled only while a non-blank code exists that the clipboard does
            // not already hold. After it runs, the clipboard change flips IsCodeCopiedToClipboard
            // and disables it again.
            _copyToClipboardCommand = this.WhenAny(x => x.ClaimedCode, x => x.Value)
                                          .Select(x => !String.IsNullOrWhiteSpace(x))
                                          .CombineLatest(this.WhenAny(x => x.IsCodeCopiedToClipboard, x => x.Value)
                                                             .Select(x => !x),
                                                         (isCodeAvail, notYetCopied) => isCodeAvail && notYetCopied)
                                          .ToCommand();
            _copyToClipboardCommand.ThrownExceptions.Subscribe(_ => _logger.Error("Failed to access clipboard"));
            _copyToClipboardCommand.Subscribe(_ => { _clipboard.Text = ClaimedCode; });
        }

        private void HandleUnexpectedClaimFailure(Exception exception)
        {
            HttpWebResponse response = null;
            // An AggregateException is searched for its first WebException; any other exception is
            // used only if it is itself a WebException.
            var webException = exception is AggregateException aggregate ? aggregate.InnerExceptions.OfType<WebException>().FirstOrDefault() : exception as WebException;
            if (webException != null)
                response = webException.Response as HttpWebResponse;
            // A 404 HTTP response is reported to targeted content as ClaimCodeNotFound. Every
            // failure that reaches here is logged, whatever its type.
            if (response != null && response.StatusCode == HttpStatusCode.NotFound)
            {
                 _targetedContent.CollectElementClick(ContentType.ClaimCodeNotFound, null);
            }
            _logger.ErrorFormat("Unexpected failure occured while try to claim rewards, {0}", exception);
        }

        #endregion
    }
}
