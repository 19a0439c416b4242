using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Peldenor.Sensor
{
    /// <summary>
    ///     Device alias
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeviceAlias
    {
        /// <summary>
        ///     Device unique ID: vid_pid
        /// </summary>
        [DataMember]
        public string DeviceID {
            get; set;
        }

        /// <summary>
        ///     Device alias name
        /// </summary>
        [DataMember]
        public string AliasName {
            get; set;
        }

        /// <summary>
        ///     Channel Alias
        /// </summary>
        [DataMember]
        public List<ChannelAlias> AliasChannels {
            get; set;
        }

        /// <summary>
        ///     Device alias
        /// </summary>
        public DeviceAlias()
        {
            // The list is created here so ToString can iterate it. Deserialization skips
            // constructors, so the list can still be null after loading.
            AliasChannels = new List<ChannelAlias>();
        }

        /// <summary>
        ///     Create a device alias from alias string
        /// </summary>
        /// <param name="deviceAliasString"></param>
        /// <returns></returns>
        public static DeviceAlias FromString(string deviceAliasString)
        {
            return new DeviceAlias();
        }

        /// <summary>
        ///     Export this alias as string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sbr = new StringBuilder();
            foreach (var channels in AliasChannels) {
                sbr.Append(channels.ToString());
            }
            // Each channel adds a trailing comma, and TrimEnd drops the final one. For example,
            // alias "Tank" with channels T1:Inlet and T2:Outlet gives "Tank|T1:Inlet,T2:Outlet".
            // With no channels the result is "Tank|". TrimEnd also strips commas that end the last
            // alias itself.
            return AliasName + "|" + sbr.ToString().TrimEnd(',');
        }

        /// <summary>
        ///     Channel alias
        /// </summary>
        [Serializable]
        [DataContract]
        public class ChannelAlias
        {
            /// <summary>
            ///     Channel Name
            /// </summary>
            [DataMember]
            public string Channel {
                get; set;
            }

            /// <summary>
            ///     Channel Alias
            /// </summary>
            [DataMember]
            public string Alias {
                get; set;
            } 

            /// <summary>
            ///     Alias string
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // The trailing comma is the separator between channels. DeviceAlias.ToString trims
                // the last one.
                return Channel + ":" + Alias + ",";
            }
        }
    }
}
