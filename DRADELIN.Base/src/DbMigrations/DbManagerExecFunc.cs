/*
 * Runs named one-off migration functions so that each name runs at most once per database.
 * Completed runs are recorded in dbinfo under group "ExecFunc", keyed by function name, with
 * SqlFilename as the value. The constructor loads that whole group into an in-memory dictionary.
 * TryExecuteFunction checks the dictionary, dispatches through ExecFunc, then records the run.
 * Errors come back through the bool and the out exception instead of being thrown, and SqlFilename
 * must be set before a call because it is what gets recorded.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.DBMigrations
{
    class DbManagerExecFunc
    {
        private const string GROUPNAME = "ExecFunc";

        /// <summary>
        /// Written as the history value for every function recorded by this instance, so set it
        /// before calling TryExecuteFunction.
        /// </summary>
        public string SqlFilename { get; set; }

        /// <summary>
        /// Holds one entry per function name already recorded. It is updated after each insert, so
        /// a second call with the same name on the same instance is skipped.
        /// </summary>
        private Dictionary<string, string> _execFuncHistory { get; set; }

        public DbManagerExecFunc()
        {
            DataTable data = new DataTable();

            // This load opens its own transaction through InTransaction, because no outer
            // transaction is passed in.
            TransactionHelper.InTransaction(t =>
            {
                using (SqlCommand cmd = new SqlCommand("select _key, _value from dbinfo where _group = '" + GROUPNAME + "'", (SqlConnection)t.Connection, (SqlTransaction)t))
                {
                    using (SqlDataAdapter account_adapter = new SqlDataAdapter(cmd))
                    {
                        account_adapter.Fill(data);
                    }
                }
            });
            // ToDictionary throws on a repeated key, so two dbinfo rows with the same _key in this
            // group make the constructor fail.
            _execFuncHistory = data.Rows.Cast<DataRow>().ToDictionary(row => row["_key"].ToString(), row => row["_value"].ToString());
        }

        internal bool TryExecuteFunction(string funcName, out Exception exception)
        {
            exception = null;
            return DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
                 {
                     // A function that is already recorded returns at once and does no work.
                     if (_execFuncHistory.ContainsKey(funcName))
                         return;
                     else
                     { 
                         ExecFunc(funcName);
                         // The history row is written only after ExecFunc returns without
                         // throwing, so a function that fails is not recorded and runs again on a
                         // later call.
                         InsertExecFuncToHistory(funcName, SqlFilename);
                     }
                 }, out exception);  
        }

        private void InsertExecFuncToHistory(string funcName, string version)
        {
            TransactionHelper.InTransaction(t =>
                {
                     DbInfo.AddValue(GROUPNAME, funcName, version, t);
                     // The cache is updated in the same lambda as the insert, so it matches the
                     // row just added.
                     _execFuncHistory[funcName] = version;
                }
           );
        }

        private void ExecFunc(string funcName)
        {
            switch (funcName)
            {
                case "UpdateLastModificationColumn":
                    UpdateLastModificationColumn();
                    break;
                case "InitRepairmentPriceNewColumns":
                    InitRepairmentPriceNewColumns();
                    break;
                // An unknown name throws here, the exception reaches the caller through
                // TryExecuteFunction's out parameter, and nothing is recorded.
                default: throw new NotImplementedException("Функция не найдена");
            }
        }

        private void UpdateLastModificationColumn()
        {
            // The || chain stops at the first table whose call returns false and then throws.
            // Tables processed before it keep their changes. Because nothing is recorded on
            // failure, a rerun calls every table again from the first.
            if (!OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn()
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("sms_tasks")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn(DRADELIN.Base.Operations.Config.OperaitionsTableName)
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("pay_orders")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("Notifications")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("Blobs")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("CommonCheck")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("object_events")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn(Base.CashExchange.Config.TableName)
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn(Base.OperationsExchange.Config.TableName)
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn(AutoDamages.AutoDamagesConfig.TableName)
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn(Base.Auto.Equipment.Config.TableName)
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("AutoStatistics")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn(Base.UserLogs.UserLogItemsFactory.TableName) 
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn(Base.Chat.ChatDialogsFactory.TableName)
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn(Base.Chat.ChatMessagesFactory.TableName)
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn(Base.Telephony.CallTraking.CallTrakingMetaInfoFactory.TableName)
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("request_state_log")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("warehouse_nomenclature")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("warehouse_documents")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("warehouse_documents_tablepart")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("warehouse_balance")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("kenejda_service")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("lombardContractHistory")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("dog_operation_bigData")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("request_bigData")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("AccountsReceivable")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn("call_analysis")
                || !OBBELOR.Libs.Services.Tasks.TaskFactory.UpdateLastModificationColumn(Base.PaymentOrders.PaymentOrderItem.TableName))
            {
                throw new Exception("ошибка добавления столбца lastmodification в таблицы task");
            }
        }

        private void InitRepairmentPriceNewColumns()
        {
            // Resolves the id of property "XPContractBaseType" on item type 16. The resulting
            // column is the flag that limits which rows are copied.
            string request_isXpContract = "Property_1_" + DRADELIN.Base.Common.CoreLink.CoreValues.GetPropertyId(16L, "XPContractBaseType");

            // Each key is an old property number. Each value names a new property whose id is
            // looked up at run time.
            Dictionary<string, string> pairs = new Dictionary<string, string>
            {
                { "50", "CarPartsSum" }, // Стоимость деталей
                { "51", "WorkSum" }, // Стоимость работ
                { "58", "TotalRepaimentSum" } // Полная стоимость ремонта
            };

            foreach (var pair in pairs)
            {
                // For the pair ("50", "CarPartsSum") this builds UPDATE Items_16 SET
                // Property_1_<id of CarPartsSum> = Property_1_50 WHERE Property_1_<flag id> = 1
                // AND Property_1_50 <> 0.
                string field_axis = "Property_1_" + pair.Key;
                string field_xPContractBaseType = "Property_1_" + DRADELIN.Base.Common.CoreLink.CoreValues.GetPropertyId(16L, pair.Value);
                // Копируем старые значения в новые поля
                var sql = @"UPDATE Items_16 SET " + field_xPContractBaseType + " = " + field_axis + " WHERE " + request_isXpContract + " = 1 AND " + field_axis + " <> 0";
                // Each UPDATE runs on its own through ExecuteNonQuery. Rows whose old value is 0
                // are skipped, so their new column keeps its current value.
                OBBELOR.Libs.DB.Exec.ExecuteNonQuery(sql);
            }
        }
    }
}
