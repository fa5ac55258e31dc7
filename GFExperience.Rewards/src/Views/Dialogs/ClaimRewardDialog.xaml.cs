/*
 * Code-behind for the claim reward dialog view, exported under its view name as a new instance per
 * import, with its view model injected into the DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows;

using GFExperience.Rewards.ViewModels.Dialogs;

using Touchstone.Infrastructure.Dialogs.Content;

namespace GFExperience.Rewards.Views.Dialogs
{
    [Export(ViewNames.ClaimRewardDialogView)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal partial class ClaimRewardDialog : DialogContentViewBase
    {
        public ClaimRewardDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The imported view model becomes the DataContext; the getter returns null when the
        /// DataContext holds any other type.
        /// </summary>
        [Import]
        public IClaimRewardDialogViewModel ViewModel
        {
            get { return DataContext as IClaimRewardDialogViewModel; }
            set { DataContext = value; }
        }
    }
}
