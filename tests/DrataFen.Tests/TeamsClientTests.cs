/*
 * Drives TeamsClient against an in-memory Graph tenant and checks what it reads, creates, uploads
 * and posts. The constructor seeds the tenant with the signed-in user, one organization and two
 * teams with their channels, and makes it the static current tenant. It then writes a token cache
 * into a test registry key, signs in silently from it and wraps the signed-in application in the
 * client. Tests walk the user, organization, team and channel objects the client returns and
 * compare them, or the files and messages they create, with what the tenant holds. Dispose removes
 * the registry key and the temporary local file.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Threading.Tasks;
using Microsoft.Graph.Auth;
using Solvivia.SiliconCore.TeamsIntegration;
using Solvivia.SiliconCore.TeamsIntegration.Models;
using Xunit;
using Graph = Microsoft.Graph;

namespace DrataFen.Tests
{
    /// <summary>
    /// TeamsClient signed in from the token cache, as the Teams windows create it, against the
    /// stand-in tenant: a user in Contoso who joined "Support" (General, Captures) and "Design"
    /// (General).
    /// </summary>
    [Collection("Teams")]
    public class TeamsClientTests : IDisposable
    {
        private readonly TeamsRegistryKey key = new TeamsRegistryKey();
        private readonly Graph.InMemoryTenant tenant = new Graph.InMemoryTenant("contoso");
        private readonly TeamsClient client;
        /// <summary>
        /// GetTempFileName creates the file at once, so Dispose has a file to delete even in tests
        /// that never write to it.
        /// </summary>
        private readonly string localFile = Path.GetTempFileName();

        public TeamsClientTests()
        {
            // These three values come back as the user's type, name and email.
            tenant.Me = new Graph.User { DisplayName = "Adele Vance", Mail = "adele.vance@contoso.onmicrosoft.com", UserType = "Member" };
            tenant.Organizations.Add(new Graph.Organization { Id = tenant.TenantId, DisplayName = "Contoso" });
            // Support is added before Design, and the tests expect the client to return the teams
            // in this order.
            var support = tenant.AddTeam("Support", "Support cases", Graph.TeamVisibilityType.Public);
            tenant.AddChannel(support.Id, "General");
            tenant.AddChannel(support.Id, "Captures", "Screenshots", Graph.ChannelMembershipType.Private);
            var design = tenant.AddTeam("Design");
            tenant.AddChannel(design.Id, "General");
            // Becomes the current tenant only after all teams and channels exist.
            Graph.InMemoryTenant.Current = tenant;

            // The token cache is written to the key's path under the token name before
            // ClientApplication is built to read from that same place.
            key.Cache.WriteToRegistry(key.FullPath, TeamsRegistryKey.TokenName);
            var application = new ClientApplication(TeamsRegistryKey.ClientId, key.FullPath, TeamsRegistryKey.TokenName);
            application.TryGetSilentToken();
            // Sign-in completes asynchronously, so the constructor polls Authenticated and fails
            // the test if WaitUntil gives up.
            Assert.True(TeamsRegistryKey.WaitUntil(() => application.Authenticated));
            // The client's Graph access goes through the signed-in public client app and its
            // scopes.
            application.GraphServiceClient = new Graph.GraphServiceClient(new InteractiveAuthenticationProvider(application.PublicClientApp, application.Scopes));
            client = new TeamsClient(application);
        }

        public void Dispose()
        {
            key.Dispose();
            // File.Delete does nothing for a missing file, so this is also fine after the test
            // that deletes it.
            File.Delete(localFile);
        }

        /// <summary>
        /// Loads the whole tree with GetUser(true) and picks the Captures channel of Support by
        /// name.
        /// </summary>
        private async Task<Channel> Captures() =>
            (await client.GetUser(true)).Organizations[0].Teams.Single(t => t.DisplayName == "Support").Channels.Single(c => c.DisplayName == "Captures");

        [Fact]
        public async Task GetUser_WithChildren_BuildsOrganizationTeamsAndChannels()
        {
            var user = await client.GetUser(true);

            Assert.Equal(("Member", "Adele Vance", "adele.vance@contoso.onmicrosoft.com"), (user.Type, user.DisplayName, user.Email));
            var organization = Assert.Single(user.Organizations);
            Assert.Equal("Contoso", organization.DisplayName);
            Assert.Equal(new[] { "Support", "Design" }, organization.Teams.Select(t => t.DisplayName));
            var support = organization.Teams[0];
            Assert.Equal(("Support cases", false, Graph.TeamVisibilityType.Public), (support.Description, support.IsArchived, support.Visibility.Value));
            Assert.Equal(new[] { "General", "Captures" }, support.Channels.Select(c => c.DisplayName));
            var captures = support.Channels[1];
            // The channel points back to the very team object that holds it.
            Assert.Same(support, captures.ParentTeam);
            Assert.Equal(Graph.ChannelMembershipType.Private, captures.MembershipType);
            Assert.Equal("Captures", captures.FilesFolder.Name);
            // The channel's files folder starts with no children.
            Assert.Empty(tenant.GetChildren(captures.FilesFolder.ParentReference.DriveId, captures.FilesFolder.Id));
        }

        [Fact]
        public async Task UpdateTeamsAndChannels_LoadTheJoinedTeamsAndTheirChannels()
        {
            // Without children the user still carries its teams, but no team has channels yet.
            var user = await client.GetUser();
            var organization = user.Organizations[0];
            Assert.All(organization.Teams, t => Assert.Empty(t.Channels));

            organization.Teams = await client.UpdateTeamsForOrganization(organization);
            Assert.Equal(new[] { "Support", "Design" }, organization.Teams.Select(t => t.DisplayName));
            Assert.All(organization.Teams, t => Assert.Empty(t.Channels));

            // The team passed in is filled in place and returned as the same object.
            var support = await client.UpdateChannelsForTeam(organization.Teams[0]);
            Assert.Same(organization.Teams[0], support);
            Assert.Equal(new[] { "General", "Captures" }, support.Channels.Select(c => c.DisplayName));
            Assert.All(support.Channels, c => Assert.Same(support, c.ParentTeam));

            await client.UpdateAllForTeamsUserChannels(user);
            // After UpdateAllForTeamsUserChannels the test expects 4 channels on Support, the 2
            // loaded before plus 2 more, and Design gets its single channel.
            Assert.Equal(4, support.Channels.Count);
            Assert.Equal(new[] { "General" }, organization.Teams[1].Channels.Select(c => c.DisplayName));
        }

        [Fact]
        public async Task CreateFolder_LoadsTheFilesFolderCreatesTheFolderThenReturnsIt()
        {
            var support = await client.UpdateChannelsForTeam((await client.GetUser()).Organizations[0].Teams[0]);
            var captures = support.Channels[1];

            var created = await client.CreateFolder(captures, "Recordings");
            // A second CreateFolder with the same name returns the item with the same id, and no
            // second folder appears.
            var again = await client.CreateFolder(captures, "Recordings");

            Assert.Equal("Captures", captures.FilesFolder.Name);
            Assert.NotNull(created.Folder);
            Assert.Equal(created.Id, again.Id);
            Assert.Equal(new[] { "Recordings" }, tenant.GetChildren(captures.FilesFolder.ParentReference.DriveId, captures.FilesFolder.Id).Select(i => i.Name));
        }

        [Fact]
        public async Task AddLargeFile_StoresTheFileInSlicesAndKeepsBothOnANameClash()
        {
            // 800 × 1000 = 800000 bytes from a Random seeded with 7, so every run uploads the same
            // content.
            var bytes = new byte[800 * 1000];
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(localFile, bytes);
            var captures = await Captures();

            var first = await client.AddLargeFile(captures, localFile, "capture.mp4", "Recordings");
            var second = await client.AddLargeFile(captures, localFile, "capture.mp4", "Recordings");

            // The second upload under the same name into the same folder is kept beside the first
            // as "capture 1.mp4".
            Assert.Equal(("capture.mp4", "capture 1.mp4"), (first.Name, second.Name));
            Assert.Equal(bytes, tenant.GetContent(first.ParentReference.DriveId, first.Id));
            Assert.Equal(bytes, tenant.GetContent(second.ParentReference.DriveId, second.Id));
            // The web address follows the channel folder, then the subfolder, then the file name.
            Assert.EndsWith("/Captures/Recordings/capture.mp4", first.WebUrl);
        }

        [Fact]
        public async Task AddLargeFile_WithoutTheLocalFile_ThrowsFileNotFoundException()
        {
            var captures = await Captures();
            // Deleting the file after the channel is loaded makes only the upload step meet the
            // missing file.
            File.Delete(localFile);

            await Assert.ThrowsAsync<FileNotFoundException>(() => client.AddLargeFile(captures, localFile, "capture.mp4"));
        }

        [Theory]
        [InlineData(TeamFileType.Image, "capture.png")]
        [InlineData(TeamFileType.Gif, "capture.gif")]
        [InlineData(TeamFileType.PlainText, "capture.txt")]
        public async Task AddFile_NamesTheFileByItsTypeAndStoresTheStream(TeamFileType type, string expectedName)
        {
            var captures = await Captures();
            var stream = new MemoryStream(Encoding.ASCII.GetBytes("skip|content"));
            // Position 5 skips "skip|", so the upload must start at the stream's current position
            // and store just "content".
            stream.Position = 5;

            var uploaded = await client.AddFile(captures, stream, type, "capture");

            Assert.Equal(expectedName, uploaded.Name);
            // With no folder given, the file lands directly in the channel's files folder.
            Assert.Equal(captures.FilesFolder.Id, uploaded.ParentReference.Id);
            Assert.Equal("content", Encoding.ASCII.GetString(tenant.GetContent(uploaded.ParentReference.DriveId, uploaded.Id)));
        }

        [Fact]
        public async Task PostChatMessageWithImageAttachment_PostsACardWhoseImageIsTheHostedContent()
        {
            var user = await client.GetUser(true);
            var support = user.Organizations[0].Teams[0];
            var captures = support.Channels[1];
            // The quotes in the file name and in the message must come through to the card text
            // unchanged.
            var uploaded = await client.AddFile(captures, new MemoryStream(new byte[] { 1, 2, 3 }), TeamFileType.Image, "the \"capture\"", "Screenshots");
            // These bytes must come back as the hosted content behind the card's image.
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47 };

            var webUrl = await client.PostChatMessageWithImageAttachment(support, captures, "See the \"capture\"\n", uploaded, png, 90, 160, "Open \"image\"");

            var message = Assert.Single(tenant.GetMessages(support.Id, captures.Id));
            Assert.Equal(webUrl, message.WebUrl);
            var attachment = Assert.Single(message.Attachments);
            // The message body refers to the card attachment by its id.
            Assert.Contains($"<attachment id=\"{attachment.Id}\">", message.Body.Content);
            var hosted = Assert.Single(message.HostedContents);
            Assert.Equal(png, hosted.ContentBytes);

            XElement card;
            // The card JSON is read as XML through the JSON mapping, so each property becomes an
            // element of the same name and the items of an array become child elements.
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(attachment.Content), XmlDictionaryReaderQuotas.Max))
            {
                card = XElement.Load(reader);
            }
            var body = card.Element("body").Elements().ToList();
            // The first two body elements hold the file name with its .png extension and the
            // message text, quotes and newline intact.
            Assert.Equal(new[] { "the \"capture\".png", "See the \"capture\"\n" }, body.Take(2).Select(e => (string)e.Element("text")));
            var image = body.Single(e => (string)e.Element("type") == "Image");
            // The image URL points relative to the message at the hosted content, through the
            // temporary id that content carries.
            Assert.Equal($"../hostedContents/{hosted.AdditionalData["@microsoft.graph.temporaryId"]}/$value", (string)image.Element("url"));
            // Clicking the image opens the uploaded file.
            Assert.Equal(uploaded.WebUrl, (string)image.Element("selectAction").Element("url"));
            var download = body.Single(e => (string)e.Element("type") == "ActionSet").Element("actions").Elements().Single();
            Assert.Equal("Open \"image\"", (string)image.Element("selectAction").Element("title"));
            Assert.Equal("Download \"image\"", (string)download.Element("title"));
            // The download action goes through the site's download page with SourceUrl set to the
            // file's web address.
            Assert.Equal("http://contoso.sharepoint.com/sites/Support/_layouts/download.aspx?SourceUrl=" + uploaded.WebUrl, (string)download.Element("url"));
        }

        [Fact]
        public async Task AGraphFailure_SurfacesAsNoInternetException()
        {
            // A random id names a team the tenant does not have, so the Graph request fails.
            var unknown = new Team { Id = Guid.NewGuid().ToString(), Channels = new System.Collections.Generic.List<Channel>() };

            await Assert.ThrowsAsync<NoInternetException>(() => client.UpdateChannelsForTeam(unknown));

            // Without a cached account every request is refused by Graph.
            var signedIn = client.ClientApplication.PublicClientApp;
            // Single() needs exactly one cached account; after removing it, a later call must
            // still end in NoInternetException.
            await signedIn.RemoveAsync((await signedIn.GetAccountsAsync()).Single());
            await Assert.ThrowsAsync<NoInternetException>(() => client.UpdateTeamsForOrganization(new Organization()));
        }
    }
}
