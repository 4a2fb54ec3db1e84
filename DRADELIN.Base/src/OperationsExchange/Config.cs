/*
 * Prepares the operations_exchange table and related columns, then makes sure each filial has its
 * default exchange areas. Init first calls TaskFactory.Init on the table and then runs one SQL
 * batch of IF NOT EXISTS column additions, so running it again changes nothing. Only when both
 * succeed does it create the missing operational area for each filial, and a cash point area when
 * the cash point is enabled, all inside one transaction. Each failure leaves a message in error,
 * and the result is true only when error stays empty.
 */
using OBBELOR.Libs.DB;
using OBBELOR.Libs.Services.Tasks;
using static Tortalor.Aquilon2.Core.BaseInfo;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Money;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.OperationsExchange
{
    public class Config
    {
        public static string TableName = "operations_exchange";

        public static bool Init(out string error)
        {
            error = "";

            if (!TaskFactory.Init(TableName))
                error = "ошибка инициализации таблицы кассовой смены";
            else
            {
                // Existing rows get a fixed default time, and operationsExchangeId defaults to -1
                // in both dog_operations and a2_tasks.
                string execSQL = @"
                    IF NOT EXISTS(SELECT * FROM sys.columns WHERE  object_id = OBJECT_ID(N'[dbo].[operations_exchange]') AND name = 'openedTime') begin alter table operations_exchange add openedTime datetime not null default '1900.01.01' end
                    IF NOT EXISTS(SELECT * FROM sys.columns WHERE  object_id = OBJECT_ID(N'[dbo].[operations_exchange]') AND name = 'closedTime') begin alter table operations_exchange add closedTime datetime not null default '1900.01.01' end
                    IF NOT EXISTS(SELECT * FROM sys.columns WHERE  object_id = OBJECT_ID(N'[dbo].[dog_operations]') AND name = 'operationsExchangeId') begin alter table dog_operations add operationsExchangeId bigint not null default - 1 end
                    IF NOT EXISTS(SELECT * FROM sys.columns WHERE  object_id = OBJECT_ID(N'[dbo].[a2_tasks]') AND name = 'operationsExchangeId') begin alter table a2_tasks add operationsExchangeId bigint not null default - 1 end";

                if (Exec.ExecuteNoQuery(ConfigSettings.ConnectionString, execSQL))
                {
                    // TryCallDefault returns false and hands back the exception when the
                    // transactional body throws, and its message becomes error.
                    if (!new Action(delegate
                    {
                        TransactionHelper.InTransaction(tran =>
                        {
                            var opEfactory = new OperationsExchangeItemsFactory();

                            // Filials are taken from the shared FilialsBuffer, so only filials
                            // loaded there get areas.
                            foreach (var eFilial in DRADELIN.Base.Filials.Config.FilialsBuffer.Values)
                            {
                                //создадим каждому филиалу операционную область для текущих операций
                                if (opEfactory.GetLastOperationsExchangeItem(eFilial.ID, OperationsExchangeTypes.Operations, tran) == null)
                                    opEfactory.CreateDefaultExchangeForFilial(eFilial.ID, OperationsExchangeTypes.Operations, tran);

                                //если касса работает, то кассовая область тоже должна быть для каждого филиала
                                if (DRADELIN.Base.Money.Config.DisableCashPoint == false)
                                {
                                    // The cash point check uses the list-based lookup and creates
                                    // an area only when it finds none for this filial.
                                    if (opEfactory.GetLastOperationsExchangeItems(new List<long>() { eFilial.ID }, OperationsExchangeTypes.CashPoint, tran).Count == 0)
                                        opEfactory.CreateDefaultExchangeForFilial(eFilial.ID, OperationsExchangeTypes.CashPoint, tran);
                                }
                            }
                        });
                    }).TryCallDefault(out Exception err))
                        error = err.Message;
                }
                else
                    error = "ошибка обновления таблицы кассовой смены";
            }

            // Any of the three failure paths leaves a non-empty error and makes this false.
            return string.IsNullOrEmpty(error);
        }
    }
}
