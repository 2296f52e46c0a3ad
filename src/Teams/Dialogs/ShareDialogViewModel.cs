/*
 * Holds the share dialog's state: the signed-in account, the message, the destination kind and the
 * selected team, channel or chat, plus the lists and loading flags that fill the pickers. The
 * constructor wires Share, Cancel and sign-out to RequestCloseDialog with the first, second and
 * third results. The refresh and destination-type commands are not created here, so the owner must
 * assign them. A multi-value converter turns a chat's topic and members into a display name.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using WPFCommonViewModel.Command;
using PluginCommon.UI;
using OutputCommon.UI;
using System.Globalization;
using WPFCommonViewModel;
using System.Windows.Input;
using Teams.ViewModels;
using Teams.Properties;

namespace Teams.Dialogs
{
    /// <summary>
    /// The Share button is enabled only while ReadyToShare is true. Sign out closes the dialog with
    /// PluginDialogResult.ThirdButtonPressed.
    /// </summary>
    internal sealed class ShareDialogViewModel : PluginDialogViewModel
    {
        public ShareDialogViewModel(Action helpButtonAction, Func<System.Threading.Tasks.Task> signOutAction)
        {
            WindowTitle = Resources.ShareWindowTitle;

            HelpButtonCommand = new RelayCommand(helpButtonAction);

            Buttons.Add(new PluginButtonViewModel(Resources.ShareButtonText, isDefaultButton: true,
                command: new RelayCommand(() => RequestCloseDialog(PluginDialogResult.FirstButtonPressed), () => ReadyToShare)));
            Buttons.Add(new PluginButtonViewModel(Resources.CancelButtonText,
                command: new RelayCommand(() => RequestCloseDialog(PluginDialogResult.SecondButtonPressed))));

            // The dialog closes with ThirdButtonPressed only after signOutAction completes. If the
            // action throws, RequestCloseDialog is never reached and the dialog stays open.
            SignOutCommand = new RelayCommand(async () =>
            {
                await signOutAction();
                RequestCloseDialog(PluginDialogResult.ThirdButtonPressed);
            });

        }

        /// <summary>
        /// Fixed dialog layout: content is 368 wide with a 16-unit margin on every side. Buttons
        /// get margins of 10 left and right and 12 top and bottom.
        /// </summary>
        public override double ContentWidth => 368;
        public override Thickness ContentMargin { get; } = new Thickness(16);
        public override Thickness ButtonMargin { get; } = new Thickness(10, 12, 10, 12);

        private string _userPrincipalName;
        public string UserPrincipalName
        {
            get => _userPrincipalName;
            set => SetProperty(ref _userPrincipalName, value);
        }

        private string _userId;
        public string UserId
        {
            get => _userId;
            set => SetProperty(ref _userId, value);
        }

        private string _organizationName;
        public string OrganizationName
        {
            get => _organizationName;
            set => SetProperty(ref _organizationName, value);
        }

        private string _message = "";
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        /// <summary>
        /// A new dialog targets a channel until the owner changes it.
        /// </summary>
        private TeamsDestinationType _teamsDestination = TeamsDestinationType.Channel;
        public TeamsDestinationType TeamsDestination
        {
            get => _teamsDestination;
            set => SetProperty(ref _teamsDestination, value);
        }

        private TeamsTeam _selectedTeam;
        public TeamsTeam SelectedTeam
        {
            get => _selectedTeam;
            set => SetProperty(ref _selectedTeam, value);
        }

        private TeamsChannel _selectedChannel;
        public TeamsChannel SelectedChannel
        {
            get => _selectedChannel;
            set => SetProperty(ref _selectedChannel, value);
        }

        private TeamsChat _selectedChat;
        public TeamsChat SelectedChat
        {
            get => _selectedChat;
            set => SetProperty(ref _selectedChat, value);
        }

        private bool _readyToShare;
        public bool ReadyToShare
        {
            get => _readyToShare;
            set
            {
                if (SetProperty(ref _readyToShare, value))
                {
                    // Runs only when SetProperty reports a change. It asks WPF to re-query
                    // CanExecute so the Share button's enabled state follows this flag.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        private IList<TeamsTeam> _teams;
        public IList<TeamsTeam> Teams
        {
            get => _teams;
            set => SetProperty(ref _teams, value);
        }

        /// <summary>
        /// The loading flags start true, so each list counts as loading until the owner sets its
        /// flag false.
        /// </summary>
        private bool _loadingTeams = true;
        public bool LoadingTeams
        {
            get => _loadingTeams;
            set => SetProperty(ref _loadingTeams, value);
        }

        private IList<TeamsChannel> _channels;
        public IList<TeamsChannel> Channels
        {
            get => _channels;
            set => SetProperty(ref _channels, value);
        }

        private bool _loadingChannels = true;
        public bool LoadingChannels
        {
            get => _loadingChannels;
            set => SetProperty(ref _loadingChannels, value);
        }

        private IList<TeamsChat> _chats;
        public IList<TeamsChat> Chats
        {
            get => _chats;
            set
            {
                // An empty list gets one placeholder chat whose only member shows the
                // no-recent-chats text and has a null Id, so assigning 0 chats leaves Chats.Count
                // at 1. The caller's list is changed in place, so it must accept Add (an array
                // throws). A null value throws on Count.
                if (value.Count == 0)
                {
                    var emptyChat = new TeamsChat();
                    emptyChat.Members.Add(new TeamsChatMember { DisplayName = Resources.NoRecentChatsFound, Id = null });
                    value.Add(emptyChat);
                }
                SetProperty(ref _chats, value);
            }
        }

        private bool _loadingChats = true;
        public bool LoadingChats
        {
            get => _loadingChats;
            set => SetProperty(ref _loadingChats, value);
        }

        /// <summary>
        /// InitialRefreshCommand must be assigned before the content control loads, because
        /// ShareDialogContent executes it without a null check.
        /// </summary>
        public ICommand SignOutCommand { get; set; }
        public ICommand InitialRefreshCommand { get; set; }
        public ICommand RefreshChannelsCommand { get; set; }
        public ICommand ChangeDestinationTypeCommand { get; set; }
    }

    internal sealed class TeamChatToStringConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values in this order: topic, member list, localized group-chat label. The
        /// as-casts turn a wrong type into null. Fewer than three values throws
        /// IndexOutOfRangeException, and naming is left to TeamsChat.GetChatNameString.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string topic = values[0] as string;
            IList<TeamsChatMember> members = values[1] as IList<TeamsChatMember>;
            string localizedGroupChatString = values[2] as string;
            return TeamsChat.GetChatNameString(topic, members, localizedGroupChatString);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The conversion is one-way, since a display name cannot be split back into topic and
            // members.
            throw new NotSupportedException();
        }
    }
}
