/*
 * Groups teams under one organization; GetOrganizations fills DisplayName and Teams.
 */
using System.Collections.Generic;

namespace Solvivia.SiliconCore.TeamsIntegration.Models
{
    public class Organization
    {
        public string DisplayName { get; set; }
        public string TenantType { get; set; }
        public List<Team> Teams { get; set; }

    }
}
