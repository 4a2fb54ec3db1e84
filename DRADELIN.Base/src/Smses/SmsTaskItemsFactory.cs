using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.Smses
{
    /// <summary>
    /// Messages of the sms_tasks table: queues new ones and finds those already sent.
    /// </summary>
    public class SmsTaskItemsFactory : TaskBaseObjectFactory<SmsTask>
    {
        public SmsTaskItemsFactory() : base(SmsTask.SmsTableName)
        {
        }

        /// <summary>
        /// Queues a message (state Accepted) to the phone; the recipient client is kept as the
        /// task's employee, no send-after time means at once. Gives the stored task.
        /// </summary>
        public SmsTask AddTask(long userId, string userName, long filialId, long contractFilialId, long companyId,
            string phone, string text, long clientId, string clientName, long contractId, SmsTaskTypes type,
            long deliveryId, IDbTransaction transaction, bool isAutoSend = false, DateTime? sendAfterTime = null,
            bool sendToWhatsApp = false, string messengerChannelId = "")
        {
            var task = new SmsTask
            {
                OwnerId = userId,
                OwnerTitle = userName ?? "",
                FilialCode = filialId,
                FilialName = Filials.Config.FilialsBuffer.TryGetValue(filialId, out var filial) ? filial.Title : "",
                ContractFilialId = contractFilialId,
                CompanyId = companyId,
                Phone = phone ?? "",
                Message = text ?? "",
                EmployeeId = clientId,
                EmployeeTitle = clientName ?? "",
                ContractId = contractId,
                SmsType = type,
                DeliveryId = deliveryId,
                IsAutoSend = isAutoSend,
                SendAfterTime = sendAfterTime ?? OBBELOR.Libs.DateTime2.MinSystemDate,
                SendToWhatsApp = sendToWhatsApp,
                MessengerChannelId = messengerChannelId ?? "",
                State = TaskStates.Accepted,
                CreationTime = DateTime.Now
            };
            Add(task, transaction);
            return task;
        }

        /// <summary>
        /// Messages of the type to the phone created between the two dates (whole days), in the
        /// given states; filialId, when given, limits them to one filial.
        /// </summary>
        public IEnumerable<SmsTask> GetTasks(DateTime dateFrom, DateTime dateTo, long? filialId, string phone,
            SmsTaskTypes type, List<TaskStates> states, IDbTransaction transaction = null)
        {
            var filter = CreateFilter();
            filter.Object1 = (long)type;
            if (states != null)
                filter.States.AddRange(states);
            var sb = new StringBuilder();
            AppendFilter(filter, sb, dateFrom.Date, null, Conditions.GreaterOrEqual, "creationtimeFrom", "CAST(creationtime AS DATE)");
            AppendFilter(filter, sb, dateTo.Date, null, Conditions.LessOrEqual, "creationtimeTo", "CAST(creationtime AS DATE)");
            AppendFilter(filter, sb, phone, null, Conditions.Equal, "phone", "title");
            AppendFilter(filter, sb, filialId, null, Conditions.Equal, "filialCode", "FilialCode");
            filter.AdditionalFilter = sb.ToString();
            return GetByFilter(filter, transaction);
        }
    }
}
