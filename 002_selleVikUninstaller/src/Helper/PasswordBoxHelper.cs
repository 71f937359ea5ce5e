/*
 * Lets a PasswordBox's Password take part in WPF data binding through the attached BoundPassword
 * property. A change from the binding is written into the box, and typing in the box writes back
 * into BoundPassword. The private IsUpdating flag marks a write that started in the box, so
 * OnBoundPasswordChanged does not push that same value back into it.
 */
using System.Windows;
using System.Windows.Controls;

namespace selleVik.Uninstaller.Helper
{
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty BoundPasswordProperty = DependencyProperty.RegisterAttached(
            "BoundPassword",
            typeof(string),
            typeof(PasswordBoxHelper),
            new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged));
        private static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxHelper));

        public static string GetBoundPassword(DependencyObject obj)
        {
            return (string)obj.GetValue(BoundPasswordProperty);
        }

        public static void SetBoundPassword(DependencyObject obj, string value)
        {
            obj.SetValue(BoundPasswordProperty, value);
        }

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PasswordBox passwordBox)
            {
                // Removing and then re-adding the handler leaves exactly one PasswordChanged
                // subscription however often this runs. It also keeps the Password assignment
                // below from raising OnPasswordChanged. The handler is attached only here, so a
                // box starts syncing back only after BoundPassword first changes from its
                // empty-string default.
                passwordBox.PasswordChanged -= OnPasswordChanged;
                if (!GetIsUpdating(passwordBox))
                {
                    passwordBox.Password = (string)e.NewValue;
                }
                passwordBox.PasswordChanged += OnPasswordChanged;
            }
        }

        private static bool GetIsUpdating(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject obj, bool value)
        {
            obj.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            SetIsUpdating(passwordBox, true);
            SetBoundPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
}
