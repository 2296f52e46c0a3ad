/*
 * Round-trips Preferences through PreferencesManager's XML file and covers reset, an unparsable
 * file and an unwritable path, each against a fresh temp location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PluginCommon.Utils;
using Teams.ViewModels;
using Xunit;

namespace Teams.Tests
{
	public class PreferencesTests
	{
		/// <summary>
		/// The folder is a new GUID and is not created here, so the first test passes only if Write
		/// creates missing folders.
		/// </summary>
		readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "TeamSettings.xml");

		[Fact]
		public void PreferencesAreWrittenAndReadBack()
		{
			var manager = new PreferencesManager<Preferences>(_path);
			manager.Preferences.UserId = "me";
			manager.Preferences.TeamsDestination = TeamsDestinationType.Chat;
			manager.Preferences.SelectedTeam = new TeamsTeam { Id = "t1", DisplayName = "Design" };
			manager.Preferences.SelectedChannel = new TeamsChannel { Id = "c1", DisplayName = "General" };
			manager.Preferences.SelectedChat = new TeamsChat
			{
				Id = "chat1",
				Members = new List<TeamsChatMember> { new TeamsChatMember { Id = "ann", DisplayName = "Ann" } },
			};

			// A second manager on the same path reads from disk, so the asserts below check the
			// file, not the objects still held in memory.
			Assert.True(manager.Write());
			var read = new PreferencesManager<Preferences>(_path).Preferences;

			Assert.Equal("me", read.UserId);
			Assert.Equal(TeamsDestinationType.Chat, read.TeamsDestination);
			Assert.Equal("Design", read.SelectedTeam.DisplayName);
			Assert.Equal("c1", read.SelectedChannel.Id);
			Assert.Equal("Ann", Assert.Single(read.SelectedChat.Members).DisplayName);
		}

		[Fact]
		public void ResetWritesDefaults()
		{
			var manager = new PreferencesManager<Preferences>(_path);
			manager.Preferences.UserPrincipalName = "me@example.com";
			manager.Preferences.TeamsDestination = TeamsDestinationType.Chat;
			manager.Write();

			// Reset must both clear the live Preferences and overwrite the file: the first assert
			// checks memory, the second a fresh read.
			manager.ResetPreferences();
			var read = new PreferencesManager<Preferences>(_path).Preferences;

			Assert.Null(manager.Preferences.UserPrincipalName);
			Assert.Null(read.UserPrincipalName);
			// Channel is the default destination, so the Chat written above must not survive the
			// reset.
			Assert.Equal(TeamsDestinationType.Channel, read.TeamsDestination);
		}

		[Fact]
		public void UnreadableFileGivesDefaultsAndUnwritableOneFalse()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_path));
			// Content that is not XML must give default Preferences rather than an exception.
			File.WriteAllText(_path, "not xml");

			var preferences = new PreferencesManager<Preferences>(_path).Preferences;

			Assert.Null(preferences.UserId);
			Assert.Equal(TeamsDestinationType.Channel, preferences.TeamsDestination);
			// This path treats the settings file as a folder, which cannot be created, so Write
			// must report false instead of throwing.
			Assert.False(new PreferencesManager<Preferences>(Path.Combine(_path, "TeamSettings.xml")).Write());
		}
	}
}
