using System.Collections.Generic;

namespace Solvivia.SiliconCore.TeamsIntegration.Models
{
    /// <summary>
    /// The signed-in user as GetUser builds it, with the organization and its joined teams.
    /// </summary>
    public class TeamsUser
    {
        public string Type { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public List<Organization> Organizations { get; set; }

    }
}
