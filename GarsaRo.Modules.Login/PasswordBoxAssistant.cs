/*
 * Lets a PasswordBox's Password take part in data binding, which the control does not offer as a
 * bindable property. Setting the attached BindPassword to true subscribes to the box's
 * PasswordChanged event, so typed text is copied into the attached BoundPassword. Values a binding
 * writes into BoundPassword are written back into the box. A private UpdatingPassword flag marks
 * copies that come from the box, so they are not written straight back into it.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarsaRo.Modules.Login
{
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// Defaults to an empty string. Its change callback pushes values into the box only while
        /// BindPassword is true on the same element.
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        /// <summary>
        /// Defaults to false, which leaves the box alone. Changing it subscribes or unsubscribes
        /// the box's PasswordChanged handler.
        /// </summary>
        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false));

        /// <summary>
        /// Runs for every BoundPassword change, whether it comes from a binding or from
        /// HandlePasswordChanged.
        /// </summary>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            // and when the BindPassword attached property has been set to true
            if (box == null || !GetBindPassword(d))
            {
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            box.PasswordChanged -= HandlePasswordChanged;

            string newPassword = (string)e.NewValue;

            // Skipped when the change came from HandlePasswordChanged, so the text the user just
            // typed is not written back into the box.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = dp as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            if (box == null)
            {
                return;
            }

            // The old and new values decide whether to unsubscribe, subscribe or both, so the box
            // ends with at most one handler from this class.
            bool wasBound = (bool)(e.OldValue);
            bool needToBind = (bool)(e.NewValue);

            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        /// <summary>
        /// Only OnBindPasswordChanged subscribes this handler, and only on PasswordBoxes, so the
        /// sender is a PasswordBox.
        /// </summary>
        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);
            // push the new password into the BoundPassword property
            SetBoundPassword(box, box.Password);
            // Cleared after the copy so that later values from a binding are written into the box
            // again.
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
                dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {   
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }

}
