/*
 * Code-behind for a user control that loads its XAML in the constructor and exposes
 * DisplayExpirationDate, a boolean dependency property registered with a default of false, so the
 * flag can be bound or styled from XAML.
 */
namespace GFExperience.Rewards.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RewardTitlePanel.xaml
    /// </summary>
    internal partial class RewardTitlePanel : UserControl
    {
        /// <summary>
        /// Identifies the DisplayExpirationDate dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayExpirationDateProperty = 
            DependencyProperty.Register("DisplayExpirationDate", typeof(bool), typeof(RewardTitlePanel), new PropertyMetadata(false));

        public RewardTitlePanel()
        {
            InitializeComponent();
        }

        public bool DisplayExpirationDate
        {
            get { return (bool)GetValue(DisplayExpirationDateProperty); }
            set { SetValue(DisplayExpirationDateProperty, value); }
        }
    }
}
