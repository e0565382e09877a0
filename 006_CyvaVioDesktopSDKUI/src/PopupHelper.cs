/*
 * Attached properties that position a WPF Popup around its placement target and size matching
 * "bridge" elements in both templates. Setting Placement installs a custom placement callback that
 * offers WPF ranked candidate positions built from the target size, the popup size and the Margin
 * value. Setting BridgeName hooks the popup's Opened and Closed events. On open,
 * UpdatePopupPlacement reads where the popup actually landed relative to the target, then
 * stretches, aligns and shows the named bridge and corner elements so they cover the horizontal
 * overlap. On close, the target's bridge is collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace CyvaVio.Desktop.SDK.UI
{
    internal class PopupHelper : DependencyObject
    {
        /// <summary>
        /// None, the default of the attached property, installs no callback; each other value picks
        /// one list of candidate positions.
        /// </summary>
        [Serializable]
        public enum Placement { None, OverlayTop, OverlayBottom, TopRight, TopLeft, BottomRight, BottomLeft }

        /// <summary>
        /// Only a Popup reacts to this property; the event handlers are attached at the moment the
        /// name is set, whatever the name's value.
        /// </summary>
        public static readonly DependencyProperty BridgeNameProperty = DependencyProperty.RegisterAttached("BridgeName", typeof(string), typeof(PopupHelper), new PropertyMetadata() { PropertyChangedCallback = (obj, e) =>
        {
            var popup = obj as Popup;

            if (popup == null)
            {
                string.Format(System.Globalization.CultureInfo.CurrentCulture, "ERROR - The sender cannot be converted to {0} type.", typeof(Popup).FullName);
                return;
            }

            // Opened fires after WPF has positioned the popup, so its real offset from the target
            // can be measured there; Closed passes false so the target bridge is hidden.
            popup.Opened += (sender, e2) => UpdatePopupPlacement(popup, true);
            popup.Closed += (sender, e2) => UpdatePopupPlacement(popup, false);
        }});

        public static string GetBridgeName(DependencyObject obj)
        {
            return (string)obj.GetValue(BridgeNameProperty);
        }

        [SuppressMessage("Gendarme.Rules.Performance", "AvoidUncalledPrivateCodeRule",
            Justification = "This code is called in the XAML - Setter accessor.")]
        public static void SetBridgeName(DependencyObject obj, string value)
        {
            obj.SetValue(BridgeNameProperty, value);
        }

        /// <summary>
        /// Optional; while it is null no corner elements are looked up and PositionCorner ignores
        /// them.
        /// </summary>
        public static readonly DependencyProperty CornerNameProperty = DependencyProperty.RegisterAttached("CornerName", typeof(string), typeof(PopupHelper));

        public static string GetCornerName(DependencyObject obj)
        {
            return (string)obj.GetValue(CornerNameProperty);
        }

        [SuppressMessage("Gendarme.Rules.Performance", "AvoidUncalledPrivateCodeRule",
            Justification = "This code is called in the XAML - Setter accessor.")]
        public static void SetCornerName(DependencyObject obj, string value)
        {
            obj.SetValue(CornerNameProperty, value);
        }

        /// <summary>
        /// Offsets read by the placement callbacks; each case uses only the sides that matter to
        /// it.
        /// </summary>
        public static readonly DependencyProperty MarginProperty = DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(PopupHelper));

        public static Thickness GetMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(MarginProperty);
        }

        [SuppressMessage("Gendarme.Rules.Performance", "AvoidUncalledPrivateCodeRule",
            Justification = "This code is called in the XAML - Setter accessor.")]
        public static void SetMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(MarginProperty, value);
        }

        /// <summary>
        /// The candidates below are used by WPF only when the popup's own Placement is Custom; WPF
        /// tries them in order and uses the first that fits on screen.
        /// </summary>
        public static readonly DependencyProperty PlacementProperty = DependencyProperty.RegisterAttached("Placement", typeof(Placement), typeof(PopupHelper), new PropertyMetadata() { PropertyChangedCallback = (obj, e) =>
        {
            var popup = obj as Popup;
            if (popup == null)
            {
                string.Format(System.Globalization.CultureInfo.CurrentCulture, "ERROR - The sender cannot be converted to {0} type.", typeof(Popup).FullName);
                return;
            }

            Placement popupPlacement = GetPlacement(popup);
            // The margin is read once here and the lambdas capture this copy, so Margin must
            // already be set when Placement changes; a later Margin change does not move the
            // popup.
            Thickness popupMargin = GetMargin(popup);
            switch (popupPlacement)
            {
                // First candidate aligns the popup's right edge with the target's right edge
                // (shifted by the Left margin) and its bottom with the target's bottom less the
                // Top margin; for a 200x40 target, a 120x100 popup and zero margin that is (80,
                // -60). The fallback keeps x and puts the popup's top at the Bottom margin.
                case Placement.OverlayTop:
                    popup.CustomPopupPlacementCallback += (popupSize, targetSize, offset) =>
                        new[]
                        {
                            new CustomPopupPlacement(new Point(popupMargin.Left + targetSize.Width - popupSize.Width, targetSize.Height - popupSize.Height - popupMargin.Top), PopupPrimaryAxis.None),
                            new CustomPopupPlacement(new Point(popupMargin.Left + targetSize.Width - popupSize.Width, popupMargin.Bottom), PopupPrimaryAxis.None)
                        };
                    break;
                // The same two positions as OverlayTop in reverse order, so the top-aligned
                // overlay is preferred.
                case Placement.OverlayBottom:
                    popup.CustomPopupPlacementCallback += (popupSize, targetSize, offset) =>
                        new[]
                        {
                            new CustomPopupPlacement(new Point(popupMargin.Left + targetSize.Width - popupSize.Width, popupMargin.Bottom), PopupPrimaryAxis.None),
                            new CustomPopupPlacement(new Point(popupMargin.Left + targetSize.Width - popupSize.Width, targetSize.Height - popupSize.Height - popupMargin.Top), PopupPrimaryAxis.None)
                        };
                    break;

                // Prefers the popup below the target with right edges aligned, then above; then
                // left-aligned below, then above. For a 200x40 target, a 120x100 popup, Right 5
                // and Bottom 2, the first candidate is (85, 42).
                case Placement.BottomLeft:
                    popup.CustomPopupPlacementCallback += (popupSize, targetSize, offset) =>
                        new[]
                        {
                            new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width + popupMargin.Right, targetSize.Height + popupMargin.Bottom), PopupPrimaryAxis.None),
                            new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width + popupMargin.Right, -popupSize.Height - popupMargin.Top), PopupPrimaryAxis.None),
                            new CustomPopupPlacement(new Point(popupMargin.Left, targetSize.Height + popupMargin.Bottom), PopupPrimaryAxis.None),
                            new CustomPopupPlacement(new Point(popupMargin.Left, -popupSize.Height - popupMargin.Top), PopupPrimaryAxis.None)
                        };
                    break;

                // Prefers left edges aligned, below then above; then right edges aligned, below
                // then above.
                case Placement.BottomRight:
                        popup.CustomPopupPlacementCallback += (popupSize, targetSize, offset) =>
                            new[]
                            {
                                new CustomPopupPlacement(new Point(popupMargin.Left, targetSize.Height + popupMargin.Bottom), PopupPrimaryAxis.None),
                                new CustomPopupPlacement(new Point(popupMargin.Left, -popupSize.Height - popupMargin.Top), PopupPrimaryAxis.None),
                                new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width + popupMargin.Right, targetSize.Height + popupMargin.Bottom), PopupPrimaryAxis.None),
                                new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width + popupMargin.Right, -popupSize.Height - popupMargin.Top), PopupPrimaryAxis.None)
                            };
                    break;

                // Prefers the popup above the target (y = -popup height - Top) with right edges
                // aligned, then below; then the left-aligned pair in the same vertical order.
                case Placement.TopLeft:
                        popup.CustomPopupPlacementCallback += (popupSize, targetSize, offset) =>
                            new[]
                            {
                                new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width + popupMargin.Right, -popupSize.Height - popupMargin.Top), PopupPrimaryAxis.None),
                                new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width + popupMargin.Right, targetSize.Height + popupMargin.Bottom), PopupPrimaryAxis.None),
                                new CustomPopupPlacement(new Point(popupMargin.Left, -popupSize.Height - popupMargin.Top), PopupPrimaryAxis.None),
                                new CustomPopupPlacement(new Point(popupMargin.Left, targetSize.Height + popupMargin.Bottom), PopupPrimaryAxis.None),
                            };
                        break;

                // Prefers left edges aligned with the popup above the target, then below; then the
                // right-aligned pair.
                case Placement.TopRight:
                    popup.CustomPopupPlacementCallback += (popupSize, targetSize, offset) =>
                        new[]
                        {
                            new CustomPopupPlacement(new Point(popupMargin.Left, -popupSize.Height - popupMargin.Top), PopupPrimaryAxis.None),
                            new CustomPopupPlacement(new Point(popupMargin.Left, targetSize.Height + popupMargin.Bottom), PopupPrimaryAxis.None),
                            new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width + popupMargin.Right, -popupSize.Height - popupMargin.Top), PopupPrimaryAxis.None),
                            new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width + popupMargin.Right, targetSize.Height + popupMargin.Bottom), PopupPrimaryAxis.None)
                        };
                    break;
            }
        } });

        public static Placement GetPlacement(DependencyObject obj)
        {
            return (Placement)obj.GetValue(PlacementProperty);
        }

        [SuppressMessage("Gendarme.Rules.Performance", "AvoidUncalledPrivateCodeRule",
            Justification = "This code is called in the XAML - Setter accessor.")]
        public static void SetPlacement(DependencyObject obj, Placement value)
        {
            obj.SetValue(PlacementProperty, value);
        }

        /// <summary>
        /// Looks up the bridge and corner elements by name in both the popup and the target, then,
        /// when showing, sets their width, alignment and visibility from where the popup child sits
        /// in the target's coordinates. Worked case: target 200 wide, popup child 150 wide at X =
        /// -30 gives an overlap of 120; the target bridge becomes 120 wide and left-aligned with
        /// its corner shown on the right (-30 + 150 = 120 &lt; 199), and the popup bridge 120 wide
        /// and right-aligned with its corner shown on the left (-30 &lt; -1).
        /// </summary>
        private static void UpdatePopupPlacement(Popup popup, bool showBridge)
        {
            string bridgeName = PopupHelper.GetBridgeName(popup);
            string cornerName = PopupHelper.GetCornerName(popup);
            // Without a bridge name nothing is changed.
            if (!string.IsNullOrEmpty(bridgeName))
            {
                // The popup's name scope is searched first; when it has no such element, the names
                // are looked up in the child's template instead, which requires the child to be a
                // Control.
                FrameworkElement popupBridge = (FrameworkElement)popup.FindName(bridgeName);
                FrameworkElement popupCorner;
                if (popupBridge != null)
                {
                    popupCorner = cornerName != null ? (FrameworkElement)popup.FindName(cornerName) : null;
                }
                else
                {
                    var child = (Control)popup.Child;
                    popupBridge = (FrameworkElement)child.Template.FindName(bridgeName, child);
                    popupCorner = cornerName != null ? (FrameworkElement)child.Template.FindName(cornerName, child) : null;
                }
                // The target must be a Control, since its template holds the target-side bridge
                // and corner.
                var target = (Control)popup.PlacementTarget;
                FrameworkElement targetBridge = (FrameworkElement)target.Template.FindName(bridgeName, target);
                FrameworkElement targetCorner = cornerName != null ? (FrameworkElement)target.Template.FindName(cornerName, target) : null;

                // Stays 0 on close, which makes the final step collapse the target bridge.
                double visibleWidth = 0;

                if (showBridge)
                {
                    // Origin of the popup child expressed in the target's coordinates; a negative
                    // Y means the popup sits above the target.
                    var popupPoint = popup.Child.TranslatePoint(new Point(0, 0), popup.PlacementTarget);
                    #pragma warning disable FSX0008 // Do not use AssociatedObject and Target properties
                    var popupSize = new Size(((FrameworkElement)popup.Child).ActualWidth, ((FrameworkElement)popup.Child).ActualHeight);
                    #pragma warning restore FSX0008 // Do not use AssociatedObject and Target properties
                    // Vertical alignment is set before the horizontal branches, which touch only
                    // width and horizontal alignment.
                    MoveBridgeVertically(popupBridge, popupCorner, targetBridge, targetCorner, popupPoint);

                    if (popupPoint.X < 0)
                    {
                        // Overlap when the popup starts left of the target: the part of the popup
                        // width that reaches past the target's left edge, e.g. width 150 at X =
                        // -30 gives 120.
                        visibleWidth = popupSize.Width + popupPoint.X;
                        if (visibleWidth > 0)
                        {
                            // The 1-pixel tolerance treats edges within a pixel of each other as
                            // aligned, and then the corner is hidden.
                            bool isCornerVisible = popupPoint.X + popupSize.Width < target.ActualWidth - 1;
                            if (targetBridge != null)
                            {
                                targetBridge.Width = visibleWidth;
                                targetBridge.HorizontalAlignment = HorizontalAlignment.Left;
                                PositionCorner(targetCorner, HorizontalAlignment.Right, isCornerVisible);
                            }

                            isCornerVisible = popupPoint.X < -1;
                            if (popupBridge != null)
                            {
                                popupBridge.Width = visibleWidth;
                                popupBridge.HorizontalAlignment = HorizontalAlignment.Right;
                                PositionCorner(popupCorner, HorizontalAlignment.Left, isCornerVisible);
                            }
                        }
                    }
                    else
                    {
                        // Overlap when the popup starts at or right of the target's left edge: the
                        // target width left after X, e.g. 200 - 50 = 150.
                        visibleWidth = target.ActualWidth - popupPoint.X;
                        if (visibleWidth > 0)
                        {
                            // The target corner goes on the left only when the popup starts more
                            // than a pixel inside the target.
                            bool isCornerVisible = popupPoint.X > 1;

                            if (targetBridge != null)
                            {
                                targetBridge.Width = visibleWidth;
                                targetBridge.HorizontalAlignment = HorizontalAlignment.Right;
                                PositionCorner(targetCorner, HorizontalAlignment.Left, isCornerVisible);
                            }

                            // The popup corner is shown on the right only when the popup reaches
                            // more than a pixel past the target's right edge.
                            isCornerVisible = popupPoint.X + popupSize.Width > target.ActualWidth + 1;

                            if (popupBridge != null)
                            {
                                popupBridge.Width = visibleWidth;
                                popupBridge.HorizontalAlignment = HorizontalAlignment.Left;
                                PositionCorner(popupCorner, HorizontalAlignment.Right, isCornerVisible);
                            }
                        }
                    }

                    // Collapsed when the popup and target do not overlap horizontally.
                    if (popupBridge != null)
                    {
                        popupBridge.Visibility = visibleWidth > 0 ? Visibility.Visible : Visibility.Collapsed;
                    }
                }

                if (targetBridge != null)
                {
                    // Shown only while opening with a positive overlap; the Closed handler always
                    // lands here with visibleWidth 0.
                    targetBridge.Visibility = showBridge && visibleWidth > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the corner's layout space; a null corner is ignored.
        /// </summary>
        private static void PositionCorner(FrameworkElement cornerElement, HorizontalAlignment cornerAlignment, bool isCornerVisible)
        {
            if (cornerElement != null)
            {
                if (isCornerVisible)
                {
                    cornerElement.HorizontalAlignment = cornerAlignment;
                    cornerElement.Visibility = Visibility.Visible;
                }
                else
                {
                    cornerElement.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Puts the target's bridge and corner on the edge facing the popup and the popup's on the
        /// edge facing the target: popup above (Y &lt; 0) means target top and popup bottom,
        /// otherwise the reverse.
        /// </summary>
        private static void MoveBridgeVertically(FrameworkElement popupBridge, FrameworkElement popupCorner, FrameworkElement targetBridge, FrameworkElement targetCorner, Point popupPoint)
        {
            if (popupPoint.Y < 0)
            {
                if (targetBridge != null)
                {
                    targetBridge.VerticalAlignment = VerticalAlignment.Top;
                }

                if (targetCorner != null)
                {
                    targetCorner.VerticalAlignment = VerticalAlignment.Top;
                }

                if (popupBridge != null)
                {
                    popupBridge.VerticalAlignment = VerticalAlignment.Bottom;
                }

                if (popupCorner != null)
                {
                    popupCorner.VerticalAlignment = VerticalAlignment.Bottom;
                }
            }
            else
            {
                if (targetBridge != null)
                {
                    targetBridge.VerticalAlignment = VerticalAlignment.Bottom;
                }

                if (targetCorner != null)
                {
                    targetCorner.VerticalAlignment = VerticalAlignment.Bottom;
                }

                if (popupBridge != null)
                {
                    popupBridge.VerticalAlignment = VerticalAlignment.Top;
                }

                if (popupCorner != null)
                {
                    popupCorner.VerticalAlignment = VerticalAlignment.Top;
                }
            }
        }
    }
}
