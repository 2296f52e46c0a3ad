/*
 * Implements the plugin's Teams output. Each output reuses one TeamsClientApplication per
 * instance, builds fresh preferences and Graph wrappers, and asks the user for a Teams
 * destination. It then uploads a file there, reporting progress through the listener. Sign-in
 * state and settings live in SettingsDirectory as Auth.bin and TeamSettings.xml. Cancellation and
 * certain sign-in failures end as CancelledResult rather than an error.
 */
using Teams.Dialogs;
using PluginCommon.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace Teams
{
	sealed class TeamsOutput : TechSmithOutput
	{
		const string _prefsFileName = "TeamSettings.xml";
		const string _authFileName = "Auth.bin";

		TeamsClientApplication _teamsClientApplication;
		readonly string _prefsFilePath;
		readonly string _authFilePath;

		public TeamsOutput(TechSmithPlugin plugin, TechSmith.ExtensibilityFramework.IAppContextProvider appContextProvider, string moduleId) : base(plugin, appContextProvider, moduleId)
		{
			_prefsFilePath = System.IO.Path.Combine(SettingsDirectory, _prefsFileName);
			_authFilePath = System.IO.Path.Combine(SettingsDirectory, _authFileName);
		}

		public override bool CanCancel => true;
		public override bool CanReportProgress => true;

		protected override async Task<OutputResultInfo> OutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken)
		{
			try
			{
				// Created on the first output and kept, so the MSAL client and its Graph client
				// persist across later outputs from this instance.
				if (_teamsClientApplication == null)
				{
					_teamsClientApplication = new TeamsClientApplication(_authFilePath, () => PluginContext.GetParentWindowHwnd());
				}

				var prefsManager = new PreferencesManager<Preferences>(_prefsFilePath);
				var teamsApi = new TeamsApi(_teamsClientApplication.GetGraphServiceClient());

				var teamsUI = new TeamsUIController(_teamsClientApplication, teamsApi, PluginContext, prefsManager);
				var shareTarget = await teamsUI.PromptForTeamsDestinationAsync(PluginContext.GetParentWindowHwnd());
				// Only the first file is uploaded; any others are ignored.
				var fileData = files.FirstOrDefault();
				return await teamsUI.UploadFileToDestinationAsync(fileData.FilePath, fileData.FileSize, fileData.Dimensions, listener, shareTarget, cancelToken);
			}
			catch (TaskCanceledException)
			{
				// the user cancelled the upload. we can eat this exception and return cancelled.
			}
			catch (Microsoft.Identity.Client.MsalServiceException ex)
			{
				// MSAL was unable to retrieve a token. We run into this error when the aad application is deleted.
				if (ex.ErrorCode != "access_denied" && !ex.Message.Contains("AADSTS65004"))
				{
					throw;
				}
			}
			return CancelledResult;
		}
	}
}
