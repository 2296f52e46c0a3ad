using System.Windows;
using System.Windows.Controls;

namespace Teams.Dialogs
{
    /// <summary>
    /// Interaction logic for ShareDialog.xaml
    /// </summary>
    internal partial class ShareDialog : Window
    {
        public ShareDialog()
        {
            // Builds the named XAML controls; they are null before this call.
            this.InitializeComponent();
        }
    }
}
