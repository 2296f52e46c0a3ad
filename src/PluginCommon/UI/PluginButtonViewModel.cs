/*
 * Immutable description of one dialog button, holding its caption, default flag and command;
 * PluginDialog turns each one into a WPF Button.
 */
using System.Windows.Input;

namespace PluginCommon.UI
{
    /// <summary>
    /// One button of the dialog's button row.
    /// </summary>
    public sealed class PluginButtonViewModel
    {
        public PluginButtonViewModel(string text, bool isDefaultButton = false, ICommand command = null)
        {
            Text = text;
            IsDefaultButton = isDefaultButton;
            Command = command;
        }

        public string Text { get; }
        public bool IsDefaultButton { get; }
        public ICommand Command { get; }
    }
}
