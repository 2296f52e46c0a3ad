using System.Windows;

namespace Teams.Dialogs
{
    // In the context of a TextBox (e.g. email address input), these properties coupled with a Control.IsEnabled trigger will display placeholder text within
    // the TextBox that is removed upon typing or display when the TextBox is empty. It's surprising that WPF doesn't ship with something like this!
    internal class PlaceholderAttachedProperties
    {
        /// <summary>
        /// AffectsRender redraws the element whenever this changes, so template triggers can show
        /// or hide the placeholder. It defaults to false, and nothing here sets it; a binding or
        /// trigger must.
        /// </summary>
        public static readonly DependencyProperty PlaceholderVisibleProperty =
            DependencyProperty.RegisterAttached("PlaceholderVisible", typeof(bool), typeof(PlaceholderAttachedProperties), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to an empty string, so a TextBox with no PlaceholderText set shows no hint text
        /// even while PlaceholderVisible is true.
        /// </summary>
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.RegisterAttached("PlaceholderText", typeof(string), typeof(PlaceholderAttachedProperties), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        public static bool GetPlaceholderVisible(DependencyObject d)
        {
            return (bool)d.GetValue(PlaceholderVisibleProperty);
        }

        public static void SetPlaceholderVisible(DependencyObject d, bool value)
        {
            d.SetValue(PlaceholderVisibleProperty, value);
        }

        public static string GetPlaceholderText(DependencyObject d)
        {
            return (string)d.GetValue(PlaceholderTextProperty);
        }

        public static void SetPlaceholderText(DependencyObject d, string value)
        {
            d.SetValue(PlaceholderTextProperty, value);
        }
    }
}
