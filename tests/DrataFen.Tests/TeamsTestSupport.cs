using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using MsalTokenCache;
using Xunit;

namespace DrataFen.Tests
{
    /// <summary>
    /// The Teams tests share static state (TokenCacheRegistryHelper, InMemoryTenant.Current), so they
    /// run one after another.
    /// </summary>
    [CollectionDefinition("Teams", DisableParallelization = true)]
    public class TeamsCollection { }

    /// <summary>The tests' registry key under HKEY_CURRENT_USER, deleted with its values on Dispose.</summary>
    public class TeamsRegistryKey : IDisposable
    {
        public const string ClientId = "3f0e5a5c-7d1b-4c57-9d0e-2b8e4f6a9c11";
        public const string TokenName = "TeamsToken";

        private const string subKey = @"Software\DrataFen.Tests.Teams";

        public string FullPath => @"HKEY_CURRENT_USER\" + subKey;

        public SignedInTokenCache Cache { get; } = new SignedInTokenCache(ClientId, "adele.vance@contoso.onmicrosoft.com", "Adele Vance", "user.read");

        /// <summary>
        /// TryGetSilentToken and SignOut are async void: wait until what they do shows, or time out.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        public void Dispose() => Registry.CurrentUser.DeleteSubKeyTree(subKey, false);
    }
}
