/*
 * Persists MSAL's user token cache in one file encrypted with Windows DPAPI. Before each cache
 * access, the file is decrypted and merged into memory. After an access that changed the cache,
 * the whole cache is serialized, encrypted and written back. A blank path turns every operation
 * into a no-op, and FileLock keeps this instance's reads and writes from overlapping.
 */
using Microsoft.Identity.Client;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Teams.Graph
{
	sealed class TokenCacheHelper
	{
		readonly object FileLock = new object();

		string _cacheFilePath;

		public TokenCacheHelper(string cacheFilePath)
		{
			SetCachePath(cacheFilePath);
		}

		public void SetCachePath(string cachePath)
		{
			_cacheFilePath = cachePath;
		}

		public void ClearCache()
		{
			if (!VerifyCacheFilePath())
			{
				return;
			}

			try
			{
				File.Delete(_cacheFilePath);
			}
			catch (Exception)
			{
			}
		}

		public void BeforeAccessNotification(TokenCacheNotificationArgs args)
		{
			if (!VerifyCacheFilePath())
			{
				return;
			}

			lock (FileLock)
			{
				try
				{
					// CurrentUser scope lets only the same Windows user decrypt the file; if
					// decryption fails, nothing is loaded and the in-memory cache stays as it was.
					args.TokenCache.DeserializeMsalV3(File.Exists(_cacheFilePath) ? ProtectedData.Unprotect(File.ReadAllBytes(_cacheFilePath), null, DataProtectionScope.CurrentUser) : null, shouldClearExistingCache: false);
				}
				catch (CryptographicException) { }
			}
		}

		public void AfterAccessNotification(TokenCacheNotificationArgs args)
		{
			if (!VerifyCacheFilePath())
			{
				return;
			}

			// if the access operation resulted in a cache update
			if (args.HasStateChanged)
			{
				lock (FileLock)
				{
					File.WriteAllBytes(_cacheFilePath, ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
				}
			}
		}

		bool VerifyCacheFilePath()
		{
			if (string.IsNullOrWhiteSpace(_cacheFilePath))
			{
				return false;
			}

			return true;
		}

		internal void EnableSerialization(ITokenCache tokenCache)
		{
			tokenCache.SetBeforeAccess(BeforeAccessNotification);
			tokenCache.SetAfterAccess(AfterAccessNotification);
		}
	}
}
