/*
 * Persists an MSAL user token cache to one file, encrypted with Windows DPAPI for the current
 * user. EnableSerialization stores the path in a static property and hooks both callbacks, so
 * every cache using this helper shares the most recent path. Before each access the file is
 * decrypted and loaded; after an access that changed the cache, the whole cache is encrypted and
 * rewritten.
 */
using Microsoft.Identity.Client;
using System.IO;
using System.Security.Cryptography;

namespace Solvivia.SiliconCore.TeamsIntegration
{
    public static class TokenCacheFileHelper
    {
        public static string CacheFilePath { get; set; }

        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            // The lock orders file reads and writes only within this process.
            lock (FileLock)
            {
                // A missing file loads nothing; a decryption error is not caught here.
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                        ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser)
                        : null);
            }
        }

        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    // reflect changes in the persistent store

                    File.WriteAllBytes(CacheFilePath,
                                        ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser)
                                       );
                }
            }
        }

        private static readonly object FileLock = new object();

        internal static void EnableSerialization(ITokenCache tokenCache, string cacheFilePath)
        {
            CacheFilePath = cacheFilePath;
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
