using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Flame.Core;
using GFExperience.Rewards.ViewModels;
using Flame.Core.Logging;
using System.Windows.Controls.Primitives;

namespace GFExperience.Rewards.Views
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ViewExport(ViewNames.RewardsEntryView, RegionName = "RewardsEntryPointRegion")]
    internal partial class RewardsEntryView : UserControl
    {
        private const int IndicatorMarginPadding = 2;
        private const int PopupPlacementMargin = 10;
        private readonly ILog<RewardsEntryView> _logger;
        /// <summary>
        /// Fallback placement used whenever the popup or tab control cannot be found or the
        /// calculation throws: the popup sits at the target origin with no axis preference.
        /// </summary>
        private readonly CustomPopupPlacement[] _defaultPopupPlacement = new[] {
            new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.None) };

        [ImportingConstructor]
        public RewardsEntryView(ILog<RewardsEntryView> logger)
        {
            _logger = logger;
            InitializeComponent();
            RewardsEntryListPopup.CustomPopupPlacementCallback = RewardsEntryPopupCustomPlacementCallback;
        }

        [Import]
        public IRewardsEntryViewModel ViewModel
        {
            get { return DataContext as IRewardsEntryViewModel; }
            set { DataContext = value; }
        }
        
        /// <summary>
        /// <para>This method serves as a callback for popups custom placement event. Responsible of calculating left offset
        /// to position popup in place relative to position of anchored element. For the UX guideline the target of the popup is located at very upper-right corner of the
        /// parent Tab control, the width of the popup is greater than anchored element hence requires horizontal offset calculation.</para>
        /// </summary>
        /// <returns>Returns popup custom placements given actual size of the popup, the size of the target element and custom offset.</returns>
        public CustomPopupPlacement[] RewardsEntryPopupCustomPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            // Placement runs inside the popup layout pass, so every failure returns the default
            // placement instead of throwing.
            if (RewardsEntryListPopup == null)
            {
                _logger.Warn("Not able to locate popup element, check if element is initialized correctly");
                return _defaultPopupPlacement;
            }
            
            var parentTabControl = RewardsEntryListPopup.FindParent<TabControl>();
            if (parentTabControl == null)
            {
                _logger.Warn("Not able to locate main tab control element, check if element is initialized correctly");
                return _defaultPopupPlacement;
            }

            try
            {
                // Popup placement sizes arrive in device pixels, while layout values are in
                // device-independent units; the M11 scale converts between them and stays 1.0 when
                // no composition target is available.
                var presentationSource = PresentationSource.FromVisual(this);
                var dpiFactor = 1.0;
                if (presentationSource != null && presentationSource.CompositionTarget != null)
                {
                    dpiFactor = presentationSource.CompositionTarget.TransformToDevice.M11;
                }

                var horizontalOffset = CalculatePopupPlacementHorizontalOffset(parentTabControl, popupSize, dpiFactor);
                // Moves the popup left by the computed offset so its right edge lines up past the
                // tab control edge, and below the target by its height (0 when the height is NaN).
                var targetPoint = new Point
                {
                    X = -horizontalOffset,
                    Y = double.IsNaN(targetSize.Height) ? 0.0 : targetSize.Height,
                };

                // The arrow is moved after the offset is known so it keeps pointing at the entry
                // button even though the popup itself shifted left.
                AdjustPopupIndicatorMargin(horizontalOffset, dpiFactor);
                
                return new[] { new CustomPopupPlacement(targetPoint, PopupPrimaryAxis.Horizontal) };
            }
            catch (Exception e)
            {
                _logger.FatalFormat("Unexpected failure occurred while calculating custom placement location, place into default position. {0}", e);
                return _defaultPopupPlacement;
            }
        }

        private void AdjustPopupIndicatorMargin(double popupHorizontalOffset, double dpiFactor)
        {
            if (ArrowPath != null && !double.IsNaN(ArrowPath.ActualWidth))
            {
                // Converts the device-pixel offset back to layout units before centring the arrow.
                // Example: offset 300 at dpi factor 1.5 with a 12-wide arrow gives 200 + 6 - 2 =
                // 204.
                var horizontalOffset = (popupHorizontalOffset / dpiFactor) + (ArrowPath.ActualWidth / 2) - IndicatorMarginPadding;
                
                var pathArrowMargin = ArrowPath.Margin;
                pathArrowMargin.Left = horizontalOffset;
                ArrowPath.Margin = pathArrowMargin;
                return;
            }

            _logger.Warn("Not able to access path element for popup indicator, check if element is initialized correctly");
        }

        /// <summary>
        /// Calculates horizontal offset of popup positon given the position of anchored element. Method invokes translate method which retrieves
        /// the position coordinates position coordinates.
        /// </summary>
        /// <returns>Returns left-offset of popup location relative to the position of the target location that object position is relative to.</returns>
        private double CalculatePopupPlacementHorizontalOffset(FrameworkElement anchoredElement, Size popupSize, double dpiFactor)
        {
            // The popup origin is measured relative to the tab control, so the distance to the tab
            // control's right edge is ActualWidth minus this X.
            var relativeAnchoredElementPoint = RewardsEntryListPopup.TranslatePoint(new Point(0, 0), anchoredElement);
            if (double.IsNaN(relativeAnchoredElementPoint.X) || double.IsNaN(popupSize.Width) || double.IsNaN(anchoredElement.ActualWidth))
            {
                _logger.Warn("Not able to read position values to calculate horizontal offset of popup");
                return 0;
            }

            // Example at dpi factor 1.0: popup 400 wide, tab control 1000 wide, popup origin at X
            // 900 gives 400 - 100 + 10 = 310.
            var horizontalOffset = popupSize.Width - ((anchoredElement.ActualWidth - relativeAnchoredElementPoint.X) * dpiFactor) + PopupPlacementMargin;
            return horizontalOffset;
        }
    }
}
