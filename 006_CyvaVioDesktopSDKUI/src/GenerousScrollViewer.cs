/*
 * A scroll viewer that gives up wheel input it cannot use, so the event keeps bubbling to outer
 * scrollable hosts when its vertical scroll bar is not shown or its content already sits at the
 * edge being scrolled towards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvaVio.Desktop.SDK.UI
{
    public class GenerousScrollViewer : ScrollViewer
    {
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            var scrollVisible = ComputedVerticalScrollBarVisibility != Visibility.Hidden && ComputedVerticalScrollBarVisibility != Visibility.Collapsed;

            if (!scrollVisible || !CanScroll(e))
            {
                // Skipping the base call and leaving Handled false lets the wheel event continue
                // to ancestors.
                e.Handled = false;
                return;
            }

            base.OnMouseWheel(e);
        }

        private bool CanScroll(MouseWheelEventArgs e)
        {
            // A positive delta is a wheel turn away from the user, which scrolls up and so needs
            // an offset above 0; for example, at offset 0 a delta of 120 is passed on.
            if (e.Delta > 0)
            {
                return VerticalOffset > 0;
            }

            return VerticalOffset < ScrollableHeight;
        }
    }
}
