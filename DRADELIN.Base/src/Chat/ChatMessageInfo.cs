/*
 * Represents one chat message as a SmartTask row in the ChatMessages table and maps its extra
 * columns to and from SQL. DialogId and FilialId are not separate fields but views over the base
 * Object1 and Object3 values, while the remaining message fields are read in LoadAdditionalFields
 * and written as named parameters on insert and update. ToDto copies the state into a
 * ChatMessageInfoDto, and equality and hashing rest on Id alone.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Events;
using DRADELIN.Base.Log;

namespace DRADELIN.Base.Chat
{
    public class ChatMessageInfo : SmartTask, IBaseObject, IBaseObject<Int64>
    {
        public String ChannelId { get; set; } = "";
        public String MessageId { get; set; } = "";
        public String MessageText { get; set; } = "";
        public String DialogClientFio { get; set; } = "";

        public ChatMessageInfo()
        {
        }

        public ChatMessageInfo(Int64 id) : base(id)
        { }

        public ChatMessageInfo(Int64 id, IDbTransaction transaction) : base(id, transaction)
        { }

        public ChatMessageInfo(Task task) : base(task)
        { }

        public ChatMessageInfoDto ToDto()
        {
            // IsClientMessage is copied as the value computed at this moment, so the DTO does not
            // follow later changes to OwnerId or DialogClientId.
            return new ChatMessageInfoDto()
            {
                Id = Id,
                DialogId = DialogId,
                ChannelId = ChannelId,
                MessageId = MessageId,
                MessageText = MessageText,
                DialogClientId = DialogClientId,
                DialogClientFio = DialogClientFio,
                IsUnread = IsUnread,
                MessageType = MessageType,
                ReadStatus = ReadStatus,
                FilialId = FilialId,
                IsClientMessage = IsClientMessage,
                CreationTime = CreationTime,
                OwnerId = OwnerId,
                OwnerTitle = OwnerTitle
            };
        }

        /// <summary>
        /// Hash and Equals both use only Id, so two instances loaded separately for the same row
        /// are equal and collapse to one entry in a HashSet or dictionary.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var argument = obj as ChatMessageInfo;

            if (argument != null && argument.Id == Id)
            {
                return true;
            }

            return false;
        }

        protected override string GetTableName() => ChatMessagesFactory.TableName;

        #region Интерфейс
        public Int64 BaseObjectId => Id;

        public DateTime BaseObjectDate => CreationTime;
        public virtual BaseObjectTypes BaseObjectType => BaseObjectTypes.ChatMessage;

        public string BaseObjectName => Id.ToString();
        #endregion

        #region Поля
        public Int64 DialogId
        {
            // Stored in the base Object1 slot, so setting DialogId changes Object1 and the
            // reverse.
            get => Object1;
            set => Object1 = value;
        }
        /// <summary>
        /// Нужен для вывода инфы о диалоге клиента
        /// </summary>
        public Int64 DialogClientId { get; set; }

        /// <summary>
        /// флаг непрочитанности
        /// - для сообщений, обозначает, что само сообщени непрочитано
        /// - для диалогов обозначает, что в диалоге есть что-то непрочитанное
        /// </summary>
        public Boolean IsUnread { get; set; }

        public EventSlaveObjectType MessageType { get; set; }
        public ReadStatusTypes ReadStatus { get; set; }

        public Int64 FilialId
        {
            // Kept in Object3 in the same way as DialogId uses Object1.
            get => Object3;
            set => Object3 = value;
        }

        /// <summary>
        /// Computed, not stored: true when there is no staff owner and a client is set, for example
        /// OwnerId -1 with DialogClientId 42 gives true, while OwnerId 7 gives false whatever the
        /// client id.
        /// </summary>
        public Boolean IsClientMessage => OwnerId <= 0 && DialogClientId > 0;
        #endregion

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            // Column names here must match the table; the text comes from the MessageTextN column,
            // and Convert.ToInt64, ToBoolean and ToInt16 throw on a DBNull value, so those columns
            // need values.
            MessageId = reader["MessageId"].ToString();
            DialogClientId = Convert.ToInt64(reader["DialogClientId"]);
            DialogClientFio = reader["DialogClientFio"].ToString();
            IsUnread = Convert.ToBoolean(reader["IsUnread"]);
            // The stored Int16 is cast to the enum as is, so a number outside the enum still loads
            // as that raw value.
            ReadStatus = (ReadStatusTypes)Convert.ToInt16(reader["ReadStatus"]);
            MessageText = reader["MessageTextN"].ToString();
            MessageType = (EventSlaveObjectType)Convert.ToInt16(reader["MessageType"]);
            ChannelId = reader["ChannelId"].ToString();
        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);

            // Parameter names mirror the columns read in LoadAdditionalFields and enums are
            // written as Int32; UpdateAdditionalFields sends the same set, so a new column has to
            // be added in all three methods.
            cmd.Parameters.AddWithValue("@MessageId", MessageId);
            cmd.Parameters.AddWithValue("@DialogClientId", DialogClientId);
            cmd.Parameters.AddWithValue("@DialogClientFio", DialogClientFio);
            cmd.Parameters.AddWithValue("@IsUnread", IsUnread);
            cmd.Parameters.AddWithValue("@MessageTextN", MessageText);
            cmd.Parameters.AddWithValue("@MessageType", (Int32)MessageType);
            cmd.Parameters.AddWithValue("@ReadStatus", (Int32)ReadStatus);
            cmd.Parameters.AddWithValue("@ChannelId", ChannelId);
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@MessageId", MessageId);
            cmd.Parameters.AddWithValue("@DialogClientId", DialogClientId);
            cmd.Parameters.AddWithValue("@DialogClientFio", DialogClientFio);
            cmd.Parameters.AddWithValue("@IsUnread", IsUnread);
            cmd.Parameters.AddWithValue("@MessageTextN", MessageText);
            cmd.Parameters.AddWithValue("@MessageType", (Int32)MessageType);
            cmd.Parameters.AddWithValue("@ReadStatus", (Int32)ReadStatus);
            cmd.Parameters.AddWithValue("@ChannelId", ChannelId);
        }
    }
}
