using System;
using System.Collections.Generic;

namespace Peldenor.Infrastructure.Core
{
    public class UserSettings
    {
        public bool AlarmNtf { get; set; } = true;

        public bool EventNtf { get; set; }
    }

    public class User
    {
        public string Name { get; set; }

        public string Email { get; set; } = "";

        /// <summary>
        /// Ids of the devices assigned to the user; the admin sees all.
        /// </summary>
        public List<string> Assigned { get; set; } = new List<string>();

        public UserSettings Settings { get; set; } = new UserSettings();
    }

    public class UserMan
    {
        public UserMan()
        {
            Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
            Users.Add("admin", new User { Name = "admin" });
        }

        /// <summary>
        /// Users by lower-case name.
        /// </summary>
        public Dictionary<string, User> Users { get; set; }
    }
}
