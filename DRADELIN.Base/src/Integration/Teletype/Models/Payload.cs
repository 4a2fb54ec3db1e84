/*
 * Models the webhook body handled by Manager.ProcessMessage. HookResult carries the event name and
 * a Payload that wraps one Message, and JsonProperty attributes bind every JSON key to its
 * property.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DRADELIN.Base.Chat;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Classes;

namespace DRADELIN.Base.Integration.Teletype.Models
{
    /// <summary>
    /// Manager.ProcessMessage sets Name from its own argument and deserializes only the payload
    /// text into Payload.
    /// </summary>
    public class HookResult
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("payload")]
        public Payload Payload { get; set; }
    }

    public class Payload
    {
        [JsonProperty("message")]
        public Message Message { get; set; }
    }

    public class Message
    {
        /// <summary>
        /// These three properties are not read from the JSON and keep their defaults until code
        /// assigns them. StatusType can be derived from Status with Manager.GetStatus.
        /// </summary>
        [JsonIgnore()]
        public ClientInfo Client { get; set; }
        [JsonIgnore()]
        public PhoneInfo PhoneInfo { get; set; }
        [JsonIgnore()]
        public ReadStatusTypes StatusType { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("dialogId")]
        public string DialogId { get; set; }
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("attachments")]
        public List<Attachments> Attachments { get; set; }
        /// <summary>
        /// The "operator" key binds to Operator, while the "client" key binds to the property named
        /// User; both use the User type.
        /// </summary>
        [JsonProperty("operator")]
        public User Operator { get; set; }
        [JsonProperty("client")]
        public User User { get; set; }
        [JsonProperty("channel")]
        public Channel Channel { get; set; }
        /// <summary>
        /// Numeric status: Manager.GetStatus maps 10 and 30 to named values and every other code to
        /// None.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("type")]
        public int Type { get; set; }
        [JsonProperty("providerd")]
        public int Providerd { get; set; }
        [JsonProperty("isItClient")]
        public bool IsItClient { get; set; }
        [JsonProperty("seen")]
        public bool Seen { get; set; }
        [JsonProperty("createdAt")]
        public TeleDate CreatedAt { get; set; }
        [JsonProperty("sentAt")]
        public TeleDate SentAt { get; set; }
        [JsonProperty("isGroupChat")]
        public bool IsGroupChat { get; set; }
    }

    public class Attachments
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("filename")]
        public string Filename { get; set; }
    }

    /// <summary>
    /// Json.NET parses the date text into Date, while the timezone arrives as a separate string
    /// that this class does not apply to Date.
    /// </summary>
    public class TeleDate
    {
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("timezone")]
        public string Timezone { get; set; }
    }

    public class User
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("avatar")]
        public string Avatar { get; set; }
    }
    public class Channel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
