using System.Collections.Generic;
using Microsoft.Graph;

namespace Solvivia.SiliconCore.TeamsIntegration.Models
{
    /// <summary>
    /// A joined team as TeamsClient builds it from Graph. Channels is filled by GetUser with
    /// children or by UpdateChannelsForTeam.
    /// </summary>
    public class Team
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string WebUrl { get; set; }
        public bool IsArchived { get; set; }
        public List<Channel> Channels { get; set; }
        public TeamVisibilityType? Visibility { get; set; }

    }
}
