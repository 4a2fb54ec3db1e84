/*
 * Maps the Teletype channel-list reply and converts its items into the ChannelInfo objects that
 * Manager caches. Manager checks totalItems to reject an empty list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DRADELIN.Base.Integration.Wazzup24.Classes;

namespace DRADELIN.Base.Integration.Teletype.Models
{
    public class ChannelsResponse
    {
        public bool success { get; set; }
        public ChannelsResponseData data { get; set; }
    }
    public class ChannelsResponseData
    {
        public int currentPage { get; set; }
        public int totalItems { get; set; }
        public int totalPages {get;set;}
        public int pageSize { get; set; }
        public List<ChannelsResponseDataItem> items { get; set; }
        /// <summary>
        /// Computed on every read and skipped by JSON. Each item becomes a ChannelInfo with id as
        /// channelId, type as transport, state copied and the source phone as plainId, keeping item
        /// order.
        /// </summary>
        [JsonIgnore()]
        public List<ChannelInfo> Channels {
            get
            {
                var result = new List<ChannelInfo>();
                foreach(var item in this.items)
                {
                    result.Add(new ChannelInfo() { channelId = item.id, state = item.state, transport = item.type, plainId = item.source.phone });
                }
                return result;
            }
        }
    }
    public class ChannelsResponseDataItem
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public bool active { get; set; }
        public string state { get; set; }
        public int dialogCount { get; set; }
        public int creationStep { get; set; }
        public ChannelsResponseDataItemSource source { get; set; }
    }
    public class ChannelsResponseDataItemSource
    {
        public string username { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
    }
}
