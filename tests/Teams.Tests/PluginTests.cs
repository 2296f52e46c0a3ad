/*
 * Loads the Teams plug-in through the SDK's LoadModules with a fake host, then checks the
 * plug-in's name, id and icon, the resource message, and that exactly one TeamsOutput comes back,
 * able to cancel and report progress and using the host's settings directory.
 */
using System;
using System.IO;
using System.Linq;
using TechSmith.ExtensibilityFramework;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using Teams;
using Xunit;

namespace Teams.Tests
{
	public class PluginTests
	{
		/// <summary>
		/// One object plays both the context provider and the plug-in context; its settings folder
		/// is a fresh temp path per instance, so test runs never share settings.
		/// </summary>
		sealed class Host : IAppContextProvider, IPluginContext
		{
			public string SettingsDirectory { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			public IPluginContext PluginContext => this;
			public IntPtr GetParentWindowHwnd() => IntPtr.Zero;
			public string GetServerEnvironment() => "Production";
			public string GetProductName() => "host";
		}

		[Fact]
		public void PluginNamesItselfAndGivesOneTeamsOutput()
		{
			var plugin = new TeamsPlugin();
			var host = new Host();

			var modules = plugin.LoadModules(host, "teams").ToList();

			Assert.Equal("Microsoft Teams", plugin.Name);
			Assert.Equal("{5147F54B-C590-4666-9EC4-DBAF293C9061}", plugin.Id);
			Assert.Equal(16, plugin.PluginIcon.Width);
			Assert.Equal("{0} shared to Microsoft Teams.", Teams.Properties.Resources.DoneMessage);
			var output = Assert.IsType<TeamsOutput>(Assert.Single(modules));
			Assert.True(output.CanCancel);
			Assert.True(output.CanReportProgress);
			// The output reads SettingsDirectory from the provider handed to LoadModules, so this
			// fails if the output keeps its own path.
			Assert.Equal(host.SettingsDirectory, output.SettingsDirectory);
		}
	}
}
