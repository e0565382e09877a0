/*
 * Provides an attached Active flag that makes a TextBox select all of its text when it gets
 * keyboard focus or on a triple left click. The change callback adds both handlers when the flag
 * becomes true and removes them when it becomes false. Setting the flag on any other element type
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvaVio.Desktop.SDK.UI
{
    public class ExtendedTextBox : DependencyObject
    {
        /// <summary>
        /// Defaults to false, so no handlers are added until Active is set to true.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached(
            "Active",
            typeof(bool),
            typeof(ExtendedTextBox),
            new PropertyMetadata(false, ActivePropertyChanged));

        private static void ActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox)
            {
                TextBox textbox = d as TextBox;
                // Handlers are added only on a change to true. The callback runs only when the
                // value actually changes, so setting true twice does not add them twice.
                if (e.NewValue as bool? == true)
                {
                    textbox.GotKeyboardFocus += OnKeyboardFocusSelectText;
                    textbox.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
                }
                else
                {
                    textbox.GotKeyboardFocus -= OnKeyboardFocusSelectText;
                    textbox.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
                }
            }
        }

        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reacts only on the third click of a sequence. Single and double clicks keep the
            // TextBox's normal caret and word-selection behavior.
            if (e.ClickCount == 3)
            {
                var tb = (TextBox)sender;
                tb.SelectAll();
            }
        }

        private static void OnKeyboardFocusSelectText(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Takes the TextBox from OriginalSource rather than sender, and does nothing if the
            // focused element is not a TextBox.
            var textBox = (e.OriginalSource as TextBox);
            if (textBox != null) textBox.SelectAll();
        }

        /// <summary>
        /// These attributes only limit where designers offer the property to TextBox elements.
        /// GetActive and SetActive themselves accept any DependencyObject.
        /// </summary>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static bool GetActive(DependencyObject @object)
        {
            return (bool)@object.GetValue(ActiveProperty);
        }

        public static void SetActive(DependencyObject @object, bool value)
        {
            @object.SetValue(ActiveProperty, value);
        }
    }
}
