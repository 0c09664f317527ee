using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Microsoft.Graph.Auth;
using Microsoft.Win32;
using MsalTokenCache;
using Solvivia.SiliconCore.TeamsIntegration.Models;

namespace TeamsExample
{
    /// <summary>
    /// The Teams library's example: signs in from a prepared token cache, loads the user's teams and
    /// channels from the stand-in tenant, uploads the file given on the command line into a folder of
    /// a channel and posts it there as a card with a PNG preview.
    /// Usage: mono TeamsExample.exe &lt;file to upload&gt;
    /// </summary>
    public static class Program
    {
        private const string ClientId = "3f0e5a5c-7d1b-4c57-9d0e-2b8e4f6a9c11";
        private const string RegistryKey = @"HKEY_CURRENT_USER\Software\TeamsIntegrationExample";
        private const string TokenName = "TeamsToken";

        public static int Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: mono TeamsExample.exe <file to upload>");
                return 1;
            }

            // What an interactive sign-in would have left behind: the signed-in account in the
            // registry token cache.
            new SignedInTokenCache(ClientId, "adele.vance@contoso.onmicrosoft.com", "Adele Vance", "user.read").WriteToRegistry(RegistryKey, TokenName);

            // The stand-in tenant that Graph requests are answered from.
            var tenant = new Microsoft.Graph.InMemoryTenant("contoso");
            tenant.Me = new Microsoft.Graph.User { DisplayName = "Adele Vance", Mail = "adele.vance@contoso.onmicrosoft.com", UserType = "Member" };
            tenant.Organizations.Add(new Microsoft.Graph.Organization { Id = tenant.TenantId, DisplayName = "Contoso" });
            var team = tenant.AddTeam("Support Desk", "Screenshots and recordings for support cases");
            tenant.AddChannel(team.Id, "General");
            tenant.AddChannel(team.Id, "Captures");
            Microsoft.Graph.InMemoryTenant.Current = tenant;

            try
            {
                var clientApplication = new ClientApplication(ClientId, RegistryKey, TokenName);
                clientApplication.TryGetSilentToken();
                for (int waited = 0; !clientApplication.Authenticated && waited < 100; waited++)
                {
                    Thread.Sleep(100);
                }
                Console.WriteLine($"Signed in: {clientApplication.Authenticated}");

                // As TeamsIntegrationInitial creates them.
                var authProvider = new InteractiveAuthenticationProvider(clientApplication.PublicClientApp, clientApplication.Scopes);
                clientApplication.GraphServiceClient = new Microsoft.Graph.GraphServiceClient(authProvider);
                var teamsClient = new TeamsClient(clientApplication);

                var user = teamsClient.GetUser(true).Result;
                Console.WriteLine($"User: {user.DisplayName} <{user.Email}> ({user.Type})");
                foreach (var organization in user.Organizations)
                {
                    Console.WriteLine($"Organization: {organization.DisplayName}");
                    foreach (var joinedTeam in organization.Teams)
                    {
                        Console.WriteLine($"  Team: {joinedTeam.DisplayName}");
                        foreach (var channel in joinedTeam.Channels)
                        {
                            Console.WriteLine($"    Channel: {channel.DisplayName}");
                        }
                    }
                }

                var targetTeam = user.Organizations[0].Teams[0];
                var targetChannel = targetTeam.Channels.Find(c => c.DisplayName == "Captures");
                var uploaded = teamsClient.AddLargeFile(targetChannel, args[0], Path.GetFileName(args[0]), "Example uploads").Result;
                Console.WriteLine($"Uploaded: {uploaded.WebUrl}");

                byte[] png;
                using (var bitmap = new Bitmap(160, 90))
                using (var graphics = Graphics.FromImage(bitmap))
                using (var stream = new MemoryStream())
                {
                    graphics.Clear(Color.SteelBlue);
                    bitmap.Save(stream, ImageFormat.Png);
                    png = stream.ToArray();
                }
                var messageUrl = teamsClient.PostChatMessageWithImageAttachment(targetTeam, targetChannel, "Uploaded by the example", uploaded, png, 90, 160, "Open image").Result;
                Console.WriteLine($"Message: {messageUrl}");
                return 0;
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(RegistryKey.Replace(@"HKEY_CURRENT_USER\", string.Empty), false);
            }
        }
    }
}
