using DrataFen.Helpers;
using DrataFen.Zalsavex.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;
using ZALSAVEX.CallApplication.OutlookAddin.Models;
using ZalsavexService;

namespace DrataFen.Tests
{
    /// <summary>
    /// The Zalsavex jobs through the program's HttpHelper against the web service stand-in.
    /// AppConfig reads zalsavex_base_url from the exe config of the current AppDomain and HttpHelper
    /// keeps the logged-in user in ZalsavexGlobals, so every test runs in its own AppDomain.
    /// </summary>
    public class ZalsavexTests
    {
        private static void InDomain(string exeConfig, Action<ZalsavexRunner> work)
        {
            var domain = AppDomain.CreateDomain(nameof(ZalsavexTests), null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = exeConfig });
            try
            {
                work((ZalsavexRunner)domain.CreateInstanceAndUnwrap(typeof(ZalsavexRunner).Assembly.FullName, typeof(ZalsavexRunner).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs the test in an AppDomain whose exe config points zalsavex_base_url at a free port on
        /// localhost, where ZalsavexRunner starts the stand-in.
        /// </summary>
        private static void Run(Func<InMemoryService, Task> test)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var baseUrl = $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            var exeConfig = Path.GetTempFileName();
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new XElement("add", new XAttribute("key", "zalsavex_base_url"), new XAttribute("value", baseUrl))))).Save(exeConfig);
            try
            {
                InDomain(exeConfig, runner => runner.Run(baseUrl, test));
            }
            finally
            {
                File.Delete(exeConfig);
            }
        }

        private static KeyValuePair<string, byte[]> Upload(string name, params byte[] bytes) => new KeyValuePair<string, byte[]>(name, bytes);

        [Fact]
        public void CreateLink_points_at_the_report_page_of_the_web_front_end()
        {
            // With App.config's address: the front end is the web service host without "-webservice".
            InDomain(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DrataFen.exe.config"), runner =>
                Assert.Equal("https://support.example/secured/CallView?id=42", runner.CreateLink(42)));
        }

        [Fact]
        public void Log_in_sets_the_current_user_and_the_support_right() => Run(service =>
        {
            Assert.True(new HttpHelper("anna", "secret").SetCanConnect());

            Assert.Equal("anna", ZalsavexGlobals.CurrentUser.Name);
            Assert.Equal(7, ZalsavexGlobals.CurrentUserId);
            Assert.True(ZalsavexGlobals.CurrentUserHasSupplierOrZalsavexSupportRight);
            return Task.CompletedTask;
        });

        [Fact]
        public void Create_a_report_with_a_capture_and_an_extra_file() => Run(async service =>
        {
            var helper = new HttpHelper("anna", "secret");
            // The lists the form loads for the chosen application, environment and category.
            Assert.Equal("Test", (await helper.GetEnvironmentsAsync(1)).Single().Name);
            Assert.Equal("1.1", (await helper.GetVersionsAsync(1, 2)).Single().Name);
            Assert.Equal("High", (await helper.GetPrioritiesAsync(5)).Single().Title);
            var call = new CallAddViewModel { ZALSAVEXApplicationId = 1, EnvironmentId = 2, Title = "Crash on start", CategoryId = 5, PriorityId = 6, DetectedInFullVersionId = 4, CreatedByUserId = 7, Description = "It stops." };

            var id = await helper.CreateCallAsync(call, new[] { Upload("capture.png", 1, 2, 3), Upload("notes.txt", 4, 5) });

            var report = service.Reports.Single();
            Assert.Equal(id, report.Id);
            Assert.Equal(JsonConvert.SerializeObject(call), report.Fields.ToString(Formatting.None));
            Assert.Equal(new[] { "capture.png", "notes.txt" }, report.Attachments.Select(a => a.Name));
            Assert.Equal(new byte[] { 1, 2, 3 }, report.Attachments[0].Bytes);
            Assert.Equal(new byte[] { 4, 5 }, report.Attachments[1].Bytes);
        });

        [Fact]
        public void Add_to_an_existing_report_stores_the_log_and_the_attachment() => Run(async service =>
        {
            service.Reports.Add(new Report { Id = 12, Fields = { ["Title"] = "Crash on start" } });
            var helper = new HttpHelper("anna", "secret");
            // The report is chosen from the list the form loads.
            var call = (await helper.GetCalls()).Single();
            Assert.Equal("Crash on start", call.Title);

            await helper.AddToCallAsync(call.Id, 8, 1, "Seen again.", new[] { Upload("capture.mp4", 6, 7) });

            var report = service.Reports.Single();
            var log = report.Logs.Single();
            Assert.Equal((8, 1, "Seen again."), (log.StatusId, log.ZALSAVEXApplicationId, log.Log));
            Assert.Equal("capture.mp4", report.Attachments.Single().Name);
            Assert.Equal(new byte[] { 6, 7 }, report.Attachments.Single().Bytes);
        });

        [Fact]
        public void Log_in_with_a_wrong_password_gives_false() => Run(service =>
        {
            Assert.False(new HttpHelper("anna", "wrong").SetCanConnect());
            return Task.CompletedTask;
        });

        [Fact]
        public void Adding_to_a_report_the_service_does_not_know_fails() => Run(service =>
            Assert.ThrowsAsync<HttpRequestException>(() => new HttpHelper("anna", "secret").AddToCallAsync(99, 8, 1, "Seen again.", new KeyValuePair<string, byte[]>[0])));
    }

    /// <summary>
    /// Runs inside a test's AppDomain. xunit's exceptions cannot leave it, so a failure comes back as
    /// an Exception with the failure's text.
    /// </summary>
    public class ZalsavexRunner : MarshalByRefObject
    {
        public string CreateLink(int id) => ZalsavexGlobals.CreateLink(id);

        /// <summary>
        /// Runs the test on the stand-in at the address, filled with user anna (role 3, the support
        /// role), application 1 with environment 2 and its version 4, and category 5 with priority 6.
        /// </summary>
        public void Run(string baseUrl, Func<InMemoryService, Task> test)
        {
            using (var service = new InMemoryService(baseUrl))
            {
                service.Users.Add(new User { Id = 7, Name = "anna", Password = "secret", RoleIds = new[] { 3 } });
                service.Applications.Add(new Application
                {
                    Id = 1,
                    Name = "Portal",
                    Environments = { new Named { Id = 2, Name = "Test" } },
                    Versions = { new AppVersion { Id = 3, Name = "1.0" }, new AppVersion { Id = 4, Name = "1.1", EnvironmentId = 2 } }
                });
                service.Categories.Add(new Category { Id = 5, Title = "Bug", Priorities = { new Titled { Id = 6, Title = "High" } } });
                try
                {
                    test(service).GetAwaiter().GetResult();
                }
                catch (Exception ex) when (!ex.GetType().IsSerializable)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
    }
}
