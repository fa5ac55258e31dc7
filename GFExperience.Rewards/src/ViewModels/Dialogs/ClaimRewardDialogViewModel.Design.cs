/*
 * Gives the claim-reward dialog fixed values so it can be drawn at design time without services.
 * The parameterless constructor passes nulls to the base class. It builds an entry whose persona
 * status is AlreadyClaim, the state in which the live view model shows a claimed code. Every
 * getter returns a constant instead of reacting to anything.
 */
#region

using System;
using System.Reactive.Concurrency;
using System.Windows.Input;
using Flame.Core.Logging;
using GFExperience.Rewards.Models;
using GFExperience.WebService.Response;
using Touchstone.Infrastructure.Documents;
using Touchstone.Infrastructure.Dialogs.Specialized;

#endregion

namespace GFExperience.Rewards.ViewModels.Dialogs
{
    internal sealed class ClaimRewardDialogViewModelDesigner : DocumentViewerViewModel, IClaimRewardDialogViewModel
    {
        #region  --Constructors and Destructor--

        /// <summary>
        /// Passes the services on but assigns no entry, so ClaimEntry stays null when this
        /// constructor is used.
        /// </summary>
        public ClaimRewardDialogViewModelDesigner(IFlowDocumentBuilderFactory documentBuilder,
                                                  IScheduler contextScheduler, ILog<DocumentViewerViewModel> logger)
            : base(documentBuilder, contextScheduler, logger)
        {
        }

        public ClaimRewardDialogViewModelDesigner()
            : base(null, null, null)
        {
            // The persona's Products starts empty (see RewardPersonaDesigner), so this entry
            // carries a status but no product or code data.
            _claimEntry = new RewardEntryDesigner
                               {
                                   Persona = new RewardPersonaDesigner
                                                 {
                                                     Status = PersonaStatus.AlreadyClaim
                                                 }
                               };
        }

        #endregion

        #region  --Fields--

        /// <summary>
        /// Set only by the parameterless constructor and never changed afterwards.
        /// </summary>
        private readonly IRewardEntry _claimEntry;

        #endregion

        #region IClaimRewardDialogViewModel Members

        public string ClaimedCode
        {
            get { return "WRTS-TTNX-D89D-43BD-0FF1-B9C1"; }
        }

        public IRewardEntry ClaimEntry
        {
            get { return _claimEntry; }
        }

        public string ClaimErrorMessage
        {
            get { return String.Empty; }
        }

        public Boolean ClaimFailed
        {
            get { return false; }
        }

        public ICommand CopyToClipboardCommand
        {
            // Null, so a control bound to it gets no command to run.
            get { return null; }
        }

        public Boolean IsCodeCopiedToClipboard
        {
            get { return true; }
        }

        public Boolean IsRetrievingCode
        {
            get { return false; }
        }

        #endregion
    }
}
