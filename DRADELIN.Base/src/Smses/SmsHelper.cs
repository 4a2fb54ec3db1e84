using System.Collections.Generic;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Events;
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs.Text;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.Smses
{
    /// <summary>
    /// SMS helpers that combine sending with logging a client event.
    /// </summary>
    public static class SmsHelper
    {

        /// <summary>
        /// метод для построения фильтра поиска контрактов в событии
        /// </summary>
        /// <param name="accessLevel"></param>
        /// <param name="filialId"></param>
        /// <param name="aviableUserFilials"></param>
        /// <param name="text"></param>
        /// <param name="dogFamily"></param>
        /// <param name="clientId"></param>
        /// <returns></returns>
        public delegate Query SearchFilterBuilder(CommonPermitionLevels accessLevel, long filialId,
            List<long> aviableUserFilials, string text, string dogFamily, long clientId);

        /// <summary>
        /// подготавливает фильтр для поиска контрактов в событии
        /// </summary>
        public static SearchFilterBuilder ContractsQueryBuilderForSmsEvents { get; set; }

        /// <summary>
        /// отправляет смс-ку и создает событие при условии успешной отправки
        /// при ошибке создания события смс остается отправленной
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="client"></param>
        /// <returns></returns>
        public static bool SendSmsWithClientSafe(this SmsTask instance, ClientInfo client = null)
        {
            //на вход может придти объект где указан только ид сотрудника, т.к. например
            //фоновый процесс по рассылке по клиентам в списке все объекты заполняет одинаково

            return TransactionHelper.InTransaction(t =>
            {
                // The SMS is sent first. The event is recorded only when sending returns true.
                var sendResult = instance.SendSms(t, true);

                if (sendResult == true)
                {
                    // A failure while creating the event is swallowed here, so a message that was
                    // sent is still reported as success.
                    ExceptionsEater.CallDefault(() =>
                    {
                        //если не указан объект клиента берем его из БД
                        var cli = client ?? new ClientItemsFactory().GetById(instance.EmployeeId, t);
                        if (cli != null)
                        {
                            //в событие передаем отображаемое имя клиента
                            var eventText = cli.DisplayName;

                            SmsEventHelper.CreateSmsEvent(cli, null, null, ClientSession.Instance.CurrentUserId,
                                ClientSession.Instance.CurrentUserName, eventText ?? "" , instance.Message ?? "", t);
                        }
                    });
                    return true;
                }

                return false;
            });
        }

    }
}
