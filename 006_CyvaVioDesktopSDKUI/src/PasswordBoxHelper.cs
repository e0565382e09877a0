/*
 * Exposes a PasswordBox's SecurePassword as an attached property that supports binding, since
 * PasswordBox itself offers no bindable password property. Setting Attach to true subscribes to
 * PasswordChanged. From then on, each change copies SecurePassword into BindableSecurePassword,
 * which binds two-way by default so the value reaches a bound source. The direction is one way in
 * practice: nothing here writes a bound value back into the PasswordBox.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace CyvaVio.Desktop.SDK.UI
{
    public static class PasswordBoxHelper
    {
        /// <summary>
        /// Registered with only a change callback, so the default is false and handlers exist only
        /// after Attach is set to true.
        /// </summary>
        private static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(PasswordBoxHelper), new FrameworkPropertyMetadata(OnAttachChanged));

        private static readonly DependencyProperty BindableSecurePasswordProperty =
            DependencyProperty.RegisterAttached("BindableSecurePassword", typeof(SecureString), typeof(PasswordBoxHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static bool GetAttach(DependencyObject dObj)
        {
            return (bool)dObj.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject dObj, bool value)
        {
            dObj.SetValue(AttachProperty, value);
        }

        public static SecureString GetBindableSecurePassword(DependencyObject dObj)
        {
            return (SecureString)dObj.GetValue(BindableSecurePasswordProperty);
        }

        public static void SetBindableSecurePassword(DependencyObject dObj, SecureString value)
        {
            dObj.SetValue(BindableSecurePasswordProperty, value);
        }

        private static void OnAttachChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var pb = sender as PasswordBox;

            // Removing the handler first means an attach never subscribes twice, and a change to
            // false leaves the box unsubscribed.
            pb.PasswordChanged -= PasswordChanged;

            if (GetAttach(pb))
            {
                pb.PasswordChanged += PasswordChanged;

                // Pushes an existing password at attach time, but only when it is non-empty. An
                // empty box leaves BindableSecurePassword unchanged until the first edit.
                if (pb.SecurePassword.Length > 0)
                {
                    SetBindableSecurePassword(pb, pb.SecurePassword);
                }
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pb = sender as PasswordBox;
            // Every change, including clearing the box, writes the current SecurePassword to the
            // attached property.
            SetBindableSecurePassword(pb, pb.SecurePassword);
        }
    }
}
