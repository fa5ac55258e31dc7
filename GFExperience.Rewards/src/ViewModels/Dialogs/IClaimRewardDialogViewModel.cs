/*
 * Defines the read-only state of the claim-reward dialog: the entry being claimed, code retrieval
 * progress, the claimed code or failure message, and a copy-to-clipboard command.
 */
using System.Windows.Input;
using GFExperience.WebService.Response;

namespace GFExperience.Rewards.ViewModels.Dialogs
{
    public interface IClaimRewardDialogViewModel
    {
        IRewardEntry ClaimEntry { get; }
        bool IsRetrievingCode { get; }
        string ClaimedCode { get; }
        bool ClaimFailed { get; }
        string ClaimErrorMessage { get; }
        bool IsCodeCopiedToClipboard { get; }
        ICommand CopyToClipboardCommand { get; }
    }
}
