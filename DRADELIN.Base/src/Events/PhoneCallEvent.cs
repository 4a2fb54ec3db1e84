/*
 * Holds a JSON snapshot of a phone call together with the client, request, contract, flags, user
 * and moderator tied to it. CreatePhoneCallEvent fills it from a PhoneCall by copying each value
 * across, normalizing the external number and setting the slave object type to Client. Every
 * property carries a JsonProperty key, so renaming a C# property leaves the JSON unchanged.
 * LinkedBaseObjectType and OpenedBaseObjectType are the two whose keys differ from their property
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MangoCalls;
using MangoCalls.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Flags;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Base.Security;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Extensions;
using DRADELIN.Phone;

namespace DRADELIN.Base.Events
{
    /// <summary>
    /// Данные события телефонного звонка
    /// Сюда вынесена информация о клиенте и телефонном звонке из MangoDll
    /// </summary>
    public class PhoneCallEvent
    {
        [JsonProperty("Id")]
        public long Id { get; set; }

        [JsonProperty("SlaveObject1Type")]
        public BaseObjectTypes SlaveObject1Type { get; set; }

        /// <summary>
        /// Read and written under the key LinkedObjectType, so changing that key would stop JSON
        /// written earlier from filling this property.
        /// </summary>
        [JsonProperty("LinkedObjectType")]
        public BaseObjectTypes LinkedBaseObjectType { get; set; }

        [JsonProperty("OpenedObjectType")]
        public BaseObjectTypes OpenedBaseObjectType { get; set; }

        [JsonProperty("ClientCode")]
        public long ClientCode { get; set; }

        [JsonProperty("ClientName")]
        public string ClientName { get; set; }

        [JsonProperty("RequestCode")]
        public long RequestCode { get; set; }

        [JsonProperty("RequestName")]
        public string RequestName { get; set; }

        [JsonProperty("ContractCode")]
        public long ContractCode { get; set; }

        [JsonProperty("ContractName")]
        public string ContractName { get; set; }

        /// <summary>
        /// Created once and never replaced, so every read of Flags returns this same list, and the
        /// setter's Clear is seen through any reference obtained earlier.
        /// </summary>
        [JsonIgnore]
        private readonly List<FlagInfo> _flags = new List<FlagInfo>();
        [JsonProperty("Flags")]
        public IEnumerable<FlagInfo> Flags
        {
            // The list is owned by this instance. Setting copies the items in, and a null value
            // just clears the list.
            get { return _flags; }
            set
            {
                _flags.Clear();
                // AddRange enumerates the new value right away, so a lazy sequence runs once here
                // and later changes to the source sequence do not reach this list.
                _flags.AddRange( value ?? Enumerable.Empty<FlagInfo>() );
            }
        }

        [JsonProperty( "UserCode" )]
        public long UserCode { get; set; }

        [JsonProperty( "UserName" )]
        public string UserName { get; set; }

        [JsonProperty("ModeratorCode")]
        public long ModeratorCode { get; set; }

        [JsonProperty("ModeratorName")]
        public string ModeratorName { get; set; }

        /// <summary>
        /// CreatePhoneCallEvent fills this from the call's ModeratorDateUtc, although the key
        /// carries no Utc suffix.
        /// </summary>
        [JsonProperty("ModeratorDate")]
        public DateTime ModeratorDate { get; set; }

        [JsonProperty("CallRecordStr")]
        public string CallRecordStr { get; set; }

        [JsonProperty("CallSubjectStr")]
        public string CallSubjectStr { get; set; }

        [JsonProperty("CallSubject")]
        public CallSubject CallSubject { get; set; }

        /// <summary>
        /// Holds the call's external number after ToClearingNumber with an empty-string argument,
        /// not the raw value from the call.
        /// </summary>
        [JsonProperty("ExternalNumber")]
        public string ExternalNumber { get; set; }

        [JsonProperty("FromNumber")]
        public NumberRecord FromNumber { get; set; }

        [JsonProperty("ToNumber")]
        public NumberRecord ToNumber { get; set; }

        [JsonProperty("CallState")]
        public CallState CallState { get; set; }

        [JsonProperty("CallStateProcessed")]
        public CallState CallStateProcessed { get; set; }

        [JsonProperty("CallDirection")]
        public CallDirections CallDirection { get; set; }

        /// <summary>
        /// This and the three stage times below are copied as they are, so a null on the call stays
        /// null here.
        /// </summary>
        [JsonProperty("CreatedDateTime")]
        public DateTime? CreatedDateTime { get; set; }

        [JsonProperty("AppearedDateTime")]
        public DateTime? AppearedDateTime { get; set; }

        [JsonProperty("ConnectedDateTime")]
        public DateTime? ConnectedDateTime { get; set; }

        [JsonProperty("DisconnectedDateTime")]
        public DateTime? DisconnectedDateTime { get; set; }

        /// <summary>
        /// Taken from the call's own TalkDuration, not worked out from the connected and
        /// disconnected times.
        /// </summary>
        [JsonProperty("TalkDuration")]
        public TimeSpan? TalkDuration { get; set; }

        [JsonProperty("Comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Copies call data into a JSON-serializable snapshot. The slave object type is always
        /// Client, whatever object the call is linked to.
        /// </summary>
        public static PhoneCallEvent CreatePhoneCallEvent( [NotNull] PhoneCall item )
        {
            // A null call throws here, whereas EventTapeItemMock.CreateMock returns null. NotNull
            // only marks the contract for code analysis.
            if ( item == null )
                throw new ArgumentNullException( nameof( item ) );

            // Flags passes through its setter, so the call's flags are copied into this event's
            // own list, and a null list on the call gives no flags.
            var newEvent = new PhoneCallEvent
            {
                Id = item.Id,

                SlaveObject1Type = BaseObjectTypes.Client,

                LinkedBaseObjectType = item.LinkedBaseObjectType,
                OpenedBaseObjectType = item.OpenedBaseObjectType,

                ClientCode = item.ClientCode,
                ClientName = item.ClientName,

                RequestCode = item.RequestCode,
                RequestName = item.RequestName,

                ContractCode = item.ContractCode,
                ContractName = item.ContractName,

                Flags = item.Flags,

                UserCode = item.UserCode,
                UserName = item.UserName,

                ModeratorCode = item.ModeratorCode,
                ModeratorName = item.ModeratorName,
                ModeratorDate = item.ModeratorDateUtc,

                CallRecordStr = item.CallRecordStr,
                CallSubjectStr = item.CallSubjectStr,
                CallSubject = item.CallSubject,
                ExternalNumber = item.GetExternalNumber().ToClearingNumber( "" ),
                FromNumber = item.FromNumberRecord,
                ToNumber = item.ToNumberRecord,

                CallState = item.CallState,

                CallStateProcessed = item.CallStateProcessed,

                CallDirection = item.CallDirection,

                CreatedDateTime = item.CreatedDateTime,

                AppearedDateTime = item.AppearedDateTime,
                ConnectedDateTime = item.ConnectedDateTime,
                DisconnectedDateTime = item.DisconnectedDateTime,

                TalkDuration = item.TalkDuration,

                Comment = item.Comment
            };

            return newEvent;
        }
    }
}
