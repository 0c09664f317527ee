using System;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Graph;
using Microsoft.Win32;
using System.Linq;
using System.IO;
using System.Security;

namespace Solvivia.SiliconCore.TeamsIntegration.Models
{
    /// <summary>
    /// Client application for teams
    /// </summary>
    public class ClientApplication
    {
        /// <summary>
        /// Default tenant 
        /// </summary>
        private const string TENANT = "common";

        /// <summary>
        /// Instance used for logging in
        /// </summary>
        private const string INSTANCE = "https://login.microsoftonline.com/";

        /// <summary>
        /// The registry key (for path where we will save our authentication)
        /// </summary>
        private string _registryKey;

        /// <summary>
        /// The unique name of the token (will also be used in the regsitry)
        /// </summary>
        private string _tokenUniqueName;

        /// <summary>
        /// Path to token file for non windows systems
        /// </summary>
        private string tokenFilePath;

        /// <summary>
        /// Private variable for the client app (IPublicClientApplication)
        /// </summary>
        private IPublicClientApplication _clientApp;

        /// <summary>
        /// Client identifier 
        /// </summary>
        protected string ClientId { get; set; }

        /// <summary>
        /// Used to determine if we are authenticated or not
        /// </summary>
        private bool authenticated = false;
        /// <summary>
        /// TryGetSilentToken, PromptForAuthentication and SignOut set this. TeamsClient refuses to
        /// construct unless it is true.
        /// </summary>
        public bool Authenticated { get => authenticated; set => authenticated = value; }
        /// <summary>
        /// Scopes
        /// </summary>
        public string[] Scopes { get => new string[] { "user.read" }; }

        /// <summary>
        /// Graph service client that will be used by ClientApplcation to get User profiles and do other Graph related requests.
        /// </summary>
        public GraphServiceClient GraphServiceClient { get; set; }

        /// <summary>
        /// Returns the public client application. IPublicClientApplication. Usefull for backup actions such as ANY API calls that do not use the Microsoft Graph API
        /// </summary>
        public IPublicClientApplication PublicClientApp
        {
            get
            {
                return _clientApp;
            }
        }

        /// <summary>
        /// Instantiates the client application and enable token cache
        /// </summary>
        public ClientApplication(string clientId, string registryKey, string tokenUniqueName, SecureString secureString = null)
        {
            // registryKey must be a full path that starts with HKEY_CURRENT_USER\.
            // Registry.GetValue needs the root name, and SignOut strips that prefix to open the
            // key. Both values are kept so SignOut can delete the stored token.
            _registryKey = registryKey;
            _tokenUniqueName = tokenUniqueName;

            // Instantiate app for authentication
            _clientApp = PublicClientApplicationBuilder.Create(clientId)
            .WithAuthority(INSTANCE + TENANT, true)
            .WithDefaultRedirectUri()
            .Build();

            //Set all event handlers to enable serialization.
            TokenCacheRegistryHelper.EnableSerialization(_clientApp.UserTokenCache, registryKey, tokenUniqueName, secureString);
        }       
        /// <summary>
        /// A constructor for non windows operating systems
        /// </summary>
        /// <param name="clientId">The unique client identifier</param>
        /// <param name="tokenCacheFilePath">The path to where the token cache should be stored.</param>
        public ClientApplication(string clientId, string tokenCacheFilePath)
        {
            // _registryKey stays null here, and that is how SignOut chooses to delete the file
            // instead.
            tokenFilePath = tokenCacheFilePath;
            _clientApp = PublicClientApplicationBuilder.Create(clientId)
            .WithAuthority(INSTANCE + TENANT, true)
            .WithDefaultRedirectUri()
            .Build();
            //Set all event handlers to enable serialization.
            TokenCacheFileHelper.EnableSerialization(_clientApp.UserTokenCache, tokenCacheFilePath);
        }
        /// <summary>
        /// Tries to get a silent token based on the current credentials.
        /// </summary>
        /// <returns></returns>
        public async void TryGetSilentToken()
        {
            // Callers cannot await this method, so Authenticated changes only after the silent
            // request completes. With no cached account, MSAL throws MsalUiRequiredException and
            // Authenticated becomes false, as it does on any other failure of the request.
            var accounts = await _clientApp.GetAccountsAsync();

            var firstAccount = accounts.FirstOrDefault();

            try
            {
                var authResult = await _clientApp.AcquireTokenSilent(Scopes, firstAccount)
                                .ExecuteAsync();

                  Authenticated = true;
            }
            catch (MsalUiRequiredException)
            {
                // A MsalUiRequiredException happened on AcquireTokenSilent.
                // This indicates you need to call AcquireTokenInteractive to acquire a token
                Authenticated = false;
            }
            catch (Exception)
            {
                // A service or network failure must not escape this async void method.
                Authenticated = false;
            }
        }
        /// <summary>
        /// Prompt user for authentication
        /// </summary>
        /// <returns></returns>
        public async Task<bool> PromptForAuthentication()
        {

            // Any failure, including the user closing the sign-in window, returns false and
            // Authenticated keeps its previous value.
            AuthenticationResult authResult = null;
            var accounts = await _clientApp.GetAccountsAsync();

            var firstAccount = accounts.FirstOrDefault();

            //re-attempt sign in.
            try
            {
                // Prompt.SelectAccount shows the account picker even when an account is already
                // cached.
                authResult = await _clientApp.AcquireTokenInteractive(Scopes)
                                      .WithAccount(firstAccount)
                                      .WithPrompt(Prompt.SelectAccount)
                                      .ExecuteAsync();
            }
            catch (Exception ex)
            {
            }

            if (authResult != null)
            {
                  Authenticated = true;
            }
           
            return authResult != null;
        }

        /// <summary>
        /// Signs out the current client application and resets localy stored properties.
        /// </summary>
        public async void SignOut()
        {
            // RemoveAsync changes the cache, so MSAL writes it back through
            // AfterAccessNotification. The stored value is therefore deleted only after this
            // completes.
            if (PublicClientApp != null)
            {
                var accounts = await PublicClientApp.GetAccountsAsync();
                await PublicClientApp.RemoveAsync(accounts.FirstOrDefault());

            }

            Authenticated = false;
            if (!String.IsNullOrEmpty(_registryKey))
            {
                // Registry.CurrentUser is already the root, so the HKEY_CURRENT_USER\ prefix must
                // be removed from the stored path.
                using RegistryKey subRegistryKey = Registry.CurrentUser.OpenSubKey(_registryKey.Replace(@"HKEY_CURRENT_USER\", string.Empty), true);
                if (subRegistryKey != null)
                {
                    var teamsKey = subRegistryKey.GetValue(_tokenUniqueName);
                    if (teamsKey != null)
                    {
                        subRegistryKey.DeleteValue(_tokenUniqueName);
                    }
                    var passKey = subRegistryKey.GetValue("usedPassword");
                    if(passKey != null)
                    {
                        subRegistryKey.DeleteValue("usedPassword");
                    }
                }
            }
            else
            {
                // File.Delete does nothing when the file does not exist.
                File.Delete(tokenFilePath);
            }
        }
    }
}
