/*
 * Code-behind for a panel exported under ViewNames.RewardsListMessagePanelView into
 * RewardsListPanelRegion, the same region as RewardsListPanelView; as a shared part one instance
 * is reused, and MEF sets DataContext through ViewModel.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Flame.Core;
using GFExperience.Rewards.ViewModels;

namespace GFExperience.Rewards.Views.Panels
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ViewExport(ViewNames.RewardsListMessagePanelView, RegionName = "RewardsListPanelRegion")]
    internal partial class RewardsListMessagePanelView : UserControl
    {
        public RewardsListMessagePanelView()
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
