/*
 * A title-bar button that minimizes the window containing it. Its tooltip and brushes are set once
 * in the constructor, since it has no second state to switch to.
 */
using System.Windows;

namespace CyvaVio.Desktop.SDK.UI
{
    internal class MinimizeButton : TitleBarButton
    {
        static MinimizeButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MinimizeButton), new FrameworkPropertyMetadata(typeof(MinimizeButton)));
        }
        
        public MinimizeButton()
        {
            ToolTip = UI.Properties.Resources.Minimize;
            Background = SpriteHelper.MinimizeButtonDefaultBrush;
            MouseOverBackground = SpriteHelper.MinimizeButtonMouseOverBrush;
            PressedBackground = SpriteHelper.MinimizeButtonPressedBrush;
        }

        protected override void OnClick()
        {
            base.OnClick();

            // The containing window is found at click time.
            SystemCommands.MinimizeWindow(Window.GetWindow(this));
        }
    }
}
