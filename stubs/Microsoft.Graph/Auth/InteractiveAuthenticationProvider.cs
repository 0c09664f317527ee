// Stand-in for Microsoft.Graph.Auth.InteractiveAuthenticationProvider (Microsoft.Graph.Auth
// 1.0.0-preview, deprecated and not served). It takes the token for every Graph request from the real
// MSAL public client: silently from its cache, as the package does. Where the package would then open
// the interactive Azure AD sign-in, which cannot run here, the request fails with ServiceException.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace Microsoft.Graph.Auth
{
    public class InteractiveAuthenticationProvider : IAuthenticationProvider
    {
        public InteractiveAuthenticationProvider(IPublicClientApplication publicClientApplication, IEnumerable<string> scopes)
        {
            ClientApplication = publicClientApplication;
            Scopes = scopes;
        }

        public IPublicClientApplication ClientApplication { get; }
        public IEnumerable<string> Scopes { get; }

        public async Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            var account = (await ClientApplication.GetAccountsAsync()).FirstOrDefault();
            try
            {
                var result = await ClientApplication.AcquireTokenSilent(Scopes, account).ExecuteAsync();
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);
            }
            catch (MsalUiRequiredException ex)
            {
                throw new ServiceException(new Error { Code = "authenticationChallengeRequired", Message = ex.Message }, HttpStatusCode.Unauthorized, ex);
            }
        }
    }
}
