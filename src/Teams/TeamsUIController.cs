/*
 * Runs the flow that shares a file to a Teams chat or channel. PromptForTeamsDestinationAsync
 * signs in, checks the stored account against the signed-in one and builds a ShareDialogViewModel
 * from saved preferences. It shows the dialog in a loop that runs again whenever a sign-out inside
 * the dialog sets _signInAndShowDialog. The dialog's commands call the private refresh methods,
 * which load chats, teams and channels through ITeamsApi into the shared _viewModel and turn an
 * MsalUiRequiredException into a sign-out. UploadFileToDestinationAsync takes the confirmed view
 * model, sends the file and maps the outcome or any exception to an OutputResultInfo.
 */
using Teams.Properties;
using Microsoft.Graph.Models.ODataErrors;
using Teams.Dialogs;
using Teams.Graph;
using Teams.ViewModels;
using Microsoft.Identity.Client;
using OutputCommon.UI;
using OutputUtils;
using PluginCommon.UI;
using PluginCommon.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using WPFCommonViewModel.Command;

namespace Teams
{
  internal class TeamsUIController : ITeamsUIController
  {
    private readonly IGraphClientApplication _teamsClientApplication;
    private readonly IPreferencesManager<Preferences> _preferencesManager;
    private readonly ITeamsApi _teamsApi;
    private readonly IPluginContext _pluginContext;
    /// <summary>
    /// Replaced on each pass of the prompt loop. The dialog commands and refresh methods read and
    /// change whichever model is current, so they must only run after it is built.
    /// </summary>
    private ShareDialogViewModel _viewModel;
    /// <summary>
    /// Shared by the prompt loop and SignOutAsync. The loop clears it at the start of each pass,
    /// and a sign-out sets it again so the loop signs in and shows a fresh dialog instead of
    /// returning.
    /// </summary>
    private bool _signInAndShowDialog = true;

    public TeamsUIController(
      IGraphClientApplication teamsClientApplication,
      ITeamsApi teamsApi,
      IPluginContext pluginContext,
      IPreferencesManager<Preferences> preferencesManager)
    {
      _teamsClientApplication = teamsClientApplication;
      _teamsApi = teamsApi;
      _preferencesManager = preferencesManager;
      _pluginContext = pluginContext;
    }

