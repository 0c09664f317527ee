/*
 * Persists an MSAL user token cache as one binary registry value, encrypted with DPAPI for the
 * current user and optionally with extra entropy taken from a SecureString. EnableSerialization
 * copies the key path, value name and secret into static properties and hooks both callbacks, so
 * the last call configures every cache that uses this helper. Before an access the value is read,
 * decrypted and loaded; after an access that changed the cache, the cache is serialized, encrypted
 * and written back.
 */
using Microsoft.Identity.Client;
using System;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Solvivia.SiliconCore.TeamsIntegration
{
    public static class TokenCacheRegistryHelper
    {
        public static string RegistryKey { get; set; } 
        public static string TokenUniqueName { get; set; }

        public static SecureString SecureString { get; set; }
        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            // RegistryKey must be a full path including its root hive; the result is null when the
            // key or the value is absent.
            var obj = Registry.GetValue(RegistryKey,
            TokenUniqueName, null);
            if (SecureString != null)
            {
                try
                {
                    // The secret's characters, ASCII-encoded, become the entropy; a secret "abc"
                    // gives bytes 97, 98, 99, and the same bytes are needed to decrypt.
                    var str = new System.Net.NetworkCredential(string.Empty, SecureString).Password;
                    var entropy = Encoding.ASCII.GetBytes(str);
                    if (obj != null)
                    {
                        // A value written without entropy or with another secret fails to decrypt,
                        // and the cache then starts with nothing loaded.
                        try
                        {
                            var cachedBytes = ProtectedData
                    .Unprotect((byte[])obj,
                               entropy,
                               DataProtectionScope.CurrentUser);
                            args.TokenCache.DeserializeMsalV3(cachedBytes);
                        }
                        catch (Exception ex)
                        {
                            
                                args.TokenCache.DeserializeMsalV3(null);
                            
                        }

                    }
                    else
                        args.TokenCache.DeserializeMsalV3(null);
                }
                catch (Exception ex)
                {
                    args.TokenCache.DeserializeMsalV3(null);
                }
                  
            }
            else
            {
                // Without a secret only CryptographicException is caught, so a value stored as
                // another type fails the byte[] cast and throws to the caller.
                try
                {

                    args.TokenCache.DeserializeMsalV3(obj == null
                    ? null
                    : ProtectedData.Unprotect((byte[])obj,
                                              null,
                                              DataProtectionScope.CurrentUser));
                }
                catch(CryptographicException cex)
                {
                    args.TokenCache.DeserializeMsalV3(null);
                }

            }
    }

        /// <summary>
        /// Writes only when HasStateChanged, so accesses that leave the cache unchanged do not
        /// touch the registry.
        /// </summary>
        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                if (SecureString != null)
                {
                    // Entropy is built exactly as in BeforeAccessNotification, so a value written
                    // here decrypts there with the same secret.
                    var str = new System.Net.NetworkCredential(string.Empty, SecureString).Password;
                    var entropy = Encoding.ASCII.GetBytes(str);
                    // Registry.SetValue creates the key when it is absent and overwrites the
                    // previous value with the whole encrypted cache.
                    Registry.SetValue(RegistryKey,
                                        TokenUniqueName,
                                        ProtectedData.Protect(args.TokenCache.SerializeMsalV3(),
                                                      entropy,
                                                      DataProtectionScope.CurrentUser),
                    RegistryValueKind.Binary);
                }
                else
                {
                    Registry.SetValue(RegistryKey,
                                       TokenUniqueName,
                                       ProtectedData.Protect(args.TokenCache.SerializeMsalV3(),
                                                              null,
                                                              DataProtectionScope.CurrentUser),
                                       RegistryValueKind.Binary);
                }
             
               
            }
        }

        internal static void EnableSerialization(ITokenCache tokenCache, string registryKey, string tokenUniqueName, SecureString securestring = null)
        {
            RegistryKey = registryKey;
            TokenUniqueName = tokenUniqueName;
            // A null secret selects the entropy-free branch in both callbacks.
            SecureString = securestring;
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }
    }
}
