/*
 * Defines the two seams of the Teams output. ITeamsApi lists teams, channels and recent chats and
 * posts a message with an uploaded local file to a channel or a chat. ITeamsUIController shows the
 * destination dialog, then uploads a file to the destination held in that dialog's view model.
 */
using System;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using Teams.Dialogs;
using Teams.ViewModels;
using System.Collections.Generic;

namespace Teams
{
    internal interface ITeamsApi
    {
        Task<IList<TeamsTeam>> GetTeamsAsync(CancellationToken cancelToken = default);
        Task<IList<TeamsChannel>> GetChannelsForTeamAsync(string teamId, CancellationToken cancelToken = default);
        Task<IList<TeamsChat>> GetChatsAsync(CancellationToken cancelToken = default);
        /// <summary>
        /// A channel post needs both the team and channel IDs, while a chat post takes the chat ID
        /// plus its member list.
        /// </summary>
        Task<string> SendChannelMessageWithFileAsync(
            string teamId,
            string channelId,
            string messageText,
            string localFilePath,
            Size dimensions,
            IProgress<long> uploadProgress,
            CancellationToken cancelToken = default);
        Task<string> SendChatMessageWithFileAsync(
            string chatId,
            IList<TeamsChatMember> chatMembers,
            string messageText,
            string localFilePath,
            Size dimensions,
            IProgress<long> uploadProgress,
            CancellationToken cancelToken = default);
    }

    interface ITeamsUIController
    {
        // This method prompts the microsoft teams destination dialog
        Task<ShareDialogViewModel> PromptForTeamsDestinationAsync(IntPtr parentWindow);

        /// <summary>
        /// The result argument is the view model from PromptForTeamsDestinationAsync and carries
        /// the chosen destination and message.
        /// </summary>
        Task<OutputResultInfo> UploadFileToDestinationAsync(
            string filePath,
            long fileSize,
            Size fileDimensions,
            IOutputListener listener,
            ShareDialogViewModel result,
            CancellationToken cancelToken = default);

        bool ShowDialog(ShareDialogViewModel viewModel, IntPtr parentWindow);
    }
}