    /// <summary>
    /// Returns the confirmed view model. Returns null when sign-in fails, because the flag is
    /// already false and the loop ends, or when the dialog is cancelled without a sign-out.
    /// </summary>
    public async Task<ShareDialogViewModel> PromptForTeamsDestinationAsync(IntPtr parentWindow = default)
    {
      _signInAndShowDialog = true;
      while (_signInAndShowDialog)
      {
        _signInAndShowDialog = false;
        var preferences = _preferencesManager.Preferences;
        // If we are signed into Teams and UserPrincipalName does not match the preferences
        // SignOut, clear preferences and SignIn again.
        if (_teamsClientApplication.UserPrincipalName != null &&
            preferences.UserPrincipalName != _teamsClientApplication.UserPrincipalName)
        {
          await _teamsClientApplication.SignOutAsync(false);
          preferences.UserPrincipalName = null;
          preferences.UserId = null;
          preferences.OrganizationName = null;
        }

        if (await _teamsClientApplication.SignInAsync())
        {
          // Identity is recorded when none is stored, or when the account that signed in is not the
          // stored one (the check above is skipped when nobody was signed in); the organization
          // name is then fetched again for that account.
          if (preferences.UserId == null || preferences.UserPrincipalName != _teamsClientApplication.UserPrincipalName)
          {
            preferences.UserPrincipalName = _teamsClientApplication.UserPrincipalName;
            preferences.UserId = _teamsClientApplication.UserId;
            preferences.OrganizationName = null;
          }
          preferences.OrganizationName = preferences.OrganizationName ??
                                      await _teamsClientApplication.GetOrganizationNameAsync();
          // Written before the dialog opens, so the signed-in identity and organization are kept
          // even if the user cancels.
          _preferencesManager.Write();

          // The commands are bound to private methods that change this same model while the dialog
          // is open.
          _viewModel = new ShareDialogViewModel(Help, SignOutAsync)
          {
            UserPrincipalName = preferences.UserPrincipalName,
            UserId = preferences.UserId,
            OrganizationName = preferences.OrganizationName,
            TeamsDestination = preferences.TeamsDestination,
            SelectedTeam = preferences.SelectedTeam,
            SelectedChannel = preferences.SelectedChannel,
            SelectedChat = preferences.SelectedChat,
            InitialRefreshCommand = new RelayCommand(async () => await InitialRefreshAsync()),
            RefreshChannelsCommand = new RelayCommand(async () => await RefreshChannelsAsync()),
            ChangeDestinationTypeCommand = new RelayCommand<TeamsDestinationType>(
              async destinationType => await ChangeDestinationTypeAsync(destinationType)),
          };
          // On confirmation only the destination choices are copied back, because the identity
          // fields were saved above.
          if (ShowDialog(_viewModel, parentWindow))
          {
            preferences.TeamsDestination = _viewModel.TeamsDestination;
            preferences.SelectedTeam = _viewModel.SelectedTeam;
            preferences.SelectedChannel = _viewModel.SelectedChannel;
            preferences.SelectedChat = _viewModel.SelectedChat;
            _preferencesManager.Write();
            return _viewModel;
          }

          // A sign-out from inside the dialog set the flag through SignOutAsync, so the loop signs
          // in again instead of breaking.
          if (!_signInAndShowDialog)
          {
            // The dialog was cancelled without signing out.
            break;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Only the first button counts as confirmation, so any other result, including closing the
    /// dialog, is treated as a cancel.
    /// </summary>
    public virtual bool ShowDialog(ShareDialogViewModel viewModel, IntPtr parentWindow)
    {
      var shareContent = new ShareDialogContent(viewModel);
      return PluginDialog.ShowPluginDialog(shareContent, parentWindow) == PluginDialogResult.FirstButtonPressed;
    }

    public async Task<OutputResultInfo> UploadFileToDestinationAsync(string filePath, long fileSize, Size fileDimensions, IOutputListener listener, ShareDialogViewModel result, CancellationToken cancelToken = default(CancellationToken))
    {
      try
      {
        // A null result or a failed sign-in skips the send and falls through to the bare error
        // result at the end.
        if (result != null && await _teamsClientApplication.SignInAsync())
        {
          var progress = new Progress<long>(uploadBytes =>
          {
            // For example, 2,500,000 of 10,000,000 bytes gives 25. Both progress reports in this
            // method pass 0 as the second argument.
            var progressPercent = (int)((double)uploadBytes / fileSize * 100);
            listener.ReportOutputProgress(progressPercent, 0);
          });

          // If the destination type matches neither case, nothing is sent and both values stay
          // empty.
          var url = string.Empty;
          var destinationName = string.Empty;
          switch (result.TeamsDestination)
          {
            case TeamsDestinationType.Chat:
              {
                // The chat is named by its topic, or else by the other members' names with the
                // user's own id filtered out.
                destinationName = TeamsChat.GetChatNameString(result.SelectedChat.Topic, result.SelectedChat.Members, result.UserId);
                url = await _teamsApi.SendChatMessageWithFileAsync(result.SelectedChat.Id, result.SelectedChat.Members, result.Message,
                                                                  filePath, fileDimensions, progress, cancelToken);
                break;
              }

            case TeamsDestinationType.Channel:
              {
                destinationName = result.SelectedChannel.DisplayName;
                url = await _teamsApi.SendChannelMessageWithFileAsync(result.SelectedTeam.Id, result.SelectedChannel.Id,
                                                      result.Message, filePath, fileDimensions, progress, cancelToken);
                break;
              }
          }

          // Reports completion explicitly, whatever the upload callbacks last reported.
          listener.ReportOutputProgress(100, 0);
          return new OutputResultInfo()
          {
            Result = OutputResult.Success,
            Message = CultureInfo.InvariantCulture.CIFormat(Resources.DoneMessage, destinationName),
            OpenOutputDestinationAction = () => System.Diagnostics.Process.Start(
                                                    new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true }),
            ClipboardData = url,
            OutputLocations = new List<string> { url },
          };
        }
      }
      catch (TaskCanceledException)
      {
        // Cancellation through cancelToken is reported as Cancelled rather than as an error.
        return new OutputResultInfo() { Result = OutputResult.Cancelled };
      }
      catch (ODataError ex)
      {
        // Graph errors show the code, message and stack trace, separated by blank lines. The
        // null-conditional access keeps a missing error body from throwing.
        return new OutputResultInfo()
        {
          Result = OutputResult.Error,
          Message = CultureInfo.InvariantCulture.CIFormat(Resources.Error, "\n\n" + ex.Error?.Code +
                                                                                                  "\n\n" + ex.Error?.Message +
                                                                                                  "\n\n" + ex.StackTrace)
        };
      }
      catch (Exception ex)
      {
        return new OutputResultInfo()
        {
          Result = OutputResult.Error,
          Message = CultureInfo.InvariantCulture.CIFormat(Resources.Error, ex.Message + "\n\n" + ex.StackTrace)
        };
      }

      // Reached only when the result is null or sign-in returns false.
      return new OutputResultInfo()
      {
        Result = OutputResult.Error
      };
    }

    private async Task InitialRefreshAsync()
    {
      // Loads the list for whichever destination type came from preferences when the dialog
      // opened.
      await ChangeDestinationTypeAsync(_viewModel.TeamsDestination);
    }

    private async Task RefreshChannelsAsync()
    {
      // Captured before the list is cleared, so the earlier channel stays selected if its id
      // appears in the reloaded list.
      var existingSelectedChannel = _viewModel.SelectedChannel;
      try
      {
        if (_viewModel.SelectedTeam != null)
        {
          // Clearing first means that a permission failure leaves Channels null, and ReadyToShare
          // ends false.
          _viewModel.Channels = null;
          try
          {
            _viewModel.ReadyToShare = false;
            _viewModel.LoadingChannels = true;
            var channels = await _teamsApi.GetChannelsForTeamAsync(_viewModel.SelectedTeam.Id);
            _viewModel.Channels = channels;
            // If the saved channel's id is among the new channels, that channel stays selected.
            // Otherwise the first channel is chosen, or null for an empty or null list.
            _viewModel.SelectedChannel = existingSelectedChannel != null && channels != null && channels.Any(x => x.Id == existingSelectedChannel.Id) ? existingSelectedChannel : _viewModel.Channels?.FirstOrDefault();
          }
          catch (ODataError)
          {
            // User does not have permissions to this team, but maybe another team is still available.
            // In this case, don't show this error to the user.
          }
        }
      }
      catch (MsalUiRequiredException)
      {
        // Returns without resetting LoadingChannels or ReadyToShare. The sign-out resets
        // preferences and sets the loop flag.
        await SignOutAsync();
        return;
      }

      // Sharing is possible only with a loaded channel list and a selected channel. With no
      // selected team, Channels keeps whatever it held before.
      _viewModel.ReadyToShare = _viewModel.Channels != null && _viewModel.SelectedChannel != null;
      _viewModel.LoadingChannels = false;
    }

    private async Task SignOutAsync()
    {
      // Clears the token cache, unlike the account-mismatch path in the prompt loop, which passes
      // false.
      await _teamsClientApplication.SignOutAsync(clearCache: true);
      _preferencesManager.ResetPreferences();
      _signInAndShowDialog = true;
    }

    /// <summary>
    /// Each list loads once per dialog. A non-null Chats or Teams is kept, so switching back and
    /// forth only re-evaluates readiness and does not call the API again.
    /// </summary>
    private async Task ChangeDestinationTypeAsync(TeamsDestinationType destinationType)
    {
      try
      {
        _viewModel.TeamsDestination = destinationType;
        switch (destinationType)
        {
          case TeamsDestinationType.Chat:
            {
              if (_viewModel.Chats == null)
              {
                var existingSelectedChat = _viewModel.SelectedChat;
                try
                {
                  _viewModel.ReadyToShare = false;
                  // The selection is cleared while loading and restored afterwards by matching
                  // ids.
                  _viewModel.SelectedChat = null;
                  _viewModel.LoadingChats = true;
                  _viewModel.Chats = await _teamsApi.GetChatsAsync();
                }
                catch (ODataError)
                {
                  // If user does not have permissions to this chat.
                  // In this case, don't show this error to the user.
                }
                _viewModel.LoadingChats = false;
                _viewModel.SelectedChat = existingSelectedChat != null && _viewModel.Chats != null && _viewModel.Chats.Any(x => x.Id == existingSelectedChat.Id) ? existingSelectedChat : _viewModel.Chats?.FirstOrDefault();
              }
              // Also requires the first chat in the list to have an id.
              _viewModel.ReadyToShare = _viewModel.Chats != null && _viewModel.SelectedChat != null && _viewModel.Chats[0].Id != null;
              break;
            }

          // Any value other than Chat is handled as a channel destination.
          case TeamsDestinationType.Channel:
          default:
            {
              if (_viewModel.Teams == null)
              {
                var existingSelectedTeam = _viewModel.SelectedTeam;
                try
                {
                  _viewModel.ReadyToShare = false;
                  _viewModel.LoadingTeams = true;
                  _viewModel.Teams = await _teamsApi.GetTeamsAsync();
                  // Only the team is chosen here, and channels are not fetched by this method.
                  _viewModel.SelectedTeam = existingSelectedTeam != null && _viewModel.Teams != null && _viewModel.Teams.Any(x => x.Id == existingSelectedTeam.Id) ? existingSelectedTeam : _viewModel.Teams?.FirstOrDefault();
                }
                catch (ODataError)
                {
                  // User must not be part of a team. We still want to display all other
                  // dialog information so the user can still upload to chats.
                }
                catch (Exception ex) when (!(ex is MsalUiRequiredException))
                {
                  // Unhandled exception when user is not part of any groups at all. A sign-in that
                  // needs the user again goes on to the sign-out below.
                }
                _viewModel.LoadingTeams = false;
              }

              if (_viewModel.SelectedTeam == null)
              {
                // If the teamlist length is 0 then loadingchannels is being stuck as true
                // so set it to false.
                _viewModel.LoadingChannels = false;
              }
              _viewModel.ReadyToShare = _viewModel.Channels != null && _viewModel.SelectedChannel != null;
              break;
            }
        }
      }
      catch (MsalUiRequiredException)
      {
        // Any MsalUiRequiredException from the steps above ends in a full sign-out with the cache
        // and preferences cleared.
        await SignOutAsync();
      }
    }

    private void Help()
    {
      var productVersion = System.Windows.Forms.Application.ProductVersion;

      // The help address comes from RedirectBuilder, using the server environment, a fixed help
      // key, the product name and the running application's version. It is opened through the
      // shell.
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
        RedirectBuilder.GetRedirectUrl(
          Server.FromString(_pluginContext.GetServerEnvironment()),
            "HELP_TEAMS",
            _pluginContext.GetProductName(),
            productVersion)) { UseShellExecute = true });
    }
  }
}
