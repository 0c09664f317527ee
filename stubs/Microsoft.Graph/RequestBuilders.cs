// Stand-in for the request builders of the Microsoft.Graph v4 SDK (see Entities.cs for why): the
// fluent chains the project calls (me, me/joinedTeams, teams/{id}/channels, primaryChannel,
// filesFolder, messages, organization, drives/{d}/items/{i} with children, content and
// createUploadSession). Each builder only names its URL; the tenant is asked when a request is sent,
// so unknown ids fail there with ServiceException, as Graph would.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public class RequestBuilderIndexer<TBuilder>
    {
        private readonly Func<string, TBuilder> create;
        internal RequestBuilderIndexer(Func<string, TBuilder> create) { this.create = create; }
        public TBuilder this[string id] => create(id);
    }

    public class UserRequestBuilder
    {
        private readonly GraphServiceClient client;
        internal UserRequestBuilder(GraphServiceClient client) { this.client = client; }

        public GraphRequest<User> Request() => new GraphRequest<User>(client, "me", () => client.Tenant.GetMe());
        public UserJoinedTeamsCollectionRequestBuilder JoinedTeams => new UserJoinedTeamsCollectionRequestBuilder(client);
    }

    public class UserJoinedTeamsCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        internal UserJoinedTeamsCollectionRequestBuilder(GraphServiceClient client) { this.client = client; }

        public GraphCollectionRequest<Team, UserJoinedTeamsCollectionPage> Request() =>
            new GraphCollectionRequest<Team, UserJoinedTeamsCollectionPage>(client, "me/joinedTeams", () => client.Tenant.GetJoinedTeams());
    }

    public class OrganizationCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        internal OrganizationCollectionRequestBuilder(GraphServiceClient client) { this.client = client; }

        public GraphCollectionRequest<Organization, GraphServiceOrganizationCollectionPage> Request() =>
            new GraphCollectionRequest<Organization, GraphServiceOrganizationCollectionPage>(client, "organization", () => client.Tenant.Organizations);
    }

    public class TeamRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string teamId;
        internal TeamRequestBuilder(GraphServiceClient client, string teamId) { this.client = client; this.teamId = teamId; }

        public TeamChannelsCollectionRequestBuilder Channels => new TeamChannelsCollectionRequestBuilder(client, teamId);
        public ChannelRequestBuilder PrimaryChannel =>
            new ChannelRequestBuilder(client, $"teams/{teamId}/primaryChannel", () => client.Tenant.GetPrimaryChannel(teamId), teamId);
    }

    public class TeamChannelsCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string teamId;
        internal TeamChannelsCollectionRequestBuilder(GraphServiceClient client, string teamId) { this.client = client; this.teamId = teamId; }

        public ChannelRequestBuilder this[string channelId] =>
            new ChannelRequestBuilder(client, $"teams/{teamId}/channels/{channelId}", () => client.Tenant.GetChannel(teamId, channelId), teamId);

        public GraphCollectionRequest<Channel, TeamChannelsCollectionPage> Request() =>
            new GraphCollectionRequest<Channel, TeamChannelsCollectionPage>(client, $"teams/{teamId}/channels", () => client.Tenant.GetChannels(teamId));
    }

    public class ChannelRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly Func<Channel> channel;
        private readonly string teamId;

        internal ChannelRequestBuilder(GraphServiceClient client, string url, Func<Channel> channel, string teamId)
        {
            this.client = client;
            this.url = url;
            this.channel = channel;
            this.teamId = teamId;
        }

        public GraphRequest<Channel> Request() => new GraphRequest<Channel>(client, url, channel);

        public DriveItemRequestBuilder FilesFolder =>
            new DriveItemRequestBuilder(client, url + "/filesFolder", () => client.Tenant.GetFilesFolder(teamId, channel().Id));

        public ChannelMessagesCollectionRequestBuilder Messages => new ChannelMessagesCollectionRequestBuilder(client, url + "/messages", teamId, channel);
    }

    public class ChannelMessagesCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly string teamId;
        private readonly Func<Channel> channel;

        internal ChannelMessagesCollectionRequestBuilder(GraphServiceClient client, string url, string teamId, Func<Channel> channel)
        {
            this.client = client;
            this.url = url;
            this.teamId = teamId;
            this.channel = channel;
        }

        // The project only posts messages, so the request has no GET.
        public GraphCollectionRequest<ChatMessage, CollectionPage<ChatMessage>> Request() =>
            new GraphCollectionRequest<ChatMessage, CollectionPage<ChatMessage>>(client, url, null,
                message => client.Tenant.AddMessage(teamId, channel().Id, message));
    }

    public class DriveRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string driveId;
        internal DriveRequestBuilder(GraphServiceClient client, string driveId) { this.client = client; this.driveId = driveId; }

        public RequestBuilderIndexer<DriveItemRequestBuilder> Items => new RequestBuilderIndexer<DriveItemRequestBuilder>(itemId =>
            new DriveItemRequestBuilder(client, $"drives/{driveId}/items/{itemId}", () => client.Tenant.GetItem(driveId, itemId)));
    }

    public class DriveItemRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly Func<InMemoryTenant.Node> item;
        // Set when the builder addresses a path below an item (items/{i}:/{name}:), which a PUT or an
        // upload session may create.
        private readonly Func<InMemoryTenant.Node> parent;
        private readonly string name;

        internal DriveItemRequestBuilder(GraphServiceClient client, string url, Func<InMemoryTenant.Node> item)
        {
            this.client = client;
            this.url = url;
            this.item = item;
        }

        private DriveItemRequestBuilder(GraphServiceClient client, string url, Func<InMemoryTenant.Node> parent, string name)
            : this(client, url, () => client.Tenant.GetChild(parent(), name))
        {
            this.parent = parent;
            this.name = name;
        }

        /// <summary>
        /// The whole path is taken as a single child name of this item, so a path with slashes such
        /// as a/b.txt is looked up, put or uploaded as one name directly below the item. Graph
        /// resolves each segment of the path in turn.
        /// </summary>
        public DriveItemRequestBuilder ItemWithPath(string path) => new DriveItemRequestBuilder(client, $"{url}:/{path}:", item, path);

        public GraphRequest<DriveItem> Request() => new GraphRequest<DriveItem>(client, url, () => item().Item);

        public DriveItemChildrenCollectionRequestBuilder Children => new DriveItemChildrenCollectionRequestBuilder(client, url + "/children", item);

        // Content and CreateUploadSession are called on a path (items/{i}:/{name}:), as the project does.
        public DriveItemContentRequestBuilder Content =>
            new DriveItemContentRequestBuilder(client, url + "/content", bytes => client.Tenant.PutContent(parent(), name, bytes));

        /// <summary>
        /// On a builder from the Items indexer rather than ItemWithPath, parent is null, so this
        /// request, like a PUT to Content, throws NullReferenceException when sent. The SDK instead
        /// creates the session or puts the content for that existing item.
        /// </summary>
        public DriveItemCreateUploadSessionRequestBuilder CreateUploadSession(DriveItemUploadableProperties item) =>
            new DriveItemCreateUploadSessionRequestBuilder(client, url + "/createUploadSession", () => client.Tenant.CreateUploadSession(parent(), name, item));
    }

    public class DriveItemChildrenCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly Func<InMemoryTenant.Node> item;

        internal DriveItemChildrenCollectionRequestBuilder(GraphServiceClient client, string url, Func<InMemoryTenant.Node> item)
        {
            this.client = client;
            this.url = url;
            this.item = item;
        }

        public GraphCollectionRequest<DriveItem, DriveItemChildrenCollectionPage> Request() =>
            new GraphCollectionRequest<DriveItem, DriveItemChildrenCollectionPage>(client, url,
                () => client.Tenant.GetChildren(item()),
                folder => client.Tenant.AddChild(item(), folder));
    }

    public class DriveItemContentRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly Func<byte[], DriveItem> put;

        internal DriveItemContentRequestBuilder(GraphServiceClient client, string url, Func<byte[], DriveItem> put)
        {
            this.client = client;
            this.url = url;
            this.put = put;
        }

        public DriveItemContentRequest Request() => new DriveItemContentRequest(client, url, put);
    }

    public class DriveItemContentRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly Func<byte[], DriveItem> put;

        internal DriveItemContentRequest(GraphServiceClient client, string url, Func<byte[], DriveItem> put)
        {
            this.client = client;
            this.url = url;
            this.put = put;
        }

        /// <summary>Simple upload: sends the stream from its current position as the file content.</summary>
        public async Task<T> PutAsync<T>(Stream content) where T : Entity
        {
            var bytes = new MemoryStream();
            await content.CopyToAsync(bytes);
            return await client.SendAsync(HttpMethod.Put, url, () => (T)(Entity)put(bytes.ToArray()).Copy<DriveItem>());
        }
    }

    public class DriveItemCreateUploadSessionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly Func<UploadSession> create;

        internal DriveItemCreateUploadSessionRequestBuilder(GraphServiceClient client, string url, Func<UploadSession> create)
        {
            this.client = client;
            this.url = url;
            this.create = create;
        }

        public DriveItemCreateUploadSessionRequest Request() => new DriveItemCreateUploadSessionRequest(client, url, create);
    }

    public class DriveItemCreateUploadSessionRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly Func<UploadSession> create;

        internal DriveItemCreateUploadSessionRequest(GraphServiceClient client, string url, Func<UploadSession> create)
        {
            this.client = client;
            this.url = url;
            this.create = create;
        }

        public Task<UploadSession> PostAsync() => client.SendAsync(HttpMethod.Post, url, create);
    }
}
