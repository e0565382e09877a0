/*
 * Code-behind for a user control whose XAML shows an image and background that can differ between
 * the default, mouse-over and pressed states, along with a tooltip. The control is its own
 * DataContext, so its XAML binds straight to these dependency properties. A click reaches the
 * control through the CommandButtonClicked relay command, which calls ButtonClicked and then
 * OnEventMouseDown, and that raises the EventMouseDown event for subscribers.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using CyvaVio.Desktop.SDK.UI.Tools;
using System.Windows.Input;




namespace CyvaVio.Desktop.SDK.UI
{
    /// <summary>
    /// Logique d'interaction pour ImageButton.xaml
    /// </summary>
    public partial class ImageButton : UserControl
    {
        public ImageButton()
        {
            this.InitializeComponent();

            // The command is assigned before DataContext is set. The property raises no change
            // notification, so XAML bindings to it must see it when the DataContext is first
            // applied.
            this.CommandButtonClicked = new RelayCommand(this.ButtonClicked);

            // Pointing DataContext at the control itself replaces any inherited DataContext.
            // Bindings placed on the ImageButton's own properties in the parent's XAML therefore
            // resolve against the ImageButton, not the parent's data.
            this.DataContext = this;

        }

        #region DependencyProperty

        /// <summary>
        /// None of these registrations passes metadata, so each property defaults to null until it
        /// is set or bound.
        /// </summary>
        public static readonly DependencyProperty DefaultImageProperty =
        DependencyProperty.Register("DefaultImage",
            typeof(ImageSource),
            typeof(ImageButton)
            );

        public static readonly DependencyProperty DefaultBackgroundProperty =
        DependencyProperty.Register("DefaultBackground",
            typeof(SolidColorBrush),
            typeof(ImageButton)
            );

        public static readonly DependencyProperty MouseOverImageProperty =
        DependencyProperty.Register("MouseOverImage",
            typeof(ImageSource),
            typeof(ImageButton)
            );

        public static readonly DependencyProperty MouseOverBackgroundProperty =
        DependencyProperty.Register("MouseOverBackground",
            typeof(SolidColorBrush),
            typeof(ImageButton)
            );


        public static readonly DependencyProperty MousePressedImageProperty =
        DependencyProperty.Register("MousePressedImage",
            typeof(ImageSource),
            typeof(ImageButton)
            );

        public static readonly DependencyProperty ToolTipTextProperty =
        DependencyProperty.Register("ToolTipText",
            typeof(String),
            typeof(ImageButton)
            );

        #endregion

        #region properties

        public ImageSource DefaultImage
        {
            get
            {
                return (ImageSource)GetValue(DefaultImageProperty);
            }

            set
            {
                // SetCurrentValue is used instead of SetValue, so setting the property from code
                // changes its value without replacing a binding or style value already applied to
                // it.
                this.SetCurrentValue(DefaultImageProperty, value);
            }
        }

        public SolidColorBrush DefaultBackground
        {
            get
            {
                return (SolidColorBrush)GetValue(DefaultBackgroundProperty);
            }

            set
            {
                this.SetCurrentValue(DefaultBackgroundProperty, value);
            }
        }

        public ImageSource MouseOverImage
        {
            get
            {
                return (ImageSource)GetValue(MouseOverImageProperty);
            }

            set
            {
                this.SetCurrentValue(MouseOverImageProperty, value);
            }
        }

        public SolidColorBrush MouseOverBackground
        {
            get
            {
                return (SolidColorBrush)GetValue(MouseOverBackgroundProperty);
            }

            set
            {
                this.SetCurrentValue(MouseOverBackgroundProperty, value);
            }
        }

        public ImageSource MousePressedImage
        {
            get
            {
                return (ImageSource)GetValue(MousePressedImageProperty);
            }

            set
            {
                this.SetCurrentValue(MousePressedImageProperty, value);
            }
        }


        public string ToolTipText
        {
            get
            {
                return (string)GetValue(ToolTipTextProperty);
            }

            set
            {
                this.SetCurrentValue(ToolTipTextProperty, value);
            }
        }

        /// <summary>
        /// Plain CLR property with no change notification. Replacing it after construction is not
        /// seen by bindings that already read it.
        /// </summary>
        public System.Windows.Input.ICommand CommandButtonClicked
        {
            get;
            set;
        }

        #endregion

        #region Protected overridable methods

        /// <summary>
        /// Virtual so that subclasses can add work around the event; an override must call the base
        /// method or subscribers are not notified.
        /// </summary>
        protected virtual void OnEventMouseDown()
        {
            // The handler is copied to a local before the null check, so a subscriber that
            // unsubscribes on another thread between the check and the call does not cause a null
            // invocation.
            EventHandler handler = this.EventMouseDown;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }


        }

        #endregion

        #region Events
        public event EventHandler EventMouseDown;

        #endregion

        #region Private methods

        /// <summary>
        /// Runs when the relay command executes, which is how clicks in the XAML reach
        /// EventMouseDown.
        /// </summary>
        private void ButtonClicked()
        {
            this.OnEventMouseDown();
        }

        #endregion
    }
}
