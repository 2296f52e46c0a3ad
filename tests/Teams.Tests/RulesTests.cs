/*
 * Checks small rules behind the Teams UI and upload: chat naming, Id-only equality of teams,
 * channels and chats, change notification, help-link building, upload file names, and
 * WebRequestRetryer's handling of failures, cancellation and other exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using OutputUtils;
using PluginCommon.Utils;
using Teams.ViewModels;
using Xunit;

namespace Teams.Tests
{
	public class RulesTests
	{
		[Fact]
		public void ChatNameIsTopicElseOtherMembersNames()
		{
			var members = new List<TeamsChatMember>
			{
				new TeamsChatMember { Id = "ann", DisplayName = "Ann" },
				new TeamsChatMember { Id = "me", DisplayName = "Me" },
				new TeamsChatMember { Id = "bob", DisplayName = "Bob" },
			};

			// A non-empty topic wins; otherwise the other members' names are joined with ", ", so
			// "me" is left out of "Ann, Bob".
			Assert.Equal("Launch", TeamsChat.GetChatNameString("Launch", members, "me"));
			Assert.Equal("Ann, Bob", TeamsChat.GetChatNameString(null, members, "me"));
			// An empty topic counts as missing, and a chat with only the current user falls back
			// to that user's own name.
			Assert.Equal("Me", TeamsChat.GetChatNameString("", new List<TeamsChatMember> { members[1] }, "me"));
			// Null members with no topic give an empty string rather than throwing.
			Assert.Equal("", TeamsChat.GetChatNameString(null, null, "me"));
		}

		[Fact]
		public void TeamsChannelsAndChatsWithOneIdAreOneInHashedCollections()
		{
			// Equality and hashing use Id alone, so a differing DisplayName or Topic still
			// collapses to one entry; distinct Ids stay two.
			Assert.Single(new HashSet<TeamsTeam> { new TeamsTeam { Id = "t1" }, new TeamsTeam { Id = "t1", DisplayName = "Sales" } });
			Assert.Single(new HashSet<TeamsChannel> { new TeamsChannel { Id = "c1" }, new TeamsChannel { Id = "c1" } });
			Assert.Single(new HashSet<TeamsChat> { new TeamsChat { Id = "x1" }, new TeamsChat { Id = "x1", Topic = "Launch" } });
			Assert.Equal(2, new HashSet<TeamsChat> { new TeamsChat { Id = "x1" }, new TeamsChat { Id = "x2" } }.Count);
		}

		[Fact]
		public void PropertyChangedOnlyWhenTheValueChanges()
		{
			var chat = new TeamsChat();
			var changes = new List<string>();
			chat.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

			// Assigning the same list raises nothing; only the new list counts, giving exactly one
			// "Members" change.
			chat.Members = chat.Members;
			chat.Members = new List<TeamsChatMember>();

			Assert.Equal(new[] { "Members" }, changes);
		}

		[Fact]
		public void HelpLinkFollowsTheServerEnvironment()
		{
			var staging = RedirectBuilder.GetRedirectUrl(Server.FromString("staging"), "HELP_TEAMS", "Screen Recorder", "23.1.0");
			// An unrecognised server name falls back to Production's redirect base.
			var unknown = RedirectBuilder.GetRedirectUrl(Server.FromString("elsewhere"), "HELP_TEAMS", "p", "1");

			Assert.StartsWith(Server.Staging.RedirectBase, staging);
			// The query ends with target, product and version, with the space in the product name
			// escaped as %20.
			Assert.EndsWith("target=HELP_TEAMS&product=Screen%20Recorder&ver=23.1.0", staging);
			Assert.StartsWith(Server.Production.RedirectBase, unknown);
		}

		[Fact]
		public void UploadNameIsTimeStampForGuidNamesAndFileNameOtherwise()
		{
			var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			var guidFile = Path.Combine(folder, Guid.NewGuid() + ".mp4");
			File.WriteAllText(guidFile, "x");

			// A file named by a GUID gets a time stamp shaped like 2023-05-01_14-30-00 instead of
			// its name.
			Assert.Matches(new Regex(@"^\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}$"), UtilityMethods.GetUploadFileName(guidFile));
			// The stamp's date comes from the file's creation time.
			Assert.StartsWith(new FileInfo(guidFile).CreationTime.ToString("yyyy-MM-dd"), UtilityMethods.GetUploadFileName(guidFile));
			// Any other file gives its name without the extension.
			Assert.Equal("Demo take 2", UtilityMethods.GetUploadFileName(Path.Combine(folder, "Demo take 2.mp4")));
		}

		[Fact]
		public async Task RetryerRetriesAFailedRequest()
		{
			var calls = 0;
			var response = new HttpResponseMessage();

			// The first call throws HttpRequestException and the second returns the response, so
			// one retry yields it after two calls.
			var result = await WebRequestRetryer.DoRequestAsync(() =>
				++calls == 1 ? throw new HttpRequestException("down") : Task.FromResult(response), CancellationToken.None);

			Assert.Same(response, result);
			Assert.Equal(2, calls);
		}

		[Fact]
		public async Task RetryerGivesNullWhenCancelled()
		{
			var calls = 0;
			var cancelled = new CancellationTokenSource();
			cancelled.Cancel();

			// With the token already cancelled, a TaskCanceledException gives null after a single
			// call, with no retry.
			var result = await WebRequestRetryer.DoRequestAsync(() =>
			{
				++calls;
				throw new TaskCanceledException();
			}, cancelled.Token);

			Assert.Null(result);
			Assert.Equal(1, calls);
		}

		[Fact]
		public async Task RetryerLetsOtherExceptionsEscapeWithoutRetrying()
		{
			var calls = 0;

			// An exception outside the handled kinds escapes on the first call without retrying.
			await Assert.ThrowsAsync<InvalidOperationException>(() => WebRequestRetryer.DoRequestAsync(() =>
			{
				++calls;
				throw new InvalidOperationException("bad request body");
			}, CancellationToken.None));

			Assert.Equal(1, calls);
		}
	}
}
