using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using OutputCommon.UI;

namespace PluginCommon.UI
{
    /// <summary>
    /// Shows plug-in content in a modal window owned by the host's window.
    /// </summary>
    public static class PluginDialog
    {
        /// <summary>
        /// Shows the content with its view model's title, layout and button row, and waits until the view
        /// model asks to close the window.
        /// </summary>
        /// <returns>the result the view model closed the window with, or DialogClosed when the user closed it</returns>
        public static PluginDialogResult ShowPluginDialog(PluginDialogContent content, IntPtr parentWindow)
        {
            var viewModel = (PluginDialogViewModel)content.DataContext;
            content.Width = viewModel.ContentWidth;
            content.Margin = viewModel.ContentMargin;

            var buttonRow = new DockPanel { Margin = viewModel.ButtonMargin, LastChildFill = false };
            if (viewModel.HelpButtonCommand != null)
            {
                buttonRow.Children.Add(new Button { Content = "?", MinWidth = 24, Command = viewModel.HelpButtonCommand });
            }
            for (var i = viewModel.Buttons.Count - 1; i >= 0; --i)
            {
                var button = viewModel.Buttons[i];
                var control = new Button
                {
                    Content = button.Text,
                    IsDefault = button.IsDefaultButton,
                    Command = button.Command,
                    MinWidth = 80,
                    Margin = new Thickness(8, 0, 0, 0),
                };
                DockPanel.SetDock(control, Dock.Right);
                buttonRow.Children.Add(control);
            }

            var layout = new DockPanel();
            DockPanel.SetDock(buttonRow, Dock.Bottom);
            layout.Children.Add(buttonRow);
            layout.Children.Add(content);

            var window = new Window
            {
                Title = viewModel.WindowTitle,
                Content = layout,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = parentWindow == IntPtr.Zero ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            };
            new WindowInteropHelper(window).Owner = parentWindow;

            var result = PluginDialogResult.DialogClosed;
            Action<PluginDialogResult> close = requested =>
            {
                result = requested;
                window.Close();
            };
            viewModel.RequestClose += close;
            try
            {
                window.ShowDialog();
            }
            finally
            {
                viewModel.RequestClose -= close;
            }
            return result;
        }
    }
}
