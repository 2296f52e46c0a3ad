/*
 * Drives TeamsApi through a real GraphServiceClient against an in-process GraphServer seeded with
 * users, teams, channels and chats. The token provider returns the same token and user id the
 * server is built with, so each request is accepted as "me". Tests cover which teams and chats are
 * listed and in what order, and posting a recording to a channel or chat: the upload with
 * progress, the drive it lands in, member permissions and the message with its attachment. Each
 * instance has its own server and temp folder, removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GraphStandIn;
using Microsoft.Graph;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions.Authentication;
using Teams.Graph;
using Teams.ViewModels;
using Xunit;

namespace Teams.Tests
{
	public sealed class TeamsApiTests : IDisposable
	{
		/// <summary>
		/// Keeps every byte count reported during an upload, in order.
		/// </summary>
		sealed class ProgressRecorder : IProgress<long>
		{
			public readonly List<long> Reports = new List<long>();
			public void Report(long value) => Reports.Add(value);
		}

		/// <summary>
		/// The token and user id match the AuthenticationResult the token provider returns below.
		/// </summary>
		readonly GraphServer _server = new GraphServer("token-1", "me");
		readonly TeamsApi _api;
		readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
		readonly string _recording;

		public TeamsApiTests()
		{
			_server.Users.AddRange(new[]
			{
				new User { Id = "me", DisplayName = "Me" },
				new User { Id = "ann", DisplayName = "Ann" },
				new User { Id = "bob", DisplayName = "Bob" },
			});
			// "me" belongs to t1 and to the archived t2, but not to t3, so only t1 should be
			// listed.
			_server.Teams.AddRange(new[]
			{
				new Team
				{
					Id = "t1", DisplayName = "Design", MemberIds = { "me", "ann" },
					Channels = { new Channel { Id = "c1", DisplayName = "General" }, new Channel { Id = "c2", DisplayName = "Reviews" } },
				},
				new Team { Id = "t2", DisplayName = "Old project", IsArchived = true, MemberIds = { "me" } },
				new Team { Id = "t3", DisplayName = "Others", MemberIds = { "bob" } },
			});
			// Last-message times are relative to now: "recent" (an hour ago) is newer than "older"
			// (two days ago); "hidden" is hidden and "theirs" lacks "me".
			var now = DateTimeOffset.UtcNow;
			_server.Chats.AddRange(new[]
			{
				new Chat { Id = "older", MemberIds = { "me", "ann" }, CreatedDateTime = now.AddDays(-9), LastMessageDateTime = now.AddDays(-2) },
				new Chat { Id = "hidden", MemberIds = { "me", "bob" }, CreatedDateTime = now.AddDays(-8), IsHidden = true },
				new Chat { Id = "recent", Topic = "Launch", MemberIds = { "me", "ann", "bob" }, CreatedDateTime = now.AddDays(-7), LastMessageDateTime = now.AddHours(-1) },
				new Chat { Id = "theirs", MemberIds = { "ann", "bob" }, CreatedDateTime = now },
			});

			// Authenticated the way GraphClientApplication does it, with the token MSAL would return.
			var tokenProvider = new TokenProvider(scopes => Task.FromResult(new AuthenticationResult(
				"token-1", false, "me", DateTimeOffset.MaxValue, DateTimeOffset.MaxValue, null, null, null, scopes, Guid.Empty)), new[] { "User.Read" });
			// Graph's default handler on .NET Framework is WinHTTP, which Mono lacks: the framework's handler stands in.
			var httpClient = GraphClientFactory.Create(finalHandler: new HttpClientHandler());
			_api = new TeamsApi(new GraphServiceClient(httpClient, new BaseBearerTokenAuthenticationProvider(tokenProvider), _server.BaseUrl));

			_recording = Path.Combine(_folder, "Demo take.mp4");
			// Seed 7 makes the 3.5 MB random content the same on every run; the channel test
			// expects at least two progress reports while it uploads.
			var bytes = new byte[3_500_000];
			new Random(7).NextBytes(bytes);
			File.WriteAllBytes(_recording, bytes);
		}

		/// <summary>
		/// Stops the server and deletes the folder holding the recording.
		/// </summary>
		public void Dispose()
		{
			_server.Dispose();
			Directory.Delete(_folder, true);
		}

		[Fact]
		public async Task TeamsLeaveOutArchivedOnes()
		{
			var teams = await _api.GetTeamsAsync();

			// The archived t2 and t3, which "me" has not joined, are both left out.
			Assert.Equal(new[] { "t1:Design" }, teams.Select(team => team.Id + ":" + team.DisplayName));
		}

		[Fact]
		public async Task ChannelsOfATeam()
		{
			var channels = await _api.GetChannelsForTeamAsync("t1");

			Assert.Equal(new[] { "c1:General", "c2:Reviews" }, channels.Select(channel => channel.Id + ":" + channel.DisplayName));
		}

		[Fact]
		public async Task ChatsAreVisibleOnesMostRecentFirstWithUserIds()
		{
			var chats = await _api.GetChatsAsync();

			// "hidden" is dropped, "theirs" is absent because "me" is not a member, and the rest
			// come newest last message first.
			Assert.Equal(new[] { "recent", "older" }, chats.Select(chat => chat.Id));
			Assert.Equal("Launch", chats[0].Topic);
			// The older chat has no topic, so its name is the one other member, Ann.
			Assert.Equal("Ann", TeamsChat.GetChatNameString(chats[1].Topic, chats[1].Members, "me"));
			Assert.Equal(new[] { "me", "ann", "bob" }, chats[0].Members.Select(member => member.Id));
		}

		[Fact]
		public async Task ChannelPostUploadsTheFileWithProgressAndPostsTheMessage()
		{
			var progress = new ProgressRecorder();

			// The text holds <, > and &, which must reach the message HTML-escaped.
			var url = await _api.SendChannelMessageWithFileAsync("t1", "c2", "Take <2> & notes", _recording, new System.Windows.Size(1920, 1080), progress);

			// A channel upload goes into the team's drive, inside the folder named after the
			// channel.
			var uploaded = _server.Drives["drive-t1"].Items.Values.Single(item => item.Name == "Demo take.mp4");
			Assert.Equal("Reviews", _server.Drives["drive-t1"].Items[uploaded.ParentId].Name);
			Assert.Equal(File.ReadAllBytes(_recording), uploaded.Content);
			Assert.True(progress.Reports.Count >= 2);
			// Graph reports the last byte sent, so a finished upload reports its size less one.
			Assert.InRange(progress.Reports.Last(), uploaded.Content.Length - 1, uploaded.Content.Length);
			// Teams[0].Channels[1] is c2, the channel posted to.
			var message = Assert.Single(_server.Teams[0].Channels[1].Messages);
			Assert.Equal(message.WebUrl, url);
			// The escaped text is followed by an attachment tag for the uploaded file.
			Assert.StartsWith("Take &lt;2&gt; &amp; notes<attachment id=", message.Content);
			var attachment = Assert.Single(message.Attachments);
			Assert.Equal("reference", (string)attachment["contentType"]);
			Assert.Equal(uploaded.WebUrl, (string)attachment["contentUrl"]);
			// The attachment id is taken from the drive item's ETag.
			Assert.Contains((string)attachment["id"], uploaded.ETag);
		}

		[Fact]
		public async Task ChatPostUploadsToOwnDriveAndGivesMembersReadAccess()
		{
			var chat = (await _api.GetChatsAsync()).First(c => c.Id == "recent");

			// A default Size stands for unknown dimensions.
			var url = await _api.SendChatMessageWithFileAsync(chat.Id, chat.Members, "Here it is", _recording, default, new ProgressRecorder());

			// A chat upload goes into the sender's own drive, the only item there with content.
			var uploaded = _server.Drives["drive-me"].Items.Values.Single(item => item.Content != null);
			// Read access goes to every other member of the chat, ann and bob, but not to "me".
			Assert.Equal(new[] { "ann", "bob" }, uploaded.Permissions.Keys.OrderBy(id => id));
			Assert.Equal(new[] { "read" }, uploaded.Permissions["ann"]);
			// Chats[2] is "recent", the chat posted to.
			var message = Assert.Single(_server.Chats[2].Messages);
			Assert.Equal(message.WebUrl, url);
			Assert.Equal(uploaded.WebUrl, (string)Assert.Single(message.Attachments)["contentUrl"]);
		}

		[Fact]
		public async Task GraphErrorsSurfaceAsODataError()
		{
			// Posting to a channel id the server does not know must fail with Graph's ODataError,
			// code NotFound, rather than a URL.
			var error = await Assert.ThrowsAsync<ODataError>(() =>
				_api.SendChannelMessageWithFileAsync("t1", "missing", "text", _recording, default, new ProgressRecorder()));

			Assert.Equal("NotFound", error.Error.Code);
		}
	}
}
