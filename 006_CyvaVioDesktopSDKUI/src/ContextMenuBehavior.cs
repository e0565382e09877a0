/*
 * Attaches to a framework element and lets a bindable IsEnabled flag decide whether that element's
 * context menu may open. While the behavior is attached it listens to ContextMenuOpening and marks
 * the event handled when the flag is false, which stops the menu from opening. Switching the flag
 * to false also closes a menu that is already open. Switching it back to true only lets later
 * openings through.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace CyvaVio.Desktop.SDK.UI
{
    public class ContextMenuBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Defaults to true, so attaching the behavior changes nothing until the flag is set to
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(ContextMenuBehavior), new UIPropertyMetadata(true, PropertyChanged));

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        protected override void OnAttached()
        {
            // Subscribed on attach and removed on detach, so the handler only runs while the
            // behavior is attached to an element.
            AssociatedObject.ContextMenuOpening += FrameworkElementContextMenuOpening;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.ContextMenuOpening -= FrameworkElementContextMenuOpening;
            base.OnDetaching();
        }

        private static void PropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var behavior = dependencyObject as ContextMenuBehavior;

            // Ignores changes made before the behavior is attached, because AssociatedObject is
            // null then and there is no menu to act on.
            if (behavior != null && behavior.AssociatedObject != null && e.NewValue is bool)
            {
                var isEnabled = (bool)e.NewValue;
                var contextMenu = behavior.AssociatedObject.ContextMenu;

                EnableContextMenu(contextMenu, isEnabled);
            }
        }

        private static void EnableContextMenu(ContextMenu contextMenu, bool isEnabled)
        {
            // Only a change to false has an effect here: it closes an open menu. A change to true
            // leaves the menu as it is.
            if (contextMenu != null && !isEnabled)
            {
                contextMenu.IsOpen = false;
            }
        }

        private void FrameworkElementContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (!IsEnabled)
            {
                // Handling ContextMenuOpening cancels the opening, so the menu stays closed while
                // IsEnabled is false.
                e.Handled = true;
            }
        }
    }
}
