using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Peldenor.Sensor.Utils;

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
        /// <summary>
        /// Loads the users of users.json beside the exe (name, e-mail, assigned devices, notification choices); "admin" always exists.
        /// </summary>
        public UserMan()
        {
            Users = new Dictionary<string, User>(System.StringComparer.OrdinalIgnoreCase);
            var file = Path.Combine(EnvUtil.GetCurrentExePath(), "users.json");
            if (File.Exists(file))
            {
                foreach (var user in JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(file)))
                {
                    Users[user.Name.ToLower()] = user;
                }
            }
            if (!Users.ContainsKey("admin"))
            {
                Users.Add("admin", new User { Name = "admin" });
            }
        }

        /// <summary>
        /// Users by lower-case name.
        /// </summary>
        public Dictionary<string, User> Users { get; set; }
    }
}
