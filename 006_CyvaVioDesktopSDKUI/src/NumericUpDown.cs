/*
 * A WPF spin-box control that keeps a decimal Value between Minimum and Maximum, rounded to
 * DecimalDigits, and shows it in a TextBox taken from its template. The Up and Down keys and two
 * routed commands change Value by Increment. Typed characters are filtered before the box receives
 * them, and each text change that parses is written back into Value. A Value change runs the
 * coerce callback first and then the changed callback, which rewrites the text unless
 * SettingValueFromText shows the change came from the text itself. Coercion is skipped until
 * OnApplyTemplate runs, and OnApplyTemplate then coerces Value once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvaVio.Desktop.SDK.UI
{
    public class NumericUpDown : Control
    {
        // defaults
        private static readonly decimal DefaultMinimum = 0;
        private static readonly decimal DefaultMaximum = 100;
        private static readonly decimal DefaultIncrement = 1;
        private const int DefaultDecimalDigits = 0;
        /// <summary>
        /// Standard .NET numeric format string passed to decimal.ToString with the current culture
        /// whenever the text is rebuilt from Value.
        /// </summary>
        private const string DefaultFormat = "G";
        
        /// <summary>
        /// Two-way by default, so a bound source receives edits made in the box. CoerceValue runs
        /// before OnValueChanged, so the text is rebuilt from a value that is already rounded and
        /// clamped.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown),  new FrameworkPropertyMetadata(0M, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnValueChanged), new CoerceValueCallback(CoerceValue)));
        /// <summary>
        /// Has no callback, so a new step size only takes effect on the next increase or decrease.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(decimal), typeof(NumericUpDown), new FrameworkPropertyMetadata (DefaultIncrement));
        /// <summary>
        /// Minimum and Maximum share one callback, which uses the property name to choose which
        /// routed event to raise.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(decimal), typeof(NumericUpDown), new FrameworkPropertyMetadata(DefaultMaximum,  new PropertyChangedCallback(OnMinMaxChanged)));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(decimal), typeof(NumericUpDown), new FrameworkPropertyMetadata(DefaultMinimum, new PropertyChangedCallback(OnMinMaxChanged)));
        /// <summary>
        /// Prefix and suffix changes only switch the Visibility of the _prefix and _suffix
        /// elements, and an empty string collapses them.
        /// </summary>
        public static readonly DependencyProperty PrefixSymbolProperty = DependencyProperty.Register("PrefixSymbol", typeof(string), typeof(NumericUpDown), new PropertyMetadata(string.Empty, new PropertyChangedCallback(HandlePrefixSymbolChanged)));
        public static readonly DependencyProperty SuffixSymbolProperty = DependencyProperty.Register("SuffixSymbol", typeof(string), typeof(NumericUpDown), new PropertyMetadata(string.Empty, new PropertyChangedCallback(HandleSuffixSymbolChanged)));
        /// <summary>
        /// Has no callback, so changing it does not re-round the current Value. It only affects
        /// later coercions and whether a decimal separator may be typed.
        /// </summary>
        public static readonly DependencyProperty DecimalDigitsProperty = DependencyProperty.Register("DecimalDigits", typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(DefaultDecimalDigits));
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(NumericUpDown), new FrameworkPropertyMetadata(DefaultFormat, new PropertyChangedCallback(OnFormatChanged)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDown));
        public static readonly RoutedEvent MinimumChangedEvent = EventManager.RegisterRoutedEvent("MinimumChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDown));
        public static readonly RoutedEvent MaximumChangedEvent = EventManager.RegisterRoutedEvent("MaximumChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDown));
        public static readonly RoutedEvent FormatChangedEvent = EventManager.RegisterRoutedEvent("FormatChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDown));

        public static readonly RoutedCommand IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(NumericUpDown));
        public static readonly RoutedCommand DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(NumericUpDown));

        /// <summary>
        /// The default style key and the class-wide command and key bindings are set once here, so
        /// every instance handles Increase and Decrease without any setup of its own.
        /// </summary>
        static NumericUpDown()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
            
            CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown), new CommandBinding(IncreaseCommand, OnIncreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(NumericUpDown), new InputBinding(IncreaseCommand, new KeyGesture(Key.Up)));
            CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown), new CommandBinding(DecreaseCommand, OnDecreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(NumericUpDown), new InputBinding(DecreaseCommand, new KeyGesture(Key.Down)));
        }
        
        #region Properties

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal Increment
        {
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public decimal Minimum
        {
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public decimal Maximum
        {
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public string PrefixSymbol
        {
            get { return (string)GetValue(PrefixSymbolProperty); }
            set { SetValue(PrefixSymbolProperty, value); }
        }

        public string SuffixSymbol
        {
            get { return (string)GetValue(SuffixSymbolProperty); }
            set { SetValue(SuffixSymbolProperty, value); }
        }

        public int DecimalDigits
        {
            get { return (int)GetValue(DecimalDigitsProperty); }
            set { SetValue(DecimalDigitsProperty, value); }
        }

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        /// <summary>
        /// True only while the TextChanged handler assigns Value, so OnValueChanged leaves the
        /// user's text alone mid-edit. For example, typed "05" parses to 5 and would otherwise be
        /// replaced at once by "5".
        /// </summary>
        private bool SettingValueFromText { get; set; }
        
        #endregion

        #region Dependency Property Events
        
        /// <summary>
        /// Only raises the routed event. Pulling Value back into range happens in
        /// OnPropertyChanged.
        /// </summary>
        private static void OnMinMaxChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var nud = (NumericUpDown)dobj;

            switch (e.Property.Name)
            {
                case "Minimum":
                    nud.OnMinimumChanged(new RoutedEventArgs(MinimumChangedEvent, nud));
                    break;
                case "Maximum":
                    nud.OnMaximumChanged(new RoutedEventArgs(MaximumChangedEvent, nud));
                    break;
            }
        }
        
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var nud = (NumericUpDown)obj;
            nud.OnValueChanged(new RoutedEventArgs(ValueChangedEvent, nud));
        }

        /// <summary>
        /// Static coerce callback that unboxes the proposed value and hands it to the virtual
        /// instance method, whose result becomes the stored value.
        /// </summary>
        private static object CoerceValue(DependencyObject element, object value)
        {
            var nud = element as NumericUpDown;
            return nud.CoerceValue((decimal)value);
        }

        private static void HandleSuffixSymbolChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var nud = (NumericUpDown)dobj;
            nud.OnSuffixSymbolChanged();
        }

        private static void HandlePrefixSymbolChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            var nud = (NumericUpDown)dobj;
            nud.OnPrefixSymbolChanged();
        }

        private static void OnFormatChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var nud = (NumericUpDown)obj;
            nud.OnFormatChanged(new RoutedEventArgs(FormatChangedEvent, nud));
        }

        #endregion

        #region Routed Events

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public event RoutedEventHandler MinimumChanged
        {
            add { AddHandler(MinimumChangedEvent, value); }
            remove { RemoveHandler(MinimumChangedEvent, value);  }
        }

        public event RoutedEventHandler MaximumChanged
        {
            add { AddHandler(MaximumChangedEvent, value); }
            remove { RemoveHandler(MaximumChangedEvent, value); }
        }

        public event RoutedEventHandler FormatChanged
        {
            add { AddHandler(FormatChangedEvent, value); }
            remove { RemoveHandler(FormatChangedEvent, value); }
        }

        /// <summary>
        /// Rebuilds the text from Value for any change that did not come from typing, then raises
        /// the bubbling ValueChanged event.
        /// </summary>
        protected virtual void OnValueChanged(RoutedEventArgs args)
        {
            if (text != null &&!SettingValueFromText)
            {
                text.Text = Value.ToString(Format, CultureInfo.CurrentCulture);
            }
            RaiseEvent(args);
        }

        protected virtual void OnMinimumChanged(RoutedEventArgs args)
        {
            RaiseEvent(args);
        }

        protected virtual void OnMaximumChanged(RoutedEventArgs args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        /// prefix stays null until OnApplyTemplate finds it, and OnApplyTemplate calls this method
        /// again at that point.
        /// </summary>
        protected virtual void OnPrefixSymbolChanged()
        {
            if (prefix == null)
            {
                return;
            }

            prefix.Visibility = (String.IsNullOrEmpty(PrefixSymbol)) ? Visibility.Collapsed : Visibility.Visible;
        }

        protected virtual void OnSuffixSymbolChanged()
        {
            if (suffix == null)
            {
                return;
            }
            
            suffix.Visibility = (String.IsNullOrEmpty(SuffixSymbol)) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Unlike OnValueChanged, this always rewrites the text, so a new Format is shown at once.
        /// </summary>
        protected virtual void OnFormatChanged(RoutedEventArgs args)
        {
            if (text != null)
            {
                text.Text = Value.ToString(Format, CultureInfo.CurrentCulture);
            }
            RaiseEvent(args);
        }

        #endregion

        /// <summary>
        /// Class-level handler, where sender is the element the command executed on.
        /// </summary>
        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var nud = sender as NumericUpDown;
            if (nud != null)
            {
                nud.OnIncrease();
            }
        }

        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var nud = sender as NumericUpDown;
            if (nud != null)
            {
                nud.OnDecrease();
            }
        }

        /// <summary>
        /// Steps only while below Maximum, and Math.Min caps any overshoot. For example, Value 98
        /// with Increment 5 and Maximum 100 gives 103, which becomes 100.
        /// </summary>
        protected virtual void OnIncrease()
        {
            if (Value < Maximum)
            {
                var newValue = Value + Increment;
                Value = Math.Min(newValue, Maximum);
                text.Text = Value.ToString(Format, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Mirrors OnIncrease. For example, Value 2 with Increment 5 and Minimum 0 gives -3, which
        /// becomes 0.
        /// </summary>
        protected virtual void OnDecrease()
        {
            if (Value > Minimum)
            {
                var newValue = Value - Increment;
                Value = Math.Max(newValue, Minimum);
                text.Text = Value.ToString(Format, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// base.OnPropertyChanged runs the metadata callbacks first, so MinimumChanged or
        /// MaximumChanged is raised before Value is pulled into the new range. For example,
        /// lowering Maximum from 100 to 50 with Value 80 sets Value to 50.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            switch (e.Property.Name)
            {
                case "Minimum" :
                    if (Value < Minimum)
                    {
                        Value = Minimum;
                    }
                    break;
                case "Maximum" :
                    if (Value > Maximum)
                    {
                        Value = Maximum;
                    }
                    break;
            }
        }

        /// <summary>
        /// A single digit always passes. Only the culture's negative sign, group separator and
        /// decimal separator are checked further, and any other text is marked Handled so the
        /// TextBox never receives it.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            if (e.Text.Length == 1 && e.Text[0] >= '0' && e.Text[0] <= '9')
            {
                return;
            }

            var numberFormat = CultureInfo.CurrentCulture.NumberFormat;

            if (e.Text == numberFormat.NegativeSign)
            {
                // The sign is refused when negatives are out of range, when the caret is not at
                // the start, or when the text outside the selection already holds one. For
                // example, "-5" with no selection is refused, while selecting all of "-5" and
                // typing "-" is accepted.
                if (Minimum >= 0 || text.SelectionStart > 0 || text.Text.Remove(text.SelectionStart, text.SelectionLength).Contains(e.Text))
                {
                    e.Handled = true;
                }
            }
            else if (e.Text == numberFormat.NumberGroupSeparator)
            {
                // A group separator is refused at the start, right after a leading minus, and
                // anywhere after the decimal separator.
                if (text.SelectionStart == 0)
                {
                    e.Handled = true;
                }
                if (text.SelectionStart == 1 && text.Text.Substring(0, 1) == numberFormat.NegativeSign)
                {
                    e.Handled = true;
                    return;
                }
                var decimalSeparator = text.Text.IndexOf(numberFormat.NumberDecimalSeparator);
                if (decimalSeparator >= 0 && text.SelectionStart > decimalSeparator)
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (e.Text == numberFormat.NumberDecimalSeparator)
            {
                // Refused when no decimals are allowed or when the text left after removing the
                // selection already has a separator.
                if (DecimalDigits < 1 || text.Text.Remove(text.SelectionStart, text.SelectionLength).Contains(e.Text))
                {
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }
 
        /// <summary>
        /// Up and Down run the commands directly on this control and are marked Handled, so the
        /// TextBox never acts on them.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            switch (e.Key)
            {
                case Key.Up:
                    IncreaseCommand.Execute(null, this);
                    e.Handled = true;
                    break;
                case Key.Down:
                    DecreaseCommand.Execute(null, this);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Before the template is applied, the value passes through unchanged. Clamping therefore
        /// does not use default bounds when Value is set before Minimum or Maximum, and
        /// OnApplyTemplate coerces it later.
        /// </summary>
        protected virtual decimal CoerceValue(decimal newValue)
        {
            if (!isTemplateApplied)
            {
                return newValue;
            }
            
            // decimal.Round rounds half to even. With DecimalDigits 0, 2.5 becomes 2 and 3.5
            // becomes 4. With bounds 0 and 100, 150 then becomes 100.
            newValue = decimal.Round(newValue, DecimalDigits);
            return Math.Max(Minimum, Math.Min(Maximum, newValue));
        }

        /// <summary>
        /// Set once in OnApplyTemplate, and it turns on rounding and clamping in CoerceValue.
        /// </summary>
        private bool isTemplateApplied;
        
        /// <summary>
        /// prefix and suffix are looked up inside the TextBox's own template, not in this control's
        /// template.
        /// </summary>
        private TextBlock prefix;
        private TextBlock suffix;
        private TextBox text;
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The cast throws if the template part named _text is not a TextBox.
            text = (TextBox)GetTemplateChild("_text");

            if (text.Template != null)
            {
                // Forces the TextBox's visual tree to be built so that FindName can locate the
                // prefix and suffix elements.
                text.ApplyTemplate();
                prefix = (TextBlock)text.Template.FindName("_prefix", text);
                suffix = (TextBlock)text.Template.FindName("_suffix", text);
            }

            // Applies the current symbols now that the elements exist, because earlier changes
            // returned early while prefix and suffix were null.
            OnPrefixSymbolChanged();
            OnSuffixSymbolChanged();
            
            // The flag is set before this coercion so that Value is actually rounded and clamped
            // here.
            isTemplateApplied = true;
            Value = CoerceValue(Value);
            text.Text = Value.ToString(Format, CultureInfo.CurrentCulture);
            
            // Text that does not parse under the current culture, such as a lone "-" or an empty
            // box, leaves Value as it was. A parsed value is clamped, but the text is not
            // rewritten, so "150" typed with Maximum 100 stays visible while Value is 100.
            text.TextChanged += (sender, e) =>
            	{
					decimal val;
					if (decimal.TryParse(text.Text, out val))
					{
						SettingValueFromText = true;
						Value = CoerceValue(val);
						SettingValueFromText = false;
					}
            	};
            
            // When focus leaves, the text is replaced with the formatted, coerced value. For
            // example, a leftover "150" becomes "100".
            text.LostFocus += (o, e) =>
            	{
					Value = CoerceValue(Value);
					text.Text = Value.ToString(Format, CultureInfo.CurrentCulture);
            	};
        }
        
        /// <summary>
        /// Call this only after the template has been applied, because text is assigned in
        /// OnApplyTemplate.
        /// </summary>
        public void FocusTextBox()
        {
            text.Focus();
        }
    }
}
