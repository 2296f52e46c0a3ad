/*
 * Checks that TokenCacheHelper saves MSAL's serialised cache to a file encrypted for the current
 * user, loads it back before access, deletes it on ClearCache, skips writing when nothing changed
 * and skips loading a file it cannot decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Identity.Client;
using Teams.Graph;
using Xunit;

namespace Teams.Tests
{
	public class TokenCacheTests
	{
		/// <summary>
		/// MSAL's cache as the helper sees it: bytes to serialise, and what was handed back.
		/// </summary>
		sealed class Cache : ITokenCacheSerializer
		{
			/// <summary>
			/// Serialized is what the helper writes; Deserialized and Loads show what was handed
			/// back and how often.
			/// </summary>
			public byte[] Serialized;
			public byte[] Deserialized;
			public int Loads;

			public byte[] SerializeMsalV3() => Serialized;
			public void DeserializeMsalV3(byte[] msalV3State, bool shouldClearExistingCache = false)
			{
				Deserialized = msalV3State;
				Loads++;
			}
			public byte[] SerializeAdalV3() => throw new NotSupportedException();
			public void DeserializeAdalV3(byte[] adalV3State) => throw new NotSupportedException();
			public byte[] SerializeMsalV2() => throw new NotSupportedException();
			public void DeserializeMsalV2(byte[] msalV2State) => throw new NotSupportedException();
		}

		/// <summary>
		/// The file is only named, not created, so a missing file is the starting state.
		/// </summary>
		readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "Auth.bin");

		/// <summary>
		/// The changed flag is the cache's has-state-changed value, which decides whether the
		/// helper writes.
		/// </summary>
		static TokenCacheNotificationArgs Args(Cache cache, bool changed) =>
			new TokenCacheNotificationArgs(cache, "client", null, changed, false, null, true, null, CancellationToken.None);

		[Fact]
		public void CacheIsStoredEncryptedReadBackAndCleared()
		{
			var helper = new TokenCacheHelper(_path);
			var tokens = Encoding.UTF8.GetBytes("{\"AccessToken\":{}}");

			helper.AfterAccessNotification(Args(new Cache { Serialized = tokens }, changed: true));
			var stored = File.ReadAllBytes(_path);
			var reader = new Cache();
			helper.BeforeAccessNotification(Args(reader, changed: false));

			// The file must not hold the plain bytes; DPAPI with CurrentUser scope and no entropy
			// must recover them.
			Assert.NotEqual(tokens, stored);
			Assert.Equal(tokens, ProtectedData.Unprotect(stored, null, DataProtectionScope.CurrentUser));
			Assert.Equal(tokens, reader.Deserialized);

			helper.ClearCache();
			// With the file gone, the helper loads null, so Deserialized changes from the earlier
			// tokens to null.
			helper.BeforeAccessNotification(Args(reader, changed: false));
			Assert.False(File.Exists(_path));
			Assert.Null(reader.Deserialized);
		}

		[Fact]
		public void UnchangedCacheIsNotWrittenAndCorruptFileIsSkipped()
		{
			var helper = new TokenCacheHelper(_path);
			// An unchanged cache must leave no file behind.
			helper.AfterAccessNotification(Args(new Cache { Serialized = new byte[] { 1 } }, changed: false));
			Assert.False(File.Exists(_path));

			File.WriteAllBytes(_path, Encoding.UTF8.GetBytes("not encrypted by this user"));
			var reader = new Cache();
			helper.BeforeAccessNotification(Args(reader, changed: false));

			// Bytes that fail decryption are skipped without an exception and nothing is loaded,
			// so Loads stays 0.
			Assert.Equal(0, reader.Loads);
		}
	}
}
