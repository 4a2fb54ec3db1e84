/*
 * Keeps one outgoing text message as a task record in the sms_tasks table, using the base
 * SmartTask load, insert and update hooks to carry its extra columns. Several base fields are
 * reused: Title holds the phone, Description the message text, ResultComment a comma-joined
 * delivery filter, and the _object1.._object3 slots the type, delivery id and contract id. SendSms
 * tries a WhatsApp channel through Wazzup24 when both the task flag and the integration setting
 * allow it, and can fall back to SmsSendService depending on config. Otherwise it goes straight to
 * SmsSendService. The outcome sets the task state, key and error, and the task is then saved
 * through SmsTaskItemsFactory.Modify unless the caller opts out.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Modules.Configs.Smses;

namespace DRADELIN.Base.Smses
{
    public class SmsTask : SmartTask, IBaseObject, IBaseObject<long>, IFilialHolder, IUpdateable
    {
        public const int SmsTaskSystemId = 99;
        public const int SmsDeliverySystemId = 299;

        public const string SmsTableName = "sms_tasks";
        /// <summary>
        /// These names serve both as reader column names in LoadAdditionalFields and, prefixed with
        /// "@", as SQL parameter names, so a column and its parameter must stay spelled alike.
        /// </summary>
        private const string FilialCodeFieldName = "FilialCode";
        private const string FilialNameFieldName = "FilialName";
        private const string SmsKeyFieldName = "smsKey";
        private const string SmsSendErrorFieldName = "smsSendError";

        #region data

        public string SmsKey { get; set; } = "";
        public string SmsSendError { get; set; } = "";
        public long FilialCode { get; set; } = -1;
        public string FilialName { get; set; } = "";
        public int SMSCustomType { get; set; } = -1;
        public DateTime SendAfterTime { get; set; } = DateTime2.MinSystemDate;
        public DateTime FactSendTime { get; set; } = DateTime2.MinSystemDate;
        public long CompanyId { get; set; } = -1L;
        /// <summary>
        /// A value of zero or below makes SendSms use FilialCode instead when it looks up the
        /// WhatsApp line alias.
        /// </summary>
        public long ContractFilialId { get; set; } = -1L;
        /// <summary>
        /// When this is non-empty, SendSms sends on this channel directly and skips both the alias
        /// lookup and the search for a default channel.
        /// </summary>
        public string MessengerChannelId { get; set; } = "";
        public string ClientDefaultDeliveryType { get; set; } = "";
        
        #endregion
        
        #region ctors

        public SmsTask()
        {
        }

        public SmsTask(long id) : base(id)
        {
        }

        public SmsTask(long id, IDbTransaction transaction) : base(id, transaction)
        {
        }

        public SmsTask(Task task) : base(task)
        {
        }

        #endregion

        #region handlers

        protected override string GetTableName()
        {
            return SmsTableName;
        }

        /// <summary>
        /// Reads the extra columns after the base fields. String columns go through ToString, so a
        /// DBNull there becomes an empty string. The numeric, boolean and date columns go through
        /// Convert, which throws on DBNull, so those columns need values.
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            this.SmsKey = reader[SmsTask.SmsKeyFieldName].ToString();
            this.SmsSendError = reader[SmsTask.SmsSendErrorFieldName].ToString();
            this.FilialCode = Convert.ToInt64(reader[SmsTask.FilialCodeFieldName]);
            this.FilialName = reader[SmsTask.FilialNameFieldName].ToString();
            // IsAutoSend and SendToWhatsApp are declared further down among the public properties,
            // but they are persisted like the other extra columns.
            this.IsAutoSend = Convert.ToBoolean(reader["IsAutoSend"]);
            this.SendToWhatsApp = Convert.ToBoolean(reader["SendToWhatsApp"]);
            this.SendAfterTime = Convert.ToDateTime(reader["SendAfterTime"]);
            this.FactSendTime = Convert.ToDateTime(reader["FactSendTime"]);
            this.CompanyId = Convert.ToInt64(reader["CompanyId"]);
            this.ContractFilialId = Convert.ToInt64(reader["ContractFilialId"]);
            this.ClientDefaultDeliveryType = reader["ClientDefaultDeliveryType"].ToString();
            this.SMSCustomType = Convert.ToInt32(reader["SMSCustomType"]);
            this.MessengerChannelId = reader["MessengerChannelId"].ToString();
        }

        /// <summary>
        /// Adds the same parameter set as UpdateAdditionalFields, so a new column has to be added
        /// to both methods. Booleans are sent as 1 or 0, and a null FilialName is sent as an empty
        /// string.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@"+SmsTask.SmsKeyFieldName, this.SmsKey);
            cmd.Parameters.AddWithValue("@"+SmsTask.SmsSendErrorFieldName, this.SmsSendError);
            cmd.Parameters.AddWithValue("@" + SmsTask.FilialCodeFieldName, this.FilialCode);
            cmd.Parameters.AddWithValue("@" + SmsTask.FilialNameFieldName, this.FilialName ?? "");
            cmd.Parameters.AddWithValue("@IsAutoSend", IsAutoSend ? 1 : 0);
            cmd.Parameters.AddWithValue("@SendToWhatsApp", SendToWhatsApp ? 1 : 0);
            cmd.Parameters.AddWithValue("@SendAfterTime", this.SendAfterTime);
            cmd.Parameters.AddWithValue("@FactSendTime", this.FactSendTime);
            cmd.Parameters.AddWithValue("@CompanyId", this.CompanyId);
            cmd.Parameters.AddWithValue("@ContractFilialId", this.ContractFilialId);
            cmd.Parameters.AddWithValue("@ClientDefaultDeliveryType", this.ClientDefaultDeliveryType);
            cmd.Parameters.AddWithValue("@SMSCustomType", this.SMSCustomType);
            cmd.Parameters.AddWithValue("@MessengerChannelId", this.MessengerChannelId);
        }

        /// <summary>
        /// Mirrors AddAdditionalFields parameter for parameter, for the update statement.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@" + SmsTask.SmsKeyFieldName, this.SmsKey);
            cmd.Parameters.AddWithValue("@" + SmsTask.SmsSendErrorFieldName, this.SmsSendError);
            cmd.Parameters.AddWithValue("@" + SmsTask.FilialCodeFieldName, this.FilialCode);
            cmd.Parameters.AddWithValue("@" + SmsTask.FilialNameFieldName, this.FilialName ?? "");
            cmd.Parameters.AddWithValue("@IsAutoSend", IsAutoSend ? 1 : 0);
            cmd.Parameters.AddWithValue("@SendToWhatsApp", SendToWhatsApp ? 1 : 0);
            cmd.Parameters.AddWithValue("@SendAfterTime", this.SendAfterTime);
            cmd.Parameters.AddWithValue("@FactSendTime", this.FactSendTime);
            cmd.Parameters.AddWithValue("@CompanyId", this.CompanyId);
            cmd.Parameters.AddWithValue("@ContractFilialId", this.ContractFilialId);
            cmd.Parameters.AddWithValue("@ClientDefaultDeliveryType", this.ClientDefaultDeliveryType);
            cmd.Parameters.AddWithValue("@SMSCustomType", this.SMSCustomType);
            cmd.Parameters.AddWithValue("@MessengerChannelId", this.MessengerChannelId);
        }

        #endregion

        #region public properties

        public bool IsAutoSend { get; set; }

        public bool SendToWhatsApp { get; set; }

        public string Phone
        {
            get
            {
                return this.Title;
            }
            set
            {
                this.Title = value;
            }
        }

        public string Message
        {
            get
            {
                return this.Description;
            }
            set
            {
                this.Description = value;
            }
        }

        /// <summary>
        /// Getter splits ResultComment on commas, drops empty pieces and skips duplicates, so key
        /// and value are always the same string. For example, "a,b,,a," yields {a:a, b:b}.
        /// </summary>
        public Dictionary<string, string> DeliveryFilter
        {
            get
            {
                var result = new Dictionary<string, string>();
                var data = this.ResultComment.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var s in data)
                {
                    if (!result.ContainsKey(s))
                    {
                        result.Add(s, s);
                    }
                }
                return result;
            }
            // Setter writes only the keys, each followed by a comma. For example, keys a and b
            // give "a,b,". The trailing comma disappears on the next read because of
            // RemoveEmptyEntries, and the dictionary values are ignored.
            set
            {
                this.ResultComment = "";
                foreach (var o in value.Keys)
                {
                    this.ResultComment += o + ",";
                }
            }
        }

        /// <summary>
        /// Stored in the base _object1 slot as the enum's integer value and cast back on read.
        /// </summary>
        public SmsTaskTypes SmsType
        {
            get
            {
                return (SmsTaskTypes)this._object1;
            }
            set
            {
                this._object1 = (int)value;
            }
        }

        /// <summary>
        /// Kept in the base _object2 slot, so it is saved and loaded with the base task fields.
        /// </summary>
        public long DeliveryId
        {
            get
            {
                return this._object2;
            }
            set
            {
                this._object2 = value;
            }
        }

        /// <summary>
        /// Kept in the base _object3 slot, alongside SmsType and DeliveryId.
        /// </summary>
        public long ContractId
        {
            get
            {
                return this._object3;
            }
            set
            {
                this._object3 = value;
            }
        }

        public long BaseObjectId => this.Id;

        public DateTime BaseObjectDate => this.CreationTime;

        public BaseObjectTypes BaseObjectType => BaseObjectTypes.SMS;

        /// <summary>
        /// Display name is a fixed prefix followed by the task Id.
        /// </summary>
        public string BaseObjectName => "Рассылка " + this.Id;

        public long BaseObjectFilialId => this.FilialCode;

        public long BaseObjectCompanyId => -1;

        #endregion

        #region public methods

        /// <summary>
        /// Any exception from UpdateTask is swallowed and reported only as false. The transaction
        /// is cast to SqlTransaction, so it must be null or a SqlTransaction.
        /// </summary>
        public bool Update(IDbTransaction transaction = null)
        {
            return ExceptionsEater.TryCallDefault(() =>
            {
                this.UpdateTask((SqlTransaction)transaction);
            }, out _);
        }

        /// <summary>
        /// Returns whether sending succeeded. Failures never escape: they are captured in ex1,
        /// recorded in SmsSendError and the InError state, and still saved when needUpdateSmsObject
        /// is true.
        /// </summary>
        public bool SendSms(IDbTransaction transaction, bool needUpdateSmsObject = true)
        {
            // Shared with the lambdas below and set by whichever path actually sends, WhatsApp or
            // SMS.
            var key = "";
            var result = ExceptionsEater.TryCallDefault(() =>
            {
                // The WhatsApp route needs both the per-task flag and the integration setting
                // equal to "1". Otherwise control goes to the plain SMS branch.
                if (SendToWhatsApp && Integration.Config.Wazzap24_Enabled == "1")
                {
                    // The inner TryCallDefault catches WhatsApp failures into ex, so the SMS
                    // fallback below can run instead of the whole send failing at once.
                    ExceptionsEater.TryCallDefault(() =>
                    {
                        var channelId = MessengerChannelId;
                        var filialIdForSent = ContractFilialId;
                        long adminUserId = 0;
                        if (filialIdForSent <= 0)
                            filialIdForSent = FilialCode;
                        var lineNumber = "";
                        // Looks up a line alias only when no channel is set on the task, a
                        // positive filial id is known and aliases are loaded.
                        if (string.IsNullOrEmpty(channelId) && filialIdForSent > 0 && Telephony.LineNumbersManager.Aliases != null)
                        {
                            foreach (var alias in Telephony.LineNumbersManager.Aliases.Where(x => x.TypeLineNumber == Telephony.TypeLineNumberAlias.MessangerWhatsapp))
                            {
                                // The first alias tied to the filial, as main or additional, ends
                                // the loop. This holds whether its line number is empty, no
                                // matching WhatsApp channel exists, or a channel is found.
                                if ((alias.MainFilial != null && alias.MainFilial.Value == filialIdForSent) || (alias.AdditionalFilials != null && alias.AdditionalFilials.Count(x => x == filialIdForSent) > 0))
                                {
                                    lineNumber = alias.LineNumber;
                                    if (string.IsNullOrEmpty(lineNumber))
                                        break;
                                    var channel = Integration.Wazzup24.Manager.Chanells.FirstOrDefault(x => x.plainId == lineNumber && x.transport == Integration.Wazzup24.Classes.WazzupSettings.ChanellTransportWhatsApp);
                                    if (channel == null)
                                        break;
                                    // Prefers channelId and uses id when channelId is empty. The
                                    // same rule is applied to the fallback channels below.
                                    channelId = string.IsNullOrEmpty(channel.channelId)? channel.id : channel.channelId;
                                    break;
                                }
                            }
                        }
                        var wasuppOriginalResult = "";
                        // Still no channel: take the first WhatsApp channel, and if that yields
                        // nothing, the first Telegram channel.
                        if (string.IsNullOrEmpty(channelId))
                        {
                            var channel = Integration.Wazzup24.Manager.Chanells.FirstOrDefault(x => x.transport == Integration.Wazzup24.Classes.WazzupSettings.ChanellTransportWhatsApp);
                            if (channel != null)
                            {
                                channelId = string.IsNullOrEmpty(channel.channelId) ? channel.id : channel.channelId;
                            }
                            if (string.IsNullOrEmpty(channelId))
                            {
                                channel = Integration.Wazzup24.Manager.Chanells.FirstOrDefault(x => x.transport == Integration.Wazzup24.Classes.WazzupSettings.ChanellTransportTelegram);
                                if (channel != null)
                                {
                                    channelId = string.IsNullOrEmpty(channel.channelId) ? channel.id : channel.channelId;
                                }
                            }
                            // The current user id is passed as the sender only in this fallback
                            // path. When the channel came from the task or an alias, adminUserId
                            // stays 0.
                            if (ClientSession.Instance.CurrentUserId > 0)
                                adminUserId = ClientSession.Instance.CurrentUserId;
                        }
                        if (!string.IsNullOrEmpty(channelId))
                        {
                            var postedData = "";
                            try
                            {
                                // The returned value becomes the task's SmsKey if the whole send
                                // succeeds.
                                key = new Chat.ChatManager(-1, "system", null).SendMessageInternal(this.Phone, -1, "", channelId, adminUserId, this.Message, out wasuppOriginalResult, out postedData);
                            }
                            catch (Exception ex2)
                            {
                                // Logs the filial, line number, channel list and the raw request
                                // and response for diagnosis, then rethrows so the fallback logic
                                // sees the failure.
                                UserLogs.UserLogManager.Instance.AddErrorLog("Send sms to Wazzup", "ошибка отправки сообщения: "+ ex2.Message, "filialIdForSent: " + filialIdForSent + ", lineNumber: " + lineNumber + ", channels: " + JsonConvert.SerializeObject(Integration.Wazzup24.Manager.Chanells) + ", wazzupOriginalResult: " + wasuppOriginalResult + ",postedData: "+ postedData);
                                throw ex2;
                            }                            
                        }
                        else
                        {
                            // A missing channel is logged and then thrown, so ex is set and the
                            // fallback logic after this block decides between SMS and an error.
                            UserLogs.UserLogManager.Instance.AddErrorLog("Send sms to Wazzup", "ошибка получения id канала", "filialIdForSent: " + filialIdForSent + ", lineNumber: " + lineNumber + ", channels: " + JsonConvert.SerializeObject(Integration.Wazzup24.Manager.Chanells));
                            throw new Exception("ошибка получения id канала");
                        }
                    }, out Exception ex);
                    // WhatsApp failed. The SMS fallback runs only when SMS config is enabled and
                    // the integration's fallback setting is "1". Each other case throws an
                    // explanatory message that ends up in ex1 and then SmsSendError.
                    if (ex != null)
                    {
                        UserLogs.UserLogManager.Instance.AddErrorLog("Send sms to Wazzup", ex);
                        if (SmsesConfig.Instance.Enabled)
                        {
                            if (Integration.Config.Wazzap24_SendToSmsIfNotAviable == "1")
                            {
                                key = SmsSendService.Instance.SendSms(this.Phone, this.Message, this.ContractFilialId, CompanyId);
                            }
                            else
                            {
                                throw new Exception("отправка в WhatsApp завершилась ошибкой: " + ex.Message + ", попытка отправить через СМС не выполнена, так как НЕ включен флаг 'Дублировать уведомления через СМС в случае недоступности WhatsApp' в настройках Диалогов");
                            }
                            
                        }
                        else
                        {
                            throw new Exception("отправка в WhatsApp завершилась ошибкой: " + ex.Message + ", попытка отправить через СМС не выполнена, так как конфигурация СМС отключена");
                        }
                    }
                }
                else
                {
                    // If SMS config is disabled, nothing is sent and nothing throws, so the task
                    // is still marked as sent to the client, with an empty key.
                    if (SmsesConfig.Instance.Enabled)
                    {
                        key = SmsSendService.Instance.SendSms(this.Phone, this.Message, this.ContractFilialId, CompanyId);
                    }
                }
            }, out Exception ex1);            

            // Success clears any earlier error, and failure clears any earlier key, so the two
            // fields never describe both outcomes at once.
            if (result)
            {
                this._state = TaskStates.SendedToClient;
                this.SmsKey = key;
                this.SmsSendError = "";
            }
            else
            {
                this._state = TaskStates.InError;
                this.SmsKey = "";
                // On failure ex1 carries the exception caught by the outer TryCallDefault, which
                // covers the explanatory fallback messages as well.
                this.SmsSendError = ex1.Message;
            }
            // Callers that save the task themselves can pass false to avoid a second write. The
            // transaction is passed through to the factory.
            if (needUpdateSmsObject)
            {
                new SmsTaskItemsFactory().Modify(this, transaction);
            }
            return result;
        }

        #endregion
    }
}
