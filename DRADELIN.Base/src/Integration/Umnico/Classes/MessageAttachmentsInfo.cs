/*
 * Describes one attachment of an Umnico message, keeping the raw type string from JSON alongside a
 * typed view of it.
 */
using Newtonsoft.Json;
using System;
using DRADELIN.Base.Chat;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    //DRADELIN.Base.Integration.Umnico.Classes.MessageAttachmentsInfo
    public class MessageAttachmentsInfo
    {
        public string type { get; set; } = "";
        public string url { get; set; } = "";
        public string text { get; set; } = "";
        public string preview { get; set; } = "";
        public double filesize { get; set; }
        /// <summary>
        /// Not serialized; recomputed from type through UmnicoUtils.GetAttachmentsType on every
        /// read, so it follows any change to type.
        /// </summary>
        [JsonIgnore]
        public MessageAttachmentsType Type
        {
            get
            {
                return UmnicoUtils.GetAttachmentsType(this.type);
            }
        }
    }
}
