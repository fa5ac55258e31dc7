/*
 * Code-behind for a panel exported under ViewNames.RewardsListPanelView into
 * RewardsListPanelRegion; as a shared part one instance is reused, and MEF sets its DataContext
 * through the imported ViewModel.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Flame.Core;
using GFExperience.Rewards.ViewModels;

namespace GFExperience.Rewards.Views.Panels
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ViewExport(ViewNames.RewardsListPanelView, RegionName = "RewardsListPanelRegion")]
    internal partial class RewardsListPanelView : UserControl
    {
        public RewardsListPanelView()
        {
            InitializeComponent();
        }

        [Import]
        public IRewardsEntryViewModel ViewModel
        {
            // Yields null if DataContext is not an IRewardsEntryViewModel.
            get { return DataContext as IRewardsEntryViewModel; }
            set { DataContext = value; }
        }
    }
}
