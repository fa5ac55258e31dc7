/*
 * Exposes one accept command; TermsDialog takes an instance as its DataContext.
 */
using System.Windows.Input;

namespace GFExperience.Rewards.ViewModels.Dialogs
{
    public interface ITermsDialogViewModel
    {
        ICommand AcceptCommand { get; }
    }
}
