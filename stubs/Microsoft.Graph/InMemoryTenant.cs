// Stands in for the Microsoft Graph service itself (Azure AD, Teams and SharePoint of one tenant),
// which cannot be reached here: what the GraphServiceClient stand-in answers from. A caller fills it
// (signed-in user, organization, teams, channels); each channel gets its files folder in the team's
// document library. Folders, uploaded files with their bytes and posted messages really exist
// afterwards; name clashes follow conflictBehavior; unknown ids fail with ServiceException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Microsoft.Graph
{
    public class InMemoryTenant
    {
        /// <summary>The tenant a new GraphServiceClient answers from.</summary>
        public static InMemoryTenant Current { get; set; } = new InMemoryTenant();

        public InMemoryTenant(string domain = "contoso")
        {
            Domain = domain;
        }

        private string Domain { get; }
        public string TenantId { get; } = Guid.NewGuid().ToString();
        public User Me { get; set; }
        public List<Organization> Organizations { get; } = new List<Organization>();

        private readonly List<TeamData> teams = new List<TeamData>();
        private readonly Dictionary<string, Node> items = new Dictionary<string, Node>();
        private readonly Dictionary<string, UploadState> uploads = new Dictionary<string, UploadState>();
        private long lastMessageId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        /// <summary>A team the signed-in user has joined, with its document library.</summary>
        public Team AddTeam(string displayName, string description = null, TeamVisibilityType visibility = TeamVisibilityType.Private)
        {
            var data = new TeamData { ThreadId = $"19:{Guid.NewGuid():N}@thread.tacv2" };
            data.Team = new Team
            {
                Id = Guid.NewGuid().ToString(),
                DisplayName = displayName,
                Description = description,
                IsArchived = false,
                Visibility = visibility
            };
            data.Team.WebUrl = $"https://teams.microsoft.com/l/team/{Uri.EscapeDataString(data.ThreadId)}/conversations?groupId={data.Team.Id}&tenantId={TenantId}";
            // Two teams whose names share the same letters and digits get the same site URL here,
            // though each still gets its own drive id. SharePoint gives every group site a unique
            // URL.
            var site = $"https://{Domain}.sharepoint.com/sites/{new string(displayName.Where(char.IsLetterOrDigit).ToArray())}";
            data.Root = Store(new Node
            {
                DriveId = "b!" + Guid.NewGuid().ToString("N"),
                Item = new DriveItem { Id = NewItemId(), Name = "root", WebUrl = site + "/Shared%20Documents", Folder = new Folder() }
            });
            teams.Add(data);
            return data.Team;
        }

        /// <summary>A channel of the team with its files folder; the first channel is the primary one.</summary>
        public Channel AddChannel(string teamId, string displayName, string description = null, ChannelMembershipType membershipType = ChannelMembershipType.Standard)
        {
            var data = Find(teamId);
            var id = data.Channels.Count == 0 ? data.ThreadId : $"19:{Guid.NewGuid():N}@thread.tacv2";
            var channel = new Channel
            {
                Id = id,
                DisplayName = displayName,
                Description = description,
                Email = $"{id.Substring(3, 8)}.{Domain}.onmicrosoft.com@emea.teams.ms",
                WebUrl = $"https://teams.microsoft.com/l/channel/{Uri.EscapeDataString(id)}/{Uri.EscapeDataString(displayName)}?groupId={teamId}&tenantId={TenantId}",
                MembershipType = membershipType
            };
            data.Channels.Add(channel);
            // Every channel's folder is made in the team's own library here, private channels
            // included. In Teams a private channel has its own SharePoint site, so its files
            // folder would sit in another drive with another drive id.
            data.FilesFolders[id] = Create(data.Root, displayName, "fail", true, null);
            data.Messages[id] = new List<ChatMessage>();
            return channel;
        }

        /// <summary>The bytes stored for a file.</summary>
        public byte[] GetContent(string driveId, string itemId) => GetItem(driveId, itemId).Content;

        /// <summary>The items inside a folder.</summary>
        public List<DriveItem> GetChildren(string driveId, string itemId) => GetChildren(GetItem(driveId, itemId));

        /// <summary>The messages posted to a channel, in order.</summary>
        public List<ChatMessage> GetMessages(string teamId, string channelId)
        {
            var data = Find(teamId);
            GetChannel(teamId, channelId);
            return data.Messages[channelId];
        }

        internal User GetMe() => Me ?? throw NotFound("Request_ResourceNotFound", "Resource 'me' does not exist.");

        internal List<Team> GetJoinedTeams() => teams.Select(t => t.Team).ToList();

        internal List<Channel> GetChannels(string teamId) => Find(teamId).Channels;

        internal Channel GetChannel(string teamId, string channelId) =>
            Find(teamId).Channels.FirstOrDefault(c => c.Id == channelId) ?? throw NotFound("NotFound", $"Channel {channelId} not found.");

        internal Channel GetPrimaryChannel(string teamId) =>
            Find(teamId).Channels.FirstOrDefault() ?? throw NotFound("NotFound", "The team has no channels.");

        internal Node GetFilesFolder(string teamId, string channelId) => Find(teamId).FilesFolders[GetChannel(teamId, channelId).Id];

        internal Node GetItem(string driveId, string itemId) =>
            itemId != null && items.TryGetValue(itemId, out var node) && node.DriveId == driveId ? node : throw NotFound("itemNotFound", "The resource could not be found.");

        internal Node GetChild(Node parent, string name) =>
            parent.Children.FirstOrDefault(c => SameName(c.Item.Name, name)) ?? throw NotFound("itemNotFound", "The resource could not be found.");

        internal List<DriveItem> GetChildren(Node folder) => folder.Children.Select(c => c.Item).ToList();

        /// <summary>POST children: a new folder, named as conflictBehavior says (default fail).</summary>
        internal DriveItem AddChild(Node parent, DriveItem item) =>
            Create(parent, item.Name, ConflictBehavior(item.AdditionalData, "fail"), item.Folder != null, item.Folder != null ? null : new byte[0]).Item;

        /// <summary>PUT content: a simple upload replaces a file of the same name.</summary>
        internal DriveItem PutContent(Node parent, string name, byte[] content) => Create(parent, name, "replace", false, content).Item;

        internal UploadSession CreateUploadSession(Node parent, string name, DriveItemUploadableProperties properties)
        {
            var url = $"https://{Domain}.sharepoint.com/_api/v2.0/uploadSession?guid='{Guid.NewGuid()}'";
            // Sessions here never expire. They stay in uploads until their last slice arrives,
            // unlike Graph, whose upload sessions carry an expiration time.
            uploads[url] = new UploadState { Parent = parent, Name = name, ConflictBehavior = ConflictBehavior(properties?.AdditionalData, "fail") };
            return new UploadSession { UploadUrl = url, Host = this };
        }

        /// <summary>
        /// One PUT of bytes [offset, offset + slice.Length) of total to the upload URL; the last slice
        /// creates the file and ends the session.
        /// </summary>
        internal DriveItem UploadSlice(UploadSession session, long offset, byte[] slice, long total)
        {
            if (!uploads.TryGetValue(session.UploadUrl, out var state))
            {
                throw NotFound("itemNotFound", "The upload session was not found.");
            }
            if (offset != state.Received.Length)
            {
                throw new ServiceException(new Error { Code = "invalidRange", Message = "The uploaded fragment overlaps with data that has already been received." }, HttpStatusCode.RequestedRangeNotSatisfiable);
            }
            state.Received.Write(slice, 0, slice.Length);
            if (state.Received.Length < total)
            {
                // A slice that leaves the file unfinished gives null here, where Graph answers 202
                // Accepted with the next expected ranges.
                return null;
            }
            uploads.Remove(session.UploadUrl);
            return Create(state.Parent, state.Name, state.ConflictBehavior, false, state.Received.ToArray()).Item;
        }

        internal ChatMessage AddMessage(string teamId, string channelId, ChatMessage message)
        {
            var messages = GetMessages(teamId, channelId);
            foreach (var attachment in message.Attachments ?? Enumerable.Empty<ChatMessageAttachment>())
            {
                if (message.Body?.Content == null || !message.Body.Content.Contains($"<attachment id=\"{attachment.Id}\">"))
                {
                    throw new ServiceException(new Error { Code = "BadRequest", Message = $"Attachment {attachment.Id} is not referenced in the message body." }, HttpStatusCode.BadRequest);
                }
            }
            var sent = message.Copy<ChatMessage>();
            sent.Id = (++lastMessageId).ToString();
            sent.WebUrl = $"https://teams.microsoft.com/l/message/{Uri.EscapeDataString(channelId)}/{sent.Id}?groupId={teamId}&tenantId={TenantId}&createdTime={sent.Id}&parentMessageId={sent.Id}";
            messages.Add(sent);
            return sent;
        }

        private Node Create(Node parent, string name, string conflictBehavior, bool folder, byte[] content)
        {
            var existing = parent.Children.FirstOrDefault(c => SameName(c.Item.Name, name));
            if (existing != null && conflictBehavior == "replace" && !folder)
            {
                existing.Content = content;
                return existing;
            }
            if (existing != null && conflictBehavior == "rename")
            {
                var free = Enumerable.Range(1, int.MaxValue)
                    .Select(n => $"{Path.GetFileNameWithoutExtension(name)} {n}{Path.GetExtension(name)}")
                    .First(candidate => !parent.Children.Any(c => SameName(c.Item.Name, candidate)));
                name = free;
            }
            else if (existing != null)
            {
                throw new ServiceException(new Error { Code = "nameAlreadyExists", Message = "The specified item name already exists." }, HttpStatusCode.Conflict);
            }
            var node = Store(new Node
            {
                DriveId = parent.DriveId,
                Content = content,
                Item = new DriveItem
                {
                    Id = NewItemId(),
                    Name = name,
                    WebUrl = parent.Item.WebUrl + "/" + Uri.EscapeDataString(name),
                    Folder = folder ? new Folder() : null,
                    ParentReference = new ItemReference { DriveId = parent.DriveId, Id = parent.Item.Id }
                }
            });
            parent.Children.Add(node);
            return node;
        }

        private Node Store(Node node)
        {
            items[node.Item.Id] = node;
            return node;
        }

        private TeamData Find(string teamId) =>
            teams.FirstOrDefault(t => t.Team.Id == teamId) ?? throw NotFound("NotFound", $"No team found with Group Id {teamId}");

        private static string ConflictBehavior(IDictionary<string, object> additionalData, string byDefault) =>
            additionalData != null && additionalData.TryGetValue("@microsoft.graph.conflictBehavior", out var value) ? value as string : byDefault;

        private static bool SameName(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static string NewItemId() => "01" + Guid.NewGuid().ToString("N").ToUpperInvariant();

        private static ServiceException NotFound(string code, string message) =>
            new ServiceException(new Error { Code = code, Message = message }, HttpStatusCode.NotFound);

        internal class Node
        {
            public string DriveId;
            public DriveItem Item;
            public byte[] Content;
            public List<Node> Children = new List<Node>();
        }

        private class TeamData
        {
            public Team Team;
            public string ThreadId;
            public Node Root;
            public List<Channel> Channels = new List<Channel>();
            public Dictionary<string, Node> FilesFolders = new Dictionary<string, Node>();
            public Dictionary<string, List<ChatMessage>> Messages = new Dictionary<string, List<ChatMessage>>();
        }

        private class UploadState
        {
            public Node Parent;
            public string Name;
            public string ConflictBehavior;
            public MemoryStream Received = new MemoryStream();
        }
    }
}
