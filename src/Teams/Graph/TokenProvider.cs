/*
 * Adapts a token-returning delegate to Kiota's IAccessTokenProvider so Graph requests get a bearer
 * token. Each call runs the delegate with the scopes given at construction and returns the access
 * token.
 */
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Teams.Graph
{
	sealed class TokenProvider : IAccessTokenProvider
	{
		readonly Func<string[], Task<AuthenticationResult>> _getTokenDelegate;
		readonly string[] _scopes;

		public TokenProvider(Func<string[], Task<AuthenticationResult>> getTokenDelegate, string[] scopes)
		{
			_getTokenDelegate = getTokenDelegate;
			_scopes = scopes;
		}

		public async Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = null, System.Threading.CancellationToken cancellationToken = default)
		{
			// The request uri, extra context and cancellation token are not passed on.
			var authResult = await _getTokenDelegate(_scopes);
			return authResult.AccessToken;
		}

		public AllowedHostsValidator AllowedHostsValidator { get; }
	}
}
