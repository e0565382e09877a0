/*
 * A title-bar button that maximizes its window, or restores it when it is already maximized. It
 * shows which action a click will take by swapping its tooltip and its default, mouse-over and
 * pressed brushes. Once its template is applied, it listens to the window's StateChanged event. As
 * a result, its look follows state changes made by any means, not only its own clicks.
 */
using System.Windows;

namespace CyvaVio.Desktop.SDK.UI
{
    internal class MaximizeButton : TitleBarButton
    {
        static MaximizeButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaximizeButton), new FrameworkPropertyMetadata(typeof(MaximizeButton)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.StateChanged += OnWindowStateChanged;
            }

            // This runs right away so the look matches the window's current state before any
            // change occurs; a button not yet inside a window is left unchanged.
            ToggleMaximizeRestoreButton(window);
        }

        private void OnWindowStateChanged(object sender, System.EventArgs e)
        {
            ToggleMaximizeRestoreButton(sender as Window);
        }

        protected override void OnClick()
        {
            base.OnClick();

            Window window = Window.GetWindow(this);

            if (window == null)
            {
                return;
            }

            // The choice is made from the state at click time, so a maximized window is restored
            // and any other state is maximized.
            if (window.WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(window);
            }
            else
            {
                SystemCommands.MaximizeWindow(window);
            }
        }

        /// <summary>
        /// Any state other than Maximized, including Minimized, shows the maximize look.
        /// </summary>
        public void ToggleMaximizeRestoreButton(Window w)
        {
            if (w == null)
            {
                return;
            }

            if (w.WindowState == WindowState.Maximized)
            {
                ToolTip = UI.Properties.Resources.Restore;
                Background = SpriteHelper.RestoreButtonDefaultBrush;
                MouseOverBackground = SpriteHelper.RestoreButtonMouseOverBrush;
                PressedBackground = SpriteHelper.RestoreButtonPressedBrush;
            }
            else
            {
                ToolTip = UI.Properties.Resources.Maximize;
                Background = SpriteHelper.MaximizeButtonDefaultBrush;
                MouseOverBackground = SpriteHelper.MaximizeButtonMouseOverBrush;
                PressedBackground = SpriteHelper.MaximizeButtonPressedBrush;
            }
        }
    }
}
