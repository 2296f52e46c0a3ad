/*
 * Reads the signed-in user's active teams, their channels and the visible chats from Microsoft
 * Graph, and posts a local file as a message to a channel or a chat. Both send paths pick a target
 * folder, upload the file there in slices through an upload session, post an HTML message that
 * references the uploaded item, and return the message's web URL. The target folder is the
 * channel's files folder, or the root of the user's OneDrive for a chat. The chat path also grants
 * the other members read access before posting. Graph calls use the injected client, and the
 * slices use a separate adapter that sends no token.
 */
using Microsoft.Graph;
using Microsoft.Graph.Drives.Item.Items.Item.CreateUploadSession;
using Microsoft.Graph.Drives.Item.Items.Item.Invite;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Http.HttpClientLibrary;
using OutputUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Teams.Graph;
using Teams.ViewModels;

namespace Teams
{
	/// <summary>
	/// ITeamsApi over Microsoft Graph v1.0 for the signed-in user. Graph failures surface as ODataError.
	/// </summary>
	internal sealed class TeamsApi : ITeamsApi
	{
		// Upload slices must be multiples of 320 KiB.
		const int UploadSliceSize = 10 * 320 * 1024;

		readonly GraphServiceClient _graphServiceClient;
		// The upload URL is pre-authenticated, so the slices go without the Graph token, through Graph's
		// middleware over the framework's HTTP handler.
		readonly HttpClientRequestAdapter _uploadAdapter = new HttpClientRequestAdapter(new AnonymousAuthenticationProvider(),
			httpClient: GraphClientFactory.Create(finalHandler: new HttpClientHandler()));

		public TeamsApi(GraphServiceClient graphServiceClient)
		{
			_graphServiceClient = graphServiceClient;
		}

		public async Task<IList<TeamsTeam>> GetTeamsAsync(CancellationToken cancelToken = default)
		{
			// $select limits the response to the three fields used below; a team whose IsArchived
			// is null counts as active.
			var teams = await _graphServiceClient.Me.JoinedTeams.GetAsync(request =>
				request.QueryParameters.Select = new[] { GraphProperties.Id, GraphProperties.DisplayName, GraphProperties.IsArchived }, cancelToken);
			return teams.Value
				.Where(team => team.IsArchived != true)
				.Select(team => new TeamsTeam { Id = team.Id, DisplayName = team.DisplayName })
				.ToList();
		}

		public async Task<IList<TeamsChannel>> GetChannelsForTeamAsync(string teamId, CancellationToken cancelToken = default)
		{
			var channels = await _graphServiceClient.Teams[teamId].Channels.GetAsync(request =>
				request.QueryParameters.Select = new[] { GraphProperties.Id, GraphProperties.DisplayName }, cancelToken);
			return channels.Value
				.Select(channel => new TeamsChannel { Id = channel.Id, DisplayName = channel.DisplayName })
				.ToList();
		}

		/// <summary>
		/// Visible chats, most recent message first. A member's Id is its user id.
		/// </summary>
		public async Task<IList<TeamsChat>> GetChatsAsync(CancellationToken cancelToken = default)
		{
			var chats = await _graphServiceClient.Me.Chats.GetAsync(request =>
			{
				request.QueryParameters.Select = new[] { GraphProperties.Id, GraphProperties.Topic, GraphProperties.CreatedDateTime, GraphProperties.Viewpoint };
				// Members and the last message preview are expanded, so the list can be shown and
				// ordered without one request per chat.
				request.QueryParameters.Expand = new[] { GraphProperties.Members, GraphProperties.LastMessagePreview };
			}, cancelToken);
			// Hidden chats are dropped, and a chat with no message preview sorts by its creation
			// time. A member that is not an Azure AD user gets a null Id, which the chat send path
			// skips.
			return chats.Value
				.Where(chat => chat.Viewpoint?.IsHidden != true)
				.OrderByDescending(chat => chat.LastMessagePreview?.CreatedDateTime ?? chat.CreatedDateTime)
				.Select(chat => new TeamsChat
				{
					Id = chat.Id,
					Topic = chat.Topic,
					Members = (chat.Members ?? new List<ConversationMember>())
						.Select(member => new TeamsChatMember { Id = (member as AadUserConversationMember)?.UserId, DisplayName = member.DisplayName })
						.ToList(),
				})
				.ToList();
		}

