using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using OutputCommon;
using OutputCommon.UI;
using WPFCommonViewModel.ViewModel;

namespace PluginCommon.UI
{
    /// <summary>
    /// View model of a plug-in dialog: its title, help command, button row and layout. Commands close the
    /// dialog with a result through <see cref="RequestCloseDialog"/>.
    /// </summary>
    public abstract class PluginDialogViewModel : ViewModelBase, IRequestWindowOperation
    {
        private string _windowTitle;
        public string WindowTitle
        {
            get => _windowTitle;
            set => SetProperty(ref _windowTitle, value);
        }

        /// <summary>
        /// The help button is shown only when this is set.
        /// </summary>
        public ICommand HelpButtonCommand { get; set; }

        public IList<PluginButtonViewModel> Buttons { get; } = new List<PluginButtonViewModel>();

        public virtual double ContentWidth => double.NaN;
        public virtual Thickness ContentMargin { get; } = new Thickness(0);
        public virtual Thickness ButtonMargin { get; } = new Thickness(10);

        public event Action RequestForeground;
        public event Action<PluginDialogResult> RequestClose;

        protected void RequestCloseDialog(PluginDialogResult result)
        {
            RequestClose?.Invoke(result);
        }
    }
}
