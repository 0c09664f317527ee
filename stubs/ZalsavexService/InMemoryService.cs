// Stands in for the Zalsavex report web service (AppConfig.zalsavex_base_url), which cannot be
// reached here: an HttpListener on the prefix its caller gives (http://localhost:<port>/) that
// answers exactly the requests the program's HttpHelper makes, in the JSON shapes HttpHelper and the
// model classes read. It answers from the records its caller fills and keeps the reports it is sent,
// with their logs and files. A request without Basic credentials of one of its users gets 401 with
// WWW-Authenticate: Basic; an unknown route, id or report gets 404.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ZalsavexService
{
    public class InMemoryService : IDisposable
    {
        /// <summary>The answer of a request that stored something and has nothing to say.</summary>
        private static readonly object NoContent = new object();

        private readonly HttpListener listener = new HttpListener();
        private readonly string root;
        private volatile bool disposed;

        /// <summary>Starts answering on the prefix.</summary>
        public InMemoryService(string prefix)
        {
            root = new Uri(prefix).AbsolutePath;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public List<User> Users { get; } = new List<User>();
        public List<Application> Applications { get; } = new List<Application>();
        public List<Category> Categories { get; } = new List<Category>();
        public List<Titled> Subcategories { get; } = new List<Titled>();
        public List<Titled> Statuses { get; } = new List<Titled>();
        public List<Titled> Sources { get; } = new List<Titled>();

        /// <summary>The reports, each under its id; a new one gets the next id.</summary>
        public List<Report> Reports { get; } = new List<Report>();

        public void Dispose()
        {
            // Under Mono a closed listener still reports IsListening.
            disposed = true;
            listener.Close();
        }

        /// <summary>Answers one request after the other until the service is disposed.</summary>
        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (disposed || !listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            var authorization = context.Request.Headers["Authorization"];
            var user = Users.FirstOrDefault(u => authorization == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(u.Name + ":" + u.Password)));
            var answer = user == null ? null : Route(context.Request, user);
            if (user == null)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"Zalsavex\"");
            }
            else if (answer == null)
            {
                response.StatusCode = 404;
            }
            else if (answer == NoContent)
            {
                response.StatusCode = 204;
            }
            else
            {
                var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                response.ContentType = "application/json; charset=utf-8";
                response.OutputStream.Write(json, 0, json.Length);
            }
            response.Close();
        }

        /// <summary>
        /// The answer to the user's request, or null for an unknown route or id. Ids in the path
        /// are matched as "#".
        /// </summary>
        private object Route(HttpListenerRequest request, User user)
        {
            var path = request.Url.AbsolutePath.Substring(root.Length).Trim('/');
            var ids = Regex.Matches(path, @"\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
            switch (request.HttpMethod + " " + Regex.Replace(path, @"\d+", "#"))
            {
                case "GET users/current":
                    return new { user.Id, user.Name, user.RoleIds };
                case "GET users":
                    return Users.Select(u => new { u.Id, u.Name });
                case "GET applications":
                    return Applications;
                case "GET applications/#/environments":
                    return Find(Applications, ids[0])?.Environments;
                case "GET applications/#/versions":
                    return Find(Applications, ids[0])?.Versions;
                case "GET applications/#/environments/#/versions":
                    var application = Find(Applications, ids[0]);
                    return Find(application?.Environments, ids[1]) == null ? null : application.Versions.Where(v => v.EnvironmentId == ids[1]);
                case "GET categories":
                    return Categories;
                case "GET subcategories":
                    return Subcategories;
                case "GET categories/#/priorities":
                    return Find(Categories, ids[0])?.Priorities;
                case "GET statuses":
                    return Statuses;
                case "GET sources":
                    return Sources;
                case "GET calls":
                    return Reports.Select(r => new { r.Id, Title = (string)r.Fields["Title"] });
                case "POST calls":
                    var report = new Report { Id = Reports.Select(r => r.Id).DefaultIfEmpty().Max() + 1, Fields = JObject.Parse(ReadText(request)) };
                    Reports.Add(report);
                    return report.Id;
                case "POST calls/#/logs":
                    return Store(ids[0], r => r.Logs.Add(JsonConvert.DeserializeObject<ReportLog>(ReadText(request))));
                case "POST calls/#/attachments":
                    return Store(ids[0], r => r.Attachments.AddRange(ReadFiles(request)));
                default:
                    return null;
            }
        }

        private static T Find<T>(IEnumerable<T> records, int id) where T : Entity
        {
            return records?.FirstOrDefault(r => r.Id == id);
        }

        /// <summary>Adds to a known report; null for an unknown one.</summary>
        private object Store(int reportId, Action<Report> add)
        {
            var report = Find(Reports, reportId);
            if (report == null)
            {
                return null;
            }
            add(report);
            return NoContent;
        }

        private static string ReadText(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The files of a multipart/form-data body, each under the file name of its
        /// Content-Disposition.
        /// </summary>
        private static List<Attachment> ReadFiles(HttpListenerRequest request)
        {
            var boundary = MediaTypeHeaderValue.Parse(request.ContentType).Parameters.Single(p => p.Name == "boundary").Value.Trim('"');
            var delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            var headersEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            byte[] body;
            using (var stream = new MemoryStream())
            {
                // The line break in front of the first delimiter makes every delimiter alike.
                stream.Write(headersEnd, 0, 2);
                request.InputStream.CopyTo(stream);
                body = stream.ToArray();
            }
            var files = new List<Attachment>();
            // Each delimiter is followed by a line break and a part, the last one by "--". A body
            // without files holds the closing delimiter right after the first one's line break.
            var position = IndexOf(body, delimiter, 0) + delimiter.Length;
            while (body[position] != '-' && IndexOf(body, delimiter, position) != position + 2)
            {
                var contentStart = IndexOf(body, headersEnd, position) + headersEnd.Length;
                var contentEnd = IndexOf(body, delimiter, contentStart);
                var headers = Encoding.UTF8.GetString(body, position, contentStart - position);
                var disposition = ContentDispositionHeaderValue.Parse(Regex.Match(headers, @"Content-Disposition:(.*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim());
                var bytes = new byte[contentEnd - contentStart];
                Array.Copy(body, contentStart, bytes, 0, bytes.Length);
                files.Add(new Attachment { Name = (disposition.FileNameStar ?? disposition.FileName).Trim('"'), Bytes = bytes });
                position = contentEnd + delimiter.Length;
            }
            return files;
        }

        private static int IndexOf(byte[] data, byte[] value, int start)
        {
            for (var i = start; i <= data.Length - value.Length; i++)
            {
                var length = 0;
                while (length < value.Length && data[i + length] == value[length])
                {
                    length++;
                }
                if (length == value.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
