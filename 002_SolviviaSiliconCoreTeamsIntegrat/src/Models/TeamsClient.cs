/*
 * Reads the signed-in user's teams and channels through Microsoft Graph, uploads files to a
 * channel's files folder and posts Adaptive Card messages to channels. Every request goes through
 * the GraphServiceClient held by the wrapped ClientApplication, which must already be
 * authenticated and have that client set when TeamsClient is constructed. GetUser builds a
 * TeamsUser tree of one Organization with its Teams and, optionally, their Channels and files
 * folders; UpdateTeamsForOrganization and UpdateChannelsForTeam fill parts of that tree. Uploads
 * call CreateFolder first when a folder name is given, and CreateFolder loads and caches a
 * channel's FilesFolder when it is missing. Graph errors in most methods are rethrown as
 * NoInternetException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;

namespace Solvivia.SiliconCore.TeamsIntegration.Models
{
    public class TeamsClient
    {
        /// <summary>
        /// Reads through to ClientApplication on every access, so if the application's
        /// GraphServiceClient is replaced later, later calls use the new one; it returns null when
        /// ClientApplication is null.
        /// </summary>
        public GraphServiceClient GraphServiceClient {
            get
            {
                if (ClientApplication != null)
                { return ClientApplication.GraphServiceClient; }
                else
                    return null; }
        }
        public ClientApplication ClientApplication { get; set; }

        /// <summary>
        /// Throws NotAuthenticatedException when Authenticated is false and a plain Exception when
        /// GraphServiceClient is null; a null clientApplication throws NullReferenceException on
        /// the first check.
        /// </summary>
        public TeamsClient(ClientApplication clientApplication)
        {
            // Check if the client application is authenticated, we cannot create a teams client if it is not authenticated.
            if (!clientApplication.Authenticated)
            { throw new NotAuthenticatedException(); }
            else
            {
                if (clientApplication.GraphServiceClient == null)
                { throw new Exception("Graph service client not set. Please set this first by using your preffered authentication provider."); }
            }

            this.ClientApplication = clientApplication;
        }

        /// <summary>
        /// Updates the user to load the proper organizations, teams, and channels that it belongs to
        /// </summary>
        /// <param name="teamsUser"></param>
        /// <returns></returns>
        public async Task<TeamsUser> UpdateAllForTeamsUserChannels(TeamsUser teamsUser)
        {
            // Teams are handled one after another, each awaiting its channel request before the
            // next starts; a failure in any team stops the loop and leaves earlier teams already
            // updated.
            foreach (var org in teamsUser.Organizations)
            {
                foreach (var team in org.Teams)
                {
                    // Appends to team.Channels without clearing it, so running this twice on the
                    // same user lists every channel twice.
                    await UpdateChannelsForTeam(team);
                }
            }

            // Returns the same instance it was given, changed in place.
            return teamsUser;
        }

        /// <summary>
        /// Updates the teams for a specified organization
        /// </summary>
        /// <param name="organization"></param>
        /// <returns></returns>
        public async Task<List<Team>> UpdateTeamsForOrganization(Organization organization)
        {
            // Returns every team the signed-in user joined, from the first result page only. Each
            // team has an empty Channels list. Like the other methods, a Graph error surfaces as
            // NoInternetException.
            try
            {
                Random random = new Random();
                // Unlike GetOrganizations, no Select is applied here, so Graph returns its default
                // set of team properties.
                IUserJoinedTeamsCollectionPage teams =
                await GraphServiceClient
                .Me
                .JoinedTeams
                .Request()
                .GetAsync();
                List<Team> newListOfTeams = new List<Team>();
                foreach (var team in teams)
                {
                    // A missing IsArchived becomes false through GetValueOrDefault.
                    newListOfTeams.Add(new Team()
                    {
                        Id = team.Id,
                        DisplayName = team.DisplayName,
                        Description = team.Description,
                        WebUrl = team.WebUrl,
                        IsArchived = team.IsArchived.GetValueOrDefault(),
                        Channels = new List<Channel>(),
                        Visibility = team.Visibility
                    });
                }

                return newListOfTeams;
            }
            catch (Exception)
            {
                throw new NoInternetException();
            }
        }

        /// <summary>
        /// Gets additional information from Graph API for the channel.
        /// </summary>
        /// <param name="team">The team object that was returned from GetOrganizationsByUser</param>
        /// <returns></returns>
        public async Task<Team> UpdateChannelsForTeam(Team team)
        {
            Random random = new Random();
            try
            {
                // Select limits the response to the six fields copied below; FilesFolder is not
                // requested, so channels added here keep a null FilesFolder until CreateFolder
                // loads it. Only the first page of channels is read.
                var response = await GraphServiceClient
                                    .Teams[team.Id]
                                     .Channels
                                     .Request()
                                     .Select(m => new
                                     {
                                         m.DisplayName,
                                         m.Description,
                                         m.WebUrl,
                                         m.Email,
                                         m.MembershipType,
                                         m.Id

                                     })
                                     .GetAsync();

                foreach (var channel in response)
                {
                    // ParentTeam points at the team passed in, which CreateFolder needs when it
                    // looks up the channel's files folder; a null team.Channels list throws here
                    // and turns into NoInternetException.
                    team.Channels.Add(new Channel()
                    {
                        Id = channel.Id,
                        ParentTeam = team,
                        DisplayName = channel.DisplayName,
                        Description = channel.Description,
                        Email = channel.Email,
                        WebUrl = channel.WebUrl,
                        MembershipType = channel.MembershipType
                    });
                }
                return team;
            }
            catch (Exception ex)
            {
                // Any error, from Graph or from the list update above, reaches the caller as
                // NoInternetException.
                throw new NoInternetException();
            }
        }

        /// <summary>
        /// Gets the structured object for the current user
        /// </summary>
        /// <param name="includeChildren">Will include the children when building the teams profile.</param>
        /// <returns></returns>
        public async Task<TeamsUser> GetUser(bool includeChildren = false)
        {
            try
            {
                // Get User's display name and email address
                var user = await GraphServiceClient.Me.Request().Select(u => new { u.UserType, u.Mail, u.DisplayName }).GetAsync();

                // GetOrganizations is awaited inside the initializer, so its NoInternetException
                // is caught below and replaced by a new one.
                TeamsUser profile = new TeamsUser
                {
                    Type = user.UserType,
                    DisplayName = user.DisplayName,
                    Email = user.Mail,
                    Organizations = await GetOrganizations(includeChildren)
                };
                return profile;
            }
            catch (Exception ex)
            {
                throw new NoInternetException();
            }

        }


        /// <summary>
        /// Posts one channel message whose visible content is an Adaptive Card showing the file
        /// name, the text, the image and a download button, and returns the WebUrl of the created
        /// message. Links are built from attachment.WebUrl, and the image itself travels as hosted
        /// content unless the tooltip excludes it below.
        /// </summary>
        public async Task<string> PostChatMessageWithImageAttachment(Team team, Channel channel, string text, DriveItem attachment, byte[] imgAsByte, int imgHeight, int imgWidth, string clickImageToolTip)
        {
            // The body's attachment tag must match the attachment Id, and the hosted content's
            // temporaryId must match the path in the card's image url; each pair reads the same
            // variable, so they stay equal.
            Guid hostedContentGuid = default;
            Guid attachmentGuid = default;
           
            var hostedContentCollection = new ChatMessageHostedContentsCollectionPage
            {
                 
                new ChatMessageHostedContent
                {
                    ContentBytes = imgAsByte,
                    ContentType = "image/png",
                    AdditionalData = new Dictionary<string, object>
                    {
                        {"@microsoft.graph.temporaryId", hostedContentGuid}
                    }
                }
            };


            // Relative reference to the hosted content by its temporaryId, placed as the card
            // image's url.
            var urlAsString = $@"../hostedContents/{hostedContentGuid}/$value";

            var uri = new UriBuilder(attachment.WebUrl).Uri;

            // The scheme is always http, whatever scheme the WebUrl used.
            Uri baseUri = new Uri("http://" + uri.Host + "/");

            Uri secondLevelUri = new Uri(baseUri, uri.Segments[1]);

            Uri thirdLevelUri = new Uri(secondLevelUri, uri.Segments[2]);

            Uri downloadLinkUri = new Uri(thirdLevelUri, "_layouts/download.aspx?SourceUrl=" + attachment.WebUrl);

            string downloadLink = downloadLinkUri.AbsoluteUri;
            // Every occurrence of Open is replaced, so the tooltip "Open image" gives the button
            // title "Download image".
            string downloadTitle = clickImageToolTip.Replace("Open", "Download");

            var jsonPayload = "";


            // The file name, the user's text and the titles are JSON-escaped; the URLs are already
            // escaped.
            jsonPayload = $@"{{
    ""$schema"": ""http://adaptivecards.io/schemas/adaptive-card.json"",
    ""type"": ""AdaptiveCard"",
    ""version"": ""1.2"",
    ""body"": [
        {{
            ""type"": ""TextBlock"",
            ""text"": ""{System.Web.HttpUtility.JavaScriptStringEncode(attachment.Name)}"",
            ""size"": ""Large"",
            ""weight"": ""Bolder"",
            ""separator"": false,
            ""isSubtle"": true
        }},
        {{
            ""type"": ""TextBlock"",
            ""text"": ""{System.Web.HttpUtility.JavaScriptStringEncode(text)}"",
            ""isSubtle"": true,
            ""spacing"": ""Small"",
            ""wrap"": true,
            ""fontType"": ""Default"",
            ""separator"": false
        }},
        {{
            ""type"": ""Image"",
            ""url"": ""{urlAsString}"",
            ""selectAction"": {{
                ""type"": ""Action.OpenUrl"",
     ""title"": ""{System.Web.HttpUtility.JavaScriptStringEncode(clickImageToolTip)}"",
  ""url"": ""{attachment.WebUrl}""
  }},
            ""spacing"": ""Medium""
        }},
  {{
            ""type"": ""ActionSet"",
            ""actions"": [
                {{
                    ""type"": ""Action.OpenUrl"",
                    ""title"": ""{System.Web.HttpUtility.JavaScriptStringEncode(downloadTitle)}"",
    ""url"": ""{downloadLink}"",
  ""spacing"": ""Medium""
  }}
            ],
            ""separator"": false,
            ""spacing"": ""Large""
        }}, 
      {{
            ""type"": ""TextBlock"",
            ""text"": ""Powered by [Snapshot Studio](https://snapshot-studio.example/) "",
            ""wrap"": true,
            ""separator"": false,
            ""spacing"": ""Large"",
            ""size"": ""Small"",
            ""isSubtle"": true,
            ""style"": """"
        }}
            ]
}}";

            // The body holds only the attachment tag, so the card appears in its place; subject,
            // content url, name and thumbnail are left null.
            ChatMessage chatMessage = new ChatMessage
            {
                Subject = null,
                Body = new ItemBody
                {
                    ContentType = BodyType.Html,
                    Content = String.Format(@"<attachment id=""{0}""></attachment>", attachmentGuid)
                },
                Attachments = new List<ChatMessageAttachment>
                        {
                            new ChatMessageAttachment
                            {
                                // The whole card JSON is sent as the Content string under the
                                // Adaptive Card content type.
                                Id = $"{attachmentGuid}",
                                ContentType = "application/vnd.microsoft.card.adaptive",
                                ContentUrl = null,
                                Content = jsonPayload ?? "",
                                Name = null,
                                ThumbnailUrl = null
                            }
                        }
            };
            // When the tooltip is exactly "Open MP44", the hosted image is not attached, while the
            // card's image url still refers to its temporaryId.
            if (clickImageToolTip != "Open MP44")
            {
                chatMessage.HostedContents = hostedContentCollection;
            }

            try
            {
                // A null team or channel Id becomes an empty path segment; only errors in this
                // request and in reading WebUrl are turned into NoInternetException.
                var sentMessage = await GraphServiceClient.Teams[team.Id ?? ""].Channels[channel.Id ?? ""].Messages.Request().AddAsync(chatMessage);

            return sentMessage.WebUrl;
        }
            catch (Exception ex)
            {
                throw new NoInternetException();
            }
        }
        /// <summary>
        /// Uploads a file from disk in slices through a resumable upload session, into folderName
        /// under the channel's files folder or into the files folder itself. A missing path throws
        /// FileNotFoundException before any request; an unsuccessful upload or a ServiceException
        /// during the upload returns null, while other errors become NoInternetException.
        /// </summary>
        public async Task<DriveItem> AddLargeFile(Channel channel, string pathToFile, string fileNameWithExtension, string folderName = "")
        {
            if (System.IO.File.Exists(pathToFile))
            {
                try
                {
                    using (var stream = System.IO.File.OpenRead(pathToFile))
                    {

                        DriveItem folderDriveItem = null;

                        if (!String.IsNullOrEmpty(folderName))
                        {
                            folderDriveItem = await CreateFolder(channel, folderName);
                        }
                        // Falls back to channel.FilesFolder both when no folder name was given and
                        // when CreateFolder returned null; if FilesFolder was never loaded and no
                        // folder name was given, reading ParentReference throws and surfaces as
                        // NoInternetException.
                        var targetFolder = folderDriveItem ?? channel.FilesFolder;
                        //Create uploadable properties
                        var uploadProps = new DriveItemUploadableProperties
                        {
                            ODataType = null,
                            AdditionalData = new Dictionary<string, object>
                            {
                                { "@microsoft.graph.conflictBehavior","rename"}
                            }
                        };

                        //Setup
                        var uploadSession = await GraphServiceClient.Drives[targetFolder.ParentReference.DriveId]
                                                .Items[targetFolder.Id]
                                                .ItemWithPath(fileNameWithExtension)
                                                .CreateUploadSession(uploadProps)
                                                .Request()
                                                .PostAsync();
                        // Slices of 320 KiB; a 1,000,000-byte file is sent as three slices of
                        // 327,680 bytes and a last one of 16,960 bytes.
                        int maxSliceSize = 320 * 1024;
                        var fileUploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, stream, maxSliceSize);
                        var totalLength = stream.Length;
                        // Each progress report writes the bytes sent so far and the file length to
                        // the console.
                        var progress = new Progress<long>(p =>
                        {
                            Console.WriteLine(String.Format("Uploaded {0} bytes of {1} bytes", p, totalLength));
                        });

                        try
                        {
                            // The second argument caps the tries per slice at three before the
                            // upload gives up.
                            var uploadResult = await fileUploadTask.UploadAsync(progress, 3);


                            if (uploadResult.UploadSucceeded)
                            {
                                return uploadResult.ItemResponse;
                            }
                            else
                            { return null; }
                        }
                        catch (ServiceException ex)
                        {
                            return null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new NoInternetException();
                }

            }
            else
            {
                throw new System.IO.FileNotFoundException();
            }
        }

        /// <summary>
        /// Uploads a whole stream in one PUT request, naming the file from fileNameWithoutExtension
        /// plus an extension chosen by teamFileType, into folderName or the channel's files folder.
        /// Any failure, including a null FilesFolder, becomes NoInternetException.
        /// </summary>
        public async Task<DriveItem> AddFile(Channel channel, System.IO.Stream stream, TeamFileType teamFileType, string fileNameWithoutExtension, string folderName = "")
        {
            try
            {


                DriveItem folderDriveItem = null;

                if (!String.IsNullOrEmpty(folderName))
                {
                    folderDriveItem = await CreateFolder(channel, folderName);
                }
                string fileName = "";
                // An enum value outside these three cases leaves fileName as an empty string.
                switch (teamFileType)
                {

                    case TeamFileType.Image:
                        fileName = $@"{fileNameWithoutExtension}.png";
                        break;
                    case TeamFileType.Gif:
                        fileName = $@"{fileNameWithoutExtension}.gif";
                        break;
                    case TeamFileType.PlainText:
                        fileName = $@"{fileNameWithoutExtension}.txt";
                        break;
                }

                DriveItem uploadedFile;
                using (System.IO.Stream ms = new System.IO.MemoryStream()) //using old ways because they apparantly still work in core.
                {
                    // CopyToAsync starts at the caller's current position, so bytes the caller
                    // already read from the stream are not uploaded.
                    await stream.CopyToAsync(ms);
                    // Rewinds so Read below fills buf from the first copied byte.
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    Byte[] buf = new Byte[ms.Length];
                    ms.Read(buf, 0, buf.Length);
                    // Read left the position at the end; without this reset PutAsync would send no
                    // bytes.
                    ms.Position = 0;
                    // A null result from CreateFolder also falls through to the files folder
                    // branch.
                    if (folderDriveItem != null)
                    {
                        uploadedFile = await GraphServiceClient
                                            .Drives[folderDriveItem.ParentReference.DriveId]
                                            .Items[folderDriveItem.Id]
                                            .ItemWithPath($@"{fileName}")
                                            .Content
                                            .Request()
                                            .PutAsync<DriveItem>(ms);
                    }
                    else
                    {
                        // Needs channel.FilesFolder already loaded; when folderName is empty
                        // nothing in this method loads it.
                        uploadedFile = await GraphServiceClient
                                            .Drives[channel.FilesFolder.ParentReference.DriveId]
                                            .Items[channel.FilesFolder.Id]
                                            .ItemWithPath($@"{fileName}")
                                            .Content
                                            .Request()
                                            .PutAsync<DriveItem>(ms);

                    }


                    ms.Dispose();
                }
                return uploadedFile;
            }
            catch (Exception ex)
            {
                throw new NoInternetException();
            }
        }
        /// <summary>
        /// Returns the DriveItem for folderName directly under the channel's files folder, creating
        /// it when needed. It loads channel.FilesFolder through ParentTeam.Id on first use and
        /// stores it on the channel, which the upload methods then rely on. Creation uses conflict
        /// behavior fail, so when the folder already exists the create throws and the catch looks
        /// it up by name instead; null is returned when no child matches.
        /// </summary>
        public async Task<DriveItem> CreateFolder(Channel channel, string folderName)
        {
            try
            {
                if (channel.FilesFolder == null)
                {
                    // Select keeps Id and ParentReference, whose DriveId every later drive request
                    // here and in the uploads needs.
                    channel.FilesFolder = await GraphServiceClient
                                                .Teams[channel.ParentTeam.Id]
                                                .Channels[channel.Id]
                                                .FilesFolder
                                                .Request()
                                                .Select(m => new
                                                {
                                                    m.Id,
                                                    m.ParentReference,
                                                    m.Name

                                                })
                                                .GetAsync();
                }
                DriveItem folderDriveItem = null;

                DriveItem folder = new DriveItem
                {
                    Name = folderName,
                    Folder = new Microsoft.Graph.Folder
                    {
                    },
                    AdditionalData = new Dictionary<string, object>()
                {
                    {"@microsoft.graph.conflictBehavior", "fail"}
                }
                };
                // Any error from the create, not only a name conflict, leads to the lookup below.
                try
                {
                    folderDriveItem = await GraphServiceClient
                                .Drives[channel.FilesFolder.ParentReference.DriveId]
                                .Items[channel.FilesFolder.Id]
                                .Children
                                .Request()
                                .AddAsync(folder);


                }
                catch
                {
                    // If the lookup also fails, the outer catch turns that into
                    // NoInternetException.
                    IDriveItemChildrenCollectionPage children;

                    children = await GraphServiceClient
                                .Drives[channel.FilesFolder.ParentReference.DriveId]
                                .Items[channel.FilesFolder.Id]
                                .Children
                                .Request()
                                .GetAsync();

                    // String equality here is ordinal and case-sensitive, and only the first page
                    // of children is searched.
                    folderDriveItem = children.FirstOrDefault(x => x.Name == folderName);
                }

                return folderDriveItem;
            }
            catch (Exception ex)
            {
                throw new NoInternetException();
            }
        }

        /// <summary>
        /// Builds a one-element list: a single Organization named after the first organization
        /// Graph returns, holding every joined team from the first result page. With
        /// includeChildren each team also gets its channels and each channel its files folder, each
        /// request awaited in turn, so the number of requests grows with the number of channels.
        /// </summary>
        private async Task<List<Organization>> GetOrganizations(bool includeChildren)
        {
            try
            {
                var random = new Random();
                List<Organization> joinedOrganizations = new List<Organization>();
                // Select keeps just the six fields copied into each Team below.
                IUserJoinedTeamsCollectionPage myTeams =
                 await GraphServiceClient
                        .Me
                        .JoinedTeams
                        .Request()
                        .Select(m => new
                        {

                            m.DisplayName,
                            m.Description,
                            m.WebUrl,
                            m.IsArchived,
                            m.Id,
                            m.Visibility

                        })
                        .GetAsync();

                List<Team> teamsForOrg = new List<Team>();
                foreach (var team in myTeams)
                {
                    List<Channel> channelsForTeam = new List<Channel>();
                    // Without includeChildren each team gets an empty, non-null Channels list,
                    // which UpdateChannelsForTeam can later append to.
                    if (includeChildren)
                    {
                        var channels = await GraphServiceClient
                                           .Teams[team.Id]
                                           .Channels
                                           .Request()
                                           .Select(m => new
                                           {
                                               m.DisplayName,
                                               m.Description,
                                               m.WebUrl,
                                               m.Email,
                                               m.MembershipType,
                                               m.Id

                                           })
                                           .GetAsync();

                        var defaultChannel = await GraphServiceClient
                                                .Teams[team.Id]
                                                .PrimaryChannel
                                                .Request()
                                                 .Select(x => x.Id)
                                                .GetAsync();
                        foreach (var channel in channels)
                        {
                            // Loading the files folder here lets uploads and CreateFolder use it
                            // without another request; ParentReference carries the DriveId they
                            // need.
                            var filesFolderDriveItem = await GraphServiceClient
                                                            .Teams[team.Id]
                                                            .Channels[channel.Id]
                                                            .FilesFolder
                                                            .Request()
                                                             .Select(m => new
                                                             {
                                                                 m.Id,
                                                                 m.ParentReference,
                                                                 m.Name

                                                             })
                                                            .GetAsync();

                            channelsForTeam.Add(
                                new Channel
                                {
                                    Id = channel.Id,
                                    DisplayName = channel.DisplayName,
                                    Description = channel.Description,
                                    Email = channel.Email,
                                    WebUrl = channel.WebUrl,
                                    FilesFolder = filesFolderDriveItem,
                                    MembershipType = channel.MembershipType
                                }
                                );
                        }
                    }
                    Team teamForGroup = new Team()
                    {
                        Id = team.Id,
                        DisplayName = team.DisplayName,
                        Description = team.Description,
                        WebUrl = team.WebUrl,
                        IsArchived = team.IsArchived.GetValueOrDefault(),
                        Channels = channelsForTeam,
                        Visibility = team.Visibility
                    };
                    // ParentTeam is set only after the Team exists, because the channels were
                    // created before it; CreateFolder reads ParentTeam.Id.
                    foreach (var channel in teamForGroup.Channels)
                    {
                        channel.ParentTeam = teamForGroup;
                    }

                    teamsForOrg.Add(teamForGroup);
                }

                var defaultOrg = await
                    GraphServiceClient
                        .Organization
                        .Request()
                        .GetAsync();
                // First throws when Graph returns no organization, and the catch turns that into
                // NoInternetException.
                var firstOrg = defaultOrg.First();


                joinedOrganizations.Add(new Organization()
                {
                    DisplayName = firstOrg.DisplayName,
                    Teams = teamsForOrg
                });


                return joinedOrganizations;
            }
            catch (Exception ex)
            {
                throw new NoInternetException();
            }
        }

    }
}
