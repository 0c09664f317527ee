/*
 * Tests that ClientApplication signs in silently from a token cache written either into the test
 * registry key, with or without a password, or into a temporary file, and that SignOut removes
 * that cache. Each test instance gets its own TeamsRegistryKey and a unique cache file path, and
 * Dispose removes both. TryGetSilentToken and SignOut finish after they return, so the tests poll
 * their effects with TeamsRegistryKey.WaitUntil instead of asserting at once.
 */
using System;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using Microsoft.Win32;
using Solvivia.SiliconCore.TeamsIntegration.Models;
using Xunit;

namespace DrataFen.Tests
{
    /// <summary>
    /// Sign-in from the token cache that ClientApplication keeps in the registry (DPAPI, optional
    /// password as entropy) or in a file, and sign-out.
    /// </summary>
    [Collection("Teams")]
    public class TeamsSignInTests : IDisposable
    {
        private readonly TeamsRegistryKey key = new TeamsRegistryKey();
        /// <summary>
        /// The GUID makes the file name unique, so test instances never read each other's cache.
        /// </summary>
        private readonly string cacheFile = Path.Combine(Path.GetTempPath(), "DrataFen.Tests.Teams." + Guid.NewGuid().ToString("N") + ".bin");

        public void Dispose()
        {
            key.Dispose();
            // File.Delete does not throw when the file is missing, which is the case for registry
            // tests and after a file SignOut.
            File.Delete(cacheFile);
        }

        private static SecureString Secure(string text)
        {
            // A null text stands for "no password" and is passed on as null, not as an empty
            // SecureString.
            if (text == null)
            {
                return null;
            }
            var secure = new SecureString();
            foreach (var c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        /// <summary>
        /// The cache is written and read with the same password, so the returned application can
        /// always decrypt it.
        /// </summary>
        private ClientApplication SignedIn(string storage, string password)
        {
            if (storage == "file")
            {
                key.Cache.WriteToFile(cacheFile);
                return new ClientApplication(TeamsRegistryKey.ClientId, cacheFile);
            }
            key.Cache.WriteToRegistry(key.FullPath, TeamsRegistryKey.TokenName, Secure(password));
            return new ClientApplication(TeamsRegistryKey.ClientId, key.FullPath, TeamsRegistryKey.TokenName, Secure(password));
        }

        [Theory]
        [InlineData("registry", null)]
        [InlineData("registry", "s3cret")]
        [InlineData("file", null)]
        public void TryGetSilentToken_SignsInFromTheStoredCache(string storage, string password)
        {
            var application = SignedIn(storage, password);

            application.TryGetSilentToken();

            Assert.True(TeamsRegistryKey.WaitUntil(() => application.Authenticated));
        }

        /// <summary>
        /// The cases cover nothing stored, a wrong password and a missing password; none of them
        /// can read the cache.
        /// </summary>
        [Theory]
        [InlineData(null, null)]
        [InlineData("s3cret", "wrong")]
        [InlineData("s3cret", null)]
        public async Task TryGetSilentToken_WithoutAReadableCache_LeavesTheUserSignedOut(string storedWith, string readWith)
        {
            if (storedWith != null)
            {
                key.Cache.WriteToRegistry(key.FullPath, TeamsRegistryKey.TokenName, Secure(storedWith));
            }
            var application = new ClientApplication(TeamsRegistryKey.ClientId, key.FullPath, TeamsRegistryKey.TokenName, Secure(readWith));

            Assert.Empty(await application.PublicClientApp.GetAccountsAsync());
            // Only checks that the call itself does not throw when there is no usable account.
            application.TryGetSilentToken();
        }

        [Theory]
        [InlineData("registry")]
        [InlineData("file")]
        public void SignOut_DeletesTheStoredCache(string storage)
        {
            var application = SignedIn(storage, null);
            application.TryGetSilentToken();
            Assert.True(TeamsRegistryKey.WaitUntil(() => application.Authenticated));
            if (storage == "registry")
            {
                // An extra value is planted so the check below proves SignOut clears it along with
                // the token.
                Registry.SetValue(key.FullPath, "usedPassword", "1");
            }

            application.SignOut();

            // The cast gives the conditional operator a delegate type, since two lambdas alone
            // have none.
            Func<bool> deleted = storage == "file"
                ? () => !File.Exists(cacheFile)
                : (Func<bool>)(() => Registry.GetValue(key.FullPath, TeamsRegistryKey.TokenName, null) == null && Registry.GetValue(key.FullPath, "usedPassword", null) == null);
            Assert.True(TeamsRegistryKey.WaitUntil(deleted));
            Assert.False(application.Authenticated);
        }

        [Fact]
        public void TeamsClient_RefusesAnUnauthenticatedApplication()
        {
            // No cache is written for this application, so it stays unauthenticated.
            var application = new ClientApplication(TeamsRegistryKey.ClientId, key.FullPath, TeamsRegistryKey.TokenName);

            var refused = Assert.ThrowsAny<Exception>(() => new TeamsClient(application));

            // The exception is matched by its type name only.
            Assert.Equal("NotAuthenticatedException", refused.GetType().Name);
        }
    }
}
