/*
 * Code-behind for the terms dialog content, exported under ViewNames.TermsDialogView as a
 * non-shared part, so each import creates a new instance, with its view model imported into
 * DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Touchstone.Infrastructure.Dialogs.Content;
using GFExperience.Rewards.ViewModels.Dialogs;

namespace GFExperience.Rewards.Views.Dialogs
{
    [Export(ViewNames.TermsDialogView)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal partial class TermsDialog : DialogContentViewBase
    {
        public TermsDialog()
        {
            InitializeComponent();
        }

        [Import]
        public ITermsDialogViewModel ViewModel
        {
            // Returns null when DataContext holds anything other than an ITermsDialogViewModel.
            get { return DataContext as ITermsDialogViewModel; }
            set { DataContext = value; }
        }
    }
}
