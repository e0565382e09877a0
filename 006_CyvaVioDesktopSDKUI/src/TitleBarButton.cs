/*
 * Adds two brush dependency properties to a WPF Button, for a hover look and a pressed look. It
 * also points the button at a default style of its own, so the theme, not Button's style, supplies
 * its template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyvaVio.Desktop.SDK.UI
{
    /// <summary>
    /// Title bar button drawn with its Background, which its template swaps for MouseOverBackground
    /// and PressedBackground.
    /// </summary>
    internal class TitleBarButton : Button
    {
        /// <summary>
        /// Both are registered without metadata, so each stays null until a style or a setter
        /// assigns a brush.
        /// </summary>
        public static readonly DependencyProperty MouseOverBackgroundProperty = DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(TitleBarButton));
        public static readonly DependencyProperty PressedBackgroundProperty = DependencyProperty.Register("PressedBackground", typeof(Brush), typeof(TitleBarButton));

        static TitleBarButton()
        {
            // Without this override the control would keep Button's style. The style keyed by this
            // type is looked up in the generic theme dictionary, which AssemblyInfo's ThemeInfo
            // places in this assembly.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleBarButton), new FrameworkPropertyMetadata(typeof(TitleBarButton)));
        }

        public Brush MouseOverBackground
        {
            get { return (Brush)GetValue(MouseOverBackgroundProperty); }
            set { SetValue(MouseOverBackgroundProperty, value); }
        }

        public Brush PressedBackground
        {
            get { return (Brush)GetValue(PressedBackgroundProperty); }
            set { SetValue(PressedBackgroundProperty, value); }
        }
    }
}
