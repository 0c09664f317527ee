// Stand-in for Microsoft.Graph.GraphServiceClient and IAuthenticationProvider (Microsoft.Graph v4 SDK
// and Microsoft.Graph.Core; see Entities.cs for why). Every request is authenticated through the
// provider, as the SDK does, and then answered by the in-memory tenant (InMemoryTenant) that stands
// in for the Graph service.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class GraphServiceClient
    {
        /// <summary>The client answers from the tenant that is current when it is created.</summary>
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
            Tenant = InMemoryTenant.Current;
        }

        private IAuthenticationProvider AuthenticationProvider { get; }
        private string BaseUrl => "https://graph.microsoft.com/v1.0";
        internal InMemoryTenant Tenant { get; }

        public UserRequestBuilder Me => new UserRequestBuilder(this);
        public RequestBuilderIndexer<TeamRequestBuilder> Teams => new RequestBuilderIndexer<TeamRequestBuilder>(id => new TeamRequestBuilder(this, id));
        public RequestBuilderIndexer<DriveRequestBuilder> Drives => new RequestBuilderIndexer<DriveRequestBuilder>(id => new DriveRequestBuilder(this, id));
        public OrganizationCollectionRequestBuilder Organization => new OrganizationCollectionRequestBuilder(this);

        /// <summary>
        /// Sends one request: the provider adds the bearer token, then the tenant answers. A missing
        /// token is refused with 401 as Graph does.
        /// </summary>
        internal async Task<T> SendAsync<T>(HttpMethod method, string url, Func<T> answer)
        {
            var request = new HttpRequestMessage(method, BaseUrl + "/" + url);
            await AuthenticationProvider.AuthenticateRequestAsync(request);
            if (request.Headers.Authorization == null || string.IsNullOrEmpty(request.Headers.Authorization.Parameter))
            {
                throw new ServiceException(new Error { Code = "InvalidAuthenticationToken", Message = "Access token is empty." }, HttpStatusCode.Unauthorized);
            }
            lock (Tenant)
            {
                return answer();
            }
        }
    }
}
