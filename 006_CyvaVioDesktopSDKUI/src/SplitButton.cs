/*
 * Implements a button whose template has a toggle part, PART_DropDown, that opens the button's
 * ContextMenu as a drop-down. The ContextMenu metadata override configures any newly assigned menu
 * to appear just below the button and to uncheck the toggle when it closes. OnApplyTemplate binds
 * the menu's IsOpen one-way to the toggle's IsChecked, so checking the toggle opens the menu.
 * Right-button release is marked handled so that right-clicking does not open the menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace CyvaVio.Desktop.SDK.UI
{
    [TemplatePart(Name = "PART_DropDown", Type = typeof (ToggleButton))]
    public class SplitButton : Button
    {
        static SplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (SplitButton), new FrameworkPropertyMetadata(typeof (SplitButton)));
            // Overriding ContextMenu metadata on this type adds a change callback while keeping
            // the inherited ContextMenu property.
            ContextMenuProperty.OverrideMetadata(typeof (SplitButton), new FrameworkPropertyMetadata(OnContextMenuPropertyChanged));
        }

        private static void OnContextMenuPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var splitButton = (SplitButton) d;
            var contextMenu = (ContextMenu) e.NewValue;

            // Clearing the menu does nothing here, so a menu that is removed keeps the settings
            // and Closed handler it was given.
            if (contextMenu == null)
                return;

            contextMenu.VerticalOffset = 1;
            contextMenu.PlacementTarget = splitButton;
            contextMenu.Placement = PlacementMode.Bottom;
            // StaysOpen false closes the menu on a click outside it, which then raises Closed and
            // unchecks the toggle.
            contextMenu.StaysOpen = false;
            contextMenu.Closed += splitButton.OnContextMenuClosed;
        }

        private void OnContextMenuClosed(object sender, RoutedEventArgs e)
        {
            // Looks the part up again on each close instead of caching it, so it finds the toggle
            // of the template currently applied.
            var toggleButton = (ToggleButton)Template.FindName("PART_DropDown", this);
            toggleButton.IsChecked = false;
        }

        public override void OnApplyTemplate()
        {
            // The binding is made only if a menu is set when the template is applied; a menu
            // assigned later gets placement settings but no IsOpen binding.
            if (ContextMenu != null)
            {
                var toggleButton = (ToggleButton)Template.FindName("PART_DropDown", this);

                var isCheckedBinding = new Binding("IsChecked");
                isCheckedBinding.Source = toggleButton;
                // One-way binding: the toggle opens and closes the menu, and closing the menu from
                // elsewhere is fed back only by OnContextMenuClosed.
                isCheckedBinding.Mode = BindingMode.OneWay;
                ContextMenu.SetBinding(ContextMenu.IsOpenProperty, isCheckedBinding);
            }

            base.OnApplyTemplate();
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // Marked handled before the base call, because a right-button release that is not
            // handled is what makes WPF raise ContextMenuOpening and show the menu.
            e.Handled = true;
            base.OnMouseRightButtonUp(e);
        }
    }
}
