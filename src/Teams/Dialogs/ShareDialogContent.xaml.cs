/*
 * Hosts the share dialog's view. The view model becomes the DataContext before InitializeComponent
 * runs, and once the control loads it executes the model's InitialRefreshCommand.
 */
using System.Windows;
using PluginCommon.UI;

namespace Teams.Dialogs
{
    internal partial class ShareDialogContent : PluginDialogContent
    {
        private readonly ShareDialogViewModel _model;

        public ShareDialogContent(ShareDialogViewModel model)
        {
            _model = model;
            DataContext = model;

            InitializeComponent();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _model.InitialRefreshCommand.Execute(null);
        }
    }
}