		public async Task<string> SendChannelMessageWithFileAsync(string teamId, string channelId, string messageText, string localFilePath,
			Size dimensions, IProgress<long> uploadProgress, CancellationToken cancelToken = default)
		{
			// The files folder supplies both the drive id, from its parent reference, and the
			// folder's item id for the upload.
			var filesFolder = await _graphServiceClient.Teams[teamId].Channels[channelId].FilesFolder.GetAsync(default, cancelToken);
			var uploadedFile = await UploadFileAsync(filesFolder.ParentReference.DriveId, filesFolder.Id, localFilePath, uploadProgress, cancelToken);
			// The message is posted only after the upload returns, so an upload that throws leaves
			// no message.
			var message = await _graphServiceClient.Teams[teamId].Channels[channelId].Messages.PostAsync(
				CreateMessageWithAttachment(messageText, uploadedFile), default, cancelToken);
			return message.WebUrl;
		}

		/// <summary>
		/// The file goes into the signed-in user's OneDrive, and every other chat member may read it.
		/// </summary>
		public async Task<string> SendChatMessageWithFileAsync(string chatId, IList<TeamsChatMember> chatMembers, string messageText, string localFilePath,
			Size dimensions, IProgress<long> uploadProgress, CancellationToken cancelToken = default)
		{
			var drive = await _graphServiceClient.Me.Drive.GetAsync(default, cancelToken);
			// "root" is Graph's alias for the drive's top folder, used here in place of an item
			// id.
			var uploadedFile = await UploadFileAsync(drive.Id, "root", localFilePath, uploadProgress, cancelToken);
			// The signed-in user is left out by comparing with the drive owner's id, and so are
			// members without a user id. For example, a chat of the user and two colleagues yields
			// two recipients.
			var recipients = chatMembers
				.Where(member => member.Id != null && member.Id != drive.Owner?.User?.Id)
				.Select(member => new DriveRecipient { ObjectId = member.Id })
				.ToList();
			// The invite is skipped when nobody remains, for example when every other member lacks
			// a user id.
			if (recipients.Count > 0)
			{
				await _graphServiceClient.Drives[drive.Id].Items[uploadedFile.Id].Invite.PostAsInvitePostResponseAsync(new InvitePostRequestBody
				{
					Recipients = recipients,
					Roles = new List<string> { "read" },
					RequireSignIn = true,
					SendInvitation = false,
				}, default, cancelToken);
			}
			var message = await _graphServiceClient.Chats[chatId].Messages.PostAsync(
				CreateMessageWithAttachment(messageText, uploadedFile), default, cancelToken);
			return message.WebUrl;
		}

		/// <summary>
		/// Uploads the file into a folder through an upload session, reporting the bytes sent so far.
		/// </summary>
		async Task<DriveItem> UploadFileAsync(string driveId, string folderId, string localFilePath, IProgress<long> uploadProgress, CancellationToken cancelToken)
		{
			// The extension is kept from the local path, and GetUploadFileName supplies the rest
			// of the name.
			var uploadName = UtilityMethods.GetUploadFileName(localFilePath) + Path.GetExtension(localFilePath);
			// ItemWithPath names a new child of the folder. With conflictBehavior set to rename,
			// Graph picks another name instead of failing or overwriting when that name is taken.
			var uploadSession = await _graphServiceClient.Drives[driveId].Items[folderId].ItemWithPath(uploadName).CreateUploadSession.PostAsync(
				new CreateUploadSessionPostRequestBody
				{
					Item = new DriveItemUploadableProperties
					{
						AdditionalData = new Dictionary<string, object> { { "@microsoft.graph.conflictBehavior", "rename" } },
					},
				}, default, cancelToken);

			using (var fileStream = File.OpenRead(localFilePath))
			{
				// The stream stays open until UploadAsync finishes. Slices are 3,276,800 bytes, so
				// a 10,000,000-byte file goes up in four slices, and uploadProgress gets the bytes
				// sent after each one.
				var uploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, fileStream, UploadSliceSize, _uploadAdapter);
				var result = await uploadTask.UploadAsync(uploadProgress, cancellationToken: cancelToken);
				return result.ItemResponse;
			}
		}

		/// <summary>
		/// A message with the text and the file as a reference attachment. The attachment id is the GUID in
		/// the file's eTag.
		/// </summary>
		static ChatMessage CreateMessageWithAttachment(string messageText, DriveItem file)
		{
			// An eTag such as "{ABC},1", quotes included, splits on the braces into a leading
			// quote, ABC, and ,1 with a closing quote. Index 1 is therefore the id.
			var attachmentId = file.ETag.Split('{', '}')[1];
			// The text is HTML-encoded so that characters such as < and & show as typed. The
			// attachment tag in the body must carry the same id as the attachment entry.
			return new ChatMessage
			{
				Body = new ItemBody
				{
					ContentType = BodyType.Html,
					Content = WebUtility.HtmlEncode(messageText) + $"<attachment id=\"{attachmentId}\"></attachment>",
				},
				Attachments = new List<ChatMessageAttachment>
				{
					new ChatMessageAttachment { Id = attachmentId, ContentType = "reference", ContentUrl = file.WebUrl, Name = file.Name },
				},
			};
		}
	}
}
