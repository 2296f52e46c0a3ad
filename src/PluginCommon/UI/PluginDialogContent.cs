using System.Windows.Controls;

namespace PluginCommon.UI
{
    /// <summary>
    /// The content of a plug-in dialog. Its DataContext is the dialog's <see cref="PluginDialogViewModel"/>,
    /// which <see cref="PluginDialog"/> reads for the title, size and buttons.
    /// </summary>
    public class PluginDialogContent : UserControl
    {
    }
}
