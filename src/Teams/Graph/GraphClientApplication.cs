/*
 * Signs a user in to Azure AD through MSAL and hands out a Microsoft Graph client whose requests
 * carry that user's tokens. The constructor builds the public client app from the ClientId and
 * RedirectUri that subclasses supply. It also attaches TokenCacheHelper so tokens persist in a
 * file between runs. SignInAsync tries the cached account silently and falls back to an
 * interactive prompt. The Graph client reuses that same silent path for every request, so Graph
 * calls rely on an account already being in the cache.
 */
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Desktop;
using Microsoft.Kiota.Abstractions.Authentication;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Teams.Graph
{
	public abstract class GraphClientApplication : IGraphClientApplication
	{
		Microsoft.Graph.GraphServiceClient _graphServiceClient;
		readonly IPublicClientApplication _publicClientApp;
		readonly TokenCacheHelper _tokenCacheHelper;

		/// <summary>
		/// Leaves the MSAL client and cache helper null; only the other constructor sets these
		/// private readonly fields, so sign-in, sign-out and Graph calls need it.
		/// </summary>
		protected GraphClientApplication()
		{
		}

		/// <summary>
		/// ClientId and RedirectUri are virtual and read here, inside the base constructor, so
		/// overrides run before any derived constructor body and must not depend on state it sets.
		/// getParentWindowFunc supplies the owner window for interactive prompts.
		/// </summary>
		protected GraphClientApplication(string authStoragePath, Func<IntPtr> getParentWindowFunc)
		{
			_publicClientApp = PublicClientApplicationBuilder.Create(ClientId)
				.WithAuthority(AzureCloudInstance.AzurePublic, AadAuthorityAudience.AzureAdMultipleOrgs)
				.WithWindowsDesktopFeatures(new BrokerOptions(BrokerOptions.OperatingSystems.Windows))
				.WithParentActivityOrWindow(getParentWindowFunc)
				.WithRedirectUri(RedirectUri)
				.Build();

			_tokenCacheHelper = new TokenCacheHelper(authStoragePath);
			_tokenCacheHelper.EnableSerialization(_publicClientApp.UserTokenCache);
		}

		public virtual string ClientId { get; }

		public virtual string RedirectUri { get; }

		public virtual string[] Scopes { get; }

		public string UserPrincipalName { get; private set; }

		public string UserId { get; private set; }

		/// <summary>
		/// A MsalUiRequiredException from the silent attempt means the user must interact, so the
		/// interactive prompt follows. An MsalClientException from that prompt, such as a cancel,
		/// returns false, and any other exception propagates.
		/// </summary>
		public async Task<bool> SignInAsync()
		{
			AuthenticationResult authResult;
			try
			{
				authResult = await SignInSilentlyAsync(Scopes);
			}
			catch (MsalUiRequiredException) //MsalUiRequiredException: AADSTS65001: Either the user or administrator has not consented to use the application with ID
			{
				try
				{
					authResult = await _publicClientApp.AcquireTokenInteractive(Scopes).ExecuteAsync().ConfigureAwait(false);
				}
				catch (MsalClientException) // user cancelled
				{
					return false;
				}
			}

			UserPrincipalName = authResult.Account.Username;
			UserId = authResult.UniqueId;
			return true;
		}

		/// <summary>
		/// With no cached account firstAccount is null and MSAL throws MsalUiRequiredException,
		/// which SignInAsync catches; TokenProvider also calls this method for every Graph request.
		/// </summary>
		async Task<AuthenticationResult> SignInSilentlyAsync(string[] scopes)
		{
			// We don't have logic with multiple accounts yet,
			// so we only support one user signed in at a given time.
			// So we let MSAL figure it out with whichever account is present in cache.
			var accounts = await _publicClientApp.GetAccountsAsync().ConfigureAwait(false);
			var firstAccount = accounts.FirstOrDefault();

			return await _publicClientApp.AcquireTokenSilent(scopes, firstAccount)
						  .ExecuteAsync();
		}

		/// <summary>
		/// When clearCache is true the cache file is deleted before the account is removed from
		/// memory; any exception returns false and leaves UserPrincipalName and UserId as they
		/// were.
		/// </summary>
		public async Task<bool> SignOutAsync(bool clearCache = true)
		{
			try
			{
				if (clearCache)
				{
					_tokenCacheHelper.ClearCache();
				}

				// clear token cache
				var accounts = await _publicClientApp.GetAccountsAsync().ConfigureAwait(false);
				var firstAccount = accounts.FirstOrDefault();
				await _publicClientApp.RemoveAsync(firstAccount).ConfigureAwait(false);

				UserPrincipalName = null;
				UserId = null;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Built on the first call and reused afterwards; Scopes are read only at that moment.
		/// </summary>
		public Microsoft.Graph.GraphServiceClient GetGraphServiceClient()
		{
			if (_graphServiceClient == null)
			{
				var authProvider = new BaseBearerTokenAuthenticationProvider(new TokenProvider(SignInSilentlyAsync, Scopes));
				_graphServiceClient = new Microsoft.Graph.GraphServiceClient(authProvider);
			}
			return _graphServiceClient;
		}

		public async Task<string> GetOrganizationNameAsync(CancellationToken cancelToken = default)
		{
			var graphServiceClient = GetGraphServiceClient();
			var organization = (await graphServiceClient.Organization.GetAsync(default, cancelToken)).Value.First();
			return organization != null ? organization.DisplayName : "";
		}
	}
}
