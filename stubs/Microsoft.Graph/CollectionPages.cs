// Stand-in for the collection pages of the Microsoft.Graph v4 SDK (see Entities.cs for why).
// A page is the list of entities one GET returned; the in-memory tenant answers in one page.
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public interface ICollectionPage<T> : IList<T> { }

    public class CollectionPage<T> : List<T>, ICollectionPage<T>
    {
    }

    public interface IUserJoinedTeamsCollectionPage : ICollectionPage<Team> { }
    public class UserJoinedTeamsCollectionPage : CollectionPage<Team>, IUserJoinedTeamsCollectionPage { }

    public class TeamChannelsCollectionPage : CollectionPage<Channel> { }

    public class GraphServiceOrganizationCollectionPage : CollectionPage<Organization> { }

    public interface IDriveItemChildrenCollectionPage : ICollectionPage<DriveItem> { }
    public class DriveItemChildrenCollectionPage : CollectionPage<DriveItem>, IDriveItemChildrenCollectionPage { }

    public interface IChatMessageHostedContentsCollectionPage : ICollectionPage<ChatMessageHostedContent> { }
    public class ChatMessageHostedContentsCollectionPage : CollectionPage<ChatMessageHostedContent>, IChatMessageHostedContentsCollectionPage { }
}
