// Stands in for the interactive Azure AD sign-in, which needs a browser and a real tenant and cannot
// run here. It writes what that sign-in leaves behind: an MSAL v3 token cache (the JSON format that
// the real Microsoft.Identity.Client reads with DeserializeMsalV3) for a made-up account, with an
// unexpired access token for the requested scopes, protected with DPAPI for the current user and the
// optional password as entropy, the way TokenCacheRegistryHelper and TokenCacheFileHelper read it.
// MSAL's AcquireTokenSilent then answers from this cache without any network.
using System;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace MsalTokenCache
{
    public class SignedInTokenCache
    {
        public SignedInTokenCache(string clientId, string userName, string displayName, params string[] scopes)
        {
            ClientId = clientId;
            UserName = userName;
            DisplayName = displayName;
            Scopes = scopes;
        }

        private string ClientId { get; }
        private string UserName { get; }
        private string DisplayName { get; }
        private string[] Scopes { get; }
        private string ObjectId { get; } = Guid.NewGuid().ToString();
        private string TenantId { get; } = Guid.NewGuid().ToString();
        private string Environment { get; } = "login.microsoftonline.com";
        private TimeSpan ValidFor { get; } = TimeSpan.FromHours(1);

        /// <summary>The cache as MSAL serializes it (SerializeMsalV3): UTF-8 JSON.</summary>
        private byte[] Serialize()
        {
            var home = $"{ObjectId}.{TenantId}";
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var expires = now + (long)ValidFor.TotalSeconds;
            var target = string.Join(" ", Scopes);
            var clientInfo = Base64Url($"{{\"uid\":\"{ObjectId}\",\"utid\":\"{TenantId}\"}}");
            var idToken = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(
                $"{{\"aud\":\"{ClientId}\",\"iss\":\"https://{Environment}/{TenantId}/v2.0\",\"iat\":{now},\"nbf\":{now},\"exp\":{expires}," +
                $"\"name\":\"{DisplayName}\",\"oid\":\"{ObjectId}\",\"preferred_username\":\"{UserName}\",\"sub\":\"{ObjectId}\",\"tid\":\"{TenantId}\",\"ver\":\"2.0\"}}") + ".";
            var account = $"\"home_account_id\":\"{home}\",\"environment\":\"{Environment}\"";
            var json =
                "{" +
                $"\"AccessToken\":{{\"{home}-{Environment}-accesstoken-{ClientId}-{TenantId}-{target.ToLowerInvariant()}\":{{{account},\"client_id\":\"{ClientId}\",\"secret\":\"{RandomSecret()}\",\"credential_type\":\"AccessToken\",\"realm\":\"{TenantId}\",\"target\":\"{target}\",\"cached_at\":\"{now}\",\"expires_on\":\"{expires}\",\"extended_expires_on\":\"{expires}\"}}}}," +
                $"\"RefreshToken\":{{\"{home}-{Environment}-refreshtoken-{ClientId}--\":{{{account},\"client_id\":\"{ClientId}\",\"secret\":\"{RandomSecret()}\",\"credential_type\":\"RefreshToken\"}}}}," +
                $"\"IdToken\":{{\"{home}-{Environment}-idtoken-{ClientId}-{TenantId}-\":{{{account},\"client_id\":\"{ClientId}\",\"secret\":\"{idToken}\",\"credential_type\":\"IdToken\",\"realm\":\"{TenantId}\"}}}}," +
                $"\"Account\":{{\"{home}-{Environment}-{TenantId}\":{{{account},\"realm\":\"{TenantId}\",\"local_account_id\":\"{ObjectId}\",\"username\":\"{UserName}\",\"name\":\"{DisplayName}\",\"authority_type\":\"MSSTS\",\"client_info\":\"{clientInfo}\"}}}}," +
                $"\"AppMetadata\":{{\"appmetadata-{Environment}-{ClientId}\":{{\"environment\":\"{Environment}\",\"client_id\":\"{ClientId}\"}}}}" +
                "}";
            return Encoding.UTF8.GetBytes(json);
        }

        /// <summary>
        /// Writes the protected cache into the registry value that
        /// ClientApplication(clientId, registryKey, tokenUniqueName, password) reads; registryKey is a
        /// full path such as HKEY_CURRENT_USER\Software\....
        /// </summary>
        public void WriteToRegistry(string registryKey, string tokenUniqueName, SecureString password = null)
        {
            var entropy = password == null ? null : Encoding.ASCII.GetBytes(new NetworkCredential(string.Empty, password).Password);
            Registry.SetValue(registryKey, tokenUniqueName, ProtectedData.Protect(Serialize(), entropy, DataProtectionScope.CurrentUser), RegistryValueKind.Binary);
        }

        /// <summary>Writes the protected cache into the file ClientApplication(clientId, tokenCacheFilePath) reads.</summary>
        public void WriteToFile(string tokenCacheFilePath)
        {
            System.IO.File.WriteAllBytes(tokenCacheFilePath, ProtectedData.Protect(Serialize(), null, DataProtectionScope.CurrentUser));
        }

        private static string Base64Url(string text) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static string RandomSecret()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes);
        }
    }
}
