// Stand-in for the entity classes of the Microsoft.Graph v4 SDK (Microsoft.Graph NuGet package).
// NuGet serves Microsoft.Graph 4.x here but not the Microsoft.Graph.Core 2.x it needs, and 5.x has
// another API, so the SDK gets a stand-in: only the entities and members the project uses.
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class Entity
    {
        public string Id { get; set; }
        public IDictionary<string, object> AdditionalData { get; set; }

        /// <summary>What Graph sends back: a copy, so callers never change the tenant's data.</summary>
        internal T Copy<T>() where T : Entity => (T)MemberwiseClone();
    }

    public class User : Entity
    {
        public string DisplayName { get; set; }
        public string Mail { get; set; }
        public string UserType { get; set; }
    }

    public class Organization : Entity
    {
        public string DisplayName { get; set; }
    }

    public enum TeamVisibilityType { Private, Public }

    public class Team : Entity
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string WebUrl { get; set; }
        public bool? IsArchived { get; set; }
        public TeamVisibilityType? Visibility { get; set; }
    }

    public enum ChannelMembershipType { Standard, Private }

    public class Channel : Entity
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string WebUrl { get; set; }
        public string Email { get; set; }
        public ChannelMembershipType? MembershipType { get; set; }
    }

    public class ItemReference
    {
        public string DriveId { get; set; }
        public string Id { get; set; }
    }

    public class Folder
    {
    }

    public class DriveItem : Entity
    {
        public string Name { get; set; }
        public string WebUrl { get; set; }
        public Folder Folder { get; set; }
        public ItemReference ParentReference { get; set; }
    }

    public class DriveItemUploadableProperties
    {
        public string ODataType { get; set; }
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class UploadSession
    {
        public string UploadUrl { get; set; }

        /// <summary>The in-memory tenant that serves UploadUrl.</summary>
        internal InMemoryTenant Host { get; set; }
    }

    public enum BodyType { Html }

    public class ItemBody
    {
        public BodyType? ContentType { get; set; }
        public string Content { get; set; }
    }

    public class ChatMessageAttachment
    {
        public string Id { get; set; }
        public string ContentType { get; set; }
        public string ContentUrl { get; set; }
        public string Content { get; set; }
        public string Name { get; set; }
        public string ThumbnailUrl { get; set; }
    }

    public class ChatMessageHostedContent : Entity
    {
        public byte[] ContentBytes { get; set; }
        public string ContentType { get; set; }
    }

    public class ChatMessage : Entity
    {
        public string Subject { get; set; }
        public ItemBody Body { get; set; }
        public IEnumerable<ChatMessageAttachment> Attachments { get; set; }
        public IChatMessageHostedContentsCollectionPage HostedContents { get; set; }
        public string WebUrl { get; set; }
    }
}
