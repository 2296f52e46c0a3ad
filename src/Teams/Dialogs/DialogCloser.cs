/*
 * Lets a view model close a WPF window through binding. Setting the attached DialogResult value on
 * a Window copies it into Window.DialogResult, which ends a window opened with ShowDialog.
 */
using System.Windows;

namespace Teams.Dialogs
{
    internal static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(DialogCloser),
                new PropertyMetadata(DialogResultChanged));

        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }

        public static bool? GetDialogResult(Window target)
        {
            return (bool?)target.GetValue(DialogResultProperty);
        }

        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a Window reacts. On any other object the value is stored and has no effect.
            if (d is Window window)
                window.DialogResult = e.NewValue as bool?;
        }
    }
}
