/*
 * Data holders: Team pairs a name with optional info text and an optional callback, and User pairs
 * a user name with its ILoginProvider and a token map.
 */
using System;
using System.Collections.Generic;

namespace DrataFen.Users
{
    public class Team
    {
        public string Name { get; private set; }
        public string TeamInfo { get; private set; }
        public Action TeamInfoCb { get; private set; }

        public Team(string name, string teamInfo = null, Action teamInfoCb = null)
        {
            Name = name;
            TeamInfo = teamInfo;
            TeamInfoCb = teamInfoCb;
        }
    }

    public class User
    {
        public string Name { get; private set; }
        public ILoginProvider LoginProvider { get; private set; }
        /// <summary>
        /// The only member callers can change after construction. It starts empty.
        /// </summary>
        public Dictionary<string, string> AuthTokens = new Dictionary<string, string>();

        public User(string uname, ILoginProvider lp)
        {
            Name = uname;
            LoginProvider = lp;
        }
    }
}
