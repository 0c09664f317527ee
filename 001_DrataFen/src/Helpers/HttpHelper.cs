using DrataFen.Config;
using DrataFen.Zalsavex.Classes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ZALSAVEX.CallApplication.OutlookAddin.Models;
using Zalsavex.CallApplication.Model;
using Category = Zalsavex.CallApplication.Model.Category;
using Environment = Zalsavex.CallApplication.Model.Environment;
using Version = Zalsavex.CallApplication.Model.Version;

namespace DrataFen.Helpers
{
    /// <summary>
    /// Client of the Zalsavex report web service at AppConfig.zalsavex_base_url. Every request
    /// carries the logged-in user's credentials; bodies are JSON.
    /// </summary>
    public class HttpHelper
    {
        #region Request paths (relative to the base URL)
        private const string CurrentUserPath = "users/current";
        private const string UsersPath = "users";
        private const string ApplicationsPath = "applications";
        private const string EnvironmentsPath = "applications/{0}/environments";
        private const string VersionsPath = "applications/{0}/versions";
        private const string EnvironmentVersionsPath = "applications/{0}/environments/{1}/versions";
        private const string CategoriesPath = "categories";
        private const string SubCategoriesPath = "subcategories";
        private const string PrioritiesPath = "categories/{0}/priorities";
        private const string StatusesPath = "statuses";
        private const string SourcesPath = "sources";
        private const string CallsPath = "calls";
        private const string CallLogsPath = "calls/{0}/logs";
        private const string CallAttachmentsPath = "calls/{0}/attachments";
        #endregion

        private readonly HttpClient client;

        public HttpHelper(string userName, string password)
        {
            var handler = new HttpClientHandler
            {
                Credentials = new NetworkCredential(userName, password),
                PreAuthenticate = true
            };
            client = new HttpClient(handler)
            {
                BaseAddress = new Uri(AppConfig.zalsavex_base_url.TrimEnd('/') + "/")
            };
        }

        /// <summary>
        /// Asks the web service who the logged-in user is. On success the user becomes
        /// ZalsavexGlobals.CurrentUser (with CurrentUserId, and the support right when one of the
        /// user's roles is the supplier or support role) and true is returned; a refused log-in or
        /// an unreachable service gives false.
        /// </summary>
        public bool SetCanConnect()
        {
            try
            {
                var json = Task.Run(() => client.GetStringAsync(CurrentUserPath)).GetAwaiter().GetResult();
                var user = JObject.Parse(json);
                ZalsavexGlobals.CurrentUser = user.ToObject<UserLookupModel>();
                ZalsavexGlobals.CurrentUserId = ZalsavexGlobals.CurrentUser.Id;
                var roleIds = user["RoleIds"]?.ToObject<int[]>() ?? new int[0];
                ZalsavexGlobals.CurrentUserHasSupplierOrZalsavexSupportRight = roleIds.Contains(AppConfig.vnabcallapplication_solviviasupplierroleid)
                    || roleIds.Contains(AppConfig.vnabcallapplication_vnabsupportroleid);
                return true;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is JsonException)
            {
                return false;
            }
        }

        public Task<List<ZALSAVEXApplication>> GetZalsavexApplicationsAsync() => GetAsync<ZALSAVEXApplication>(ApplicationsPath);

        public Task<List<Environment>> GetEnvironmentsAsync(int applicationId) => GetAsync<Environment>(string.Format(EnvironmentsPath, applicationId));

        /// <summary>
        /// The versions of the application; with an environment, only those of that environment.
        /// </summary>
        public Task<List<Version>> GetVersionsAsync(int applicationId, int? environmentId = null)
        {
            return environmentId.HasValue
                ? GetAsync<Version>(string.Format(EnvironmentVersionsPath, applicationId, environmentId.Value))
                : GetAsync<Version>(string.Format(VersionsPath, applicationId));
        }

        public Task<List<Category>> GetCategoriesAsync() => GetAsync<Category>(CategoriesPath);

        public Task<List<Subcategory>> GetSubCategoriesAsync() => GetAsync<Subcategory>(SubCategoriesPath);

        public Task<List<Priority>> GetPrioritiesAsync(int categoryId) => GetAsync<Priority>(string.Format(PrioritiesPath, categoryId));

        public Task<List<Status>> GetStatussesAsync() => GetAsync<Status>(StatusesPath);

        public Task<List<Source>> GetSourcesAsync() => GetAsync<Source>(SourcesPath);

        public Task<List<UserLookupModel>> GetUsersAsync() => GetAsync<UserLookupModel>(UsersPath);

        public Task<List<Call>> GetCalls() => GetAsync<Call>(CallsPath);

        /// <summary>
        /// Creates a new report from the request, then attaches the files (each file's name with its
        /// bytes) to it. Returns the id of the new report.
        /// </summary>
        public async Task<int> CreateCallAsync(CallAddViewModel call, IEnumerable<KeyValuePair<string, byte[]>> attachments)
        {
            var id = await PostAsync<int>(CallsPath, call).ConfigureAwait(false);
            await AddAttachmentsAsync(id, attachments).ConfigureAwait(false);
            return id;
        }

        /// <summary>
        /// Adds a log text (with the chosen status and application) to an existing report, then
        /// attaches the files (each file's name with its bytes) to it.
        /// </summary>
        public async Task AddToCallAsync(int callId, int statusId, int applicationId, string log, IEnumerable<KeyValuePair<string, byte[]>> attachments)
        {
            var body = new { StatusId = statusId, ZALSAVEXApplicationId = applicationId, Log = log ?? string.Empty };
            await PostAsync<object>(string.Format(CallLogsPath, callId), body).ConfigureAwait(false);
            await AddAttachmentsAsync(callId, attachments).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the files in one multipart request, each under its file name.
        /// </summary>
        private async Task AddAttachmentsAsync(int callId, IEnumerable<KeyValuePair<string, byte[]>> attachments)
        {
            using (var content = new MultipartFormDataContent())
            {
                foreach (var attachment in attachments)
                {
                    content.Add(new ByteArrayContent(attachment.Value), "files", attachment.Key);
                }
                var response = await client.PostAsync(string.Format(CallAttachmentsPath, callId), content).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
            }
        }

        private async Task<List<T>> GetAsync<T>(string path)
        {
            var json = await client.GetStringAsync(path).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<T>>(json);
        }

        private async Task<T> PostAsync<T>(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(path, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
