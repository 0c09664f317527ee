/*
 * Holds one Teams channel as TeamsClient builds it: Graph fields, a link back to its team, and its
 * files folder once something loads it.
 */
using Microsoft.Graph;

namespace Solvivia.SiliconCore.TeamsIntegration.Models
{
    public class Channel
    {
        public Team ParentTeam { get; set; }
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string WebUrl { get; set; }
        public DriveItem FilesFolder { get; set; }
        public ChannelMembershipType? MembershipType { get; set; }

    }
}
