/*
 * Describes the sender of an Umnico message; id and customerId default to null, while the other
 * strings default to empty.
 */
using Newtonsoft.Json;
using System;
using DRADELIN.Base.Chat;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class SenderInfo
    {
        public string id { get; set; }
        public string login { get; set; } = "";
        public string avatar { get; set; } = "";
        public string type { get; set; } = "";
        public string customerId { get; set; }

        public string socialId { get; set; } = "";

        public string profileUrl { get; set; } = "";

        /// <summary>
        /// Not serialized; derived from type through UmnicoUtils.GetChannelType each time it is
        /// read.
        /// </summary>
        [JsonIgnore]
        public ChannelType Type
        {
            get
            {
                return UmnicoUtils.GetChannelType(this.type);
            }
        }
    }
}
