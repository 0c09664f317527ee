// Stands in for the records of the Zalsavex report web service, which cannot be reached here: what
// InMemoryService holds and answers from. A caller fills users, applications with their
// environments and versions, categories with their priorities, subcategories, statuses and sources;
// reports come from the requests. Listed, a record has the shape the program's model classes read
// (Id with Name or Title); what only the service knows is not serialized.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ZalsavexService
{
    public class Entity
    {
        public int Id { get; set; }
    }

    /// <summary>An environment, and the base of the other records listed with a name.</summary>
    public class Named : Entity
    {
        public string Name { get; set; }
    }

    /// <summary>A priority, subcategory, status or source, and the base of a category.</summary>
    public class Titled : Entity
    {
        public string Title { get; set; }
    }

    /// <summary>A user, who logs in with Name and Password.</summary>
    public class User : Named
    {
        public string Password { get; set; }
        public int[] RoleIds { get; set; } = new int[0];
    }

    public class Application : Named
    {
        [JsonIgnore]
        public List<Named> Environments { get; } = new List<Named>();

        [JsonIgnore]
        public List<AppVersion> Versions { get; } = new List<AppVersion>();
    }

    /// <summary>A version of an application; with EnvironmentId it belongs to that environment.</summary>
    public class AppVersion : Named
    {
        [JsonIgnore]
        public int? EnvironmentId { get; set; }
    }

    public class Category : Titled
    {
        [JsonIgnore]
        public List<Titled> Priorities { get; } = new List<Titled>();
    }

    /// <summary>A report: the fields it was created with, and the logs and files added to it.</summary>
    public class Report : Entity
    {
        public JObject Fields { get; set; } = new JObject();
        public List<ReportLog> Logs { get; } = new List<ReportLog>();
        public List<Attachment> Attachments { get; } = new List<Attachment>();
    }

    /// <summary>A log text added to a report, with the status and application chosen with it.</summary>
    public class ReportLog
    {
        public int StatusId { get; set; }
        public int ZALSAVEXApplicationId { get; set; }
        public string Log { get; set; }
    }

    /// <summary>A file added to a report.</summary>
    public class Attachment
    {
        public string Name { get; set; }
        public byte[] Bytes { get; set; }
    }
}
