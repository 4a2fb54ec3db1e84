using System;
using System.Data;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Flags;

namespace DRADELIN.Base.DbMigrations.Config
{
    /// <summary>
    /// Settings migrations. Each method takes an optional outer transaction; when it is null,
    /// TransactionHelper.InTransaction supplies its own.
    /// </summary>
    public static partial class Actual
    {
        /// <summary>
        /// Saves every flag template again, so templates still kept in the old semicolon format
        /// (read by FlagTemplate.InitSettingsFromString) are written in JSON; a failed save aborts
        /// the transaction.
        /// </summary>
        public static void ChangeFlagTemplateSaveFormat(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var flagsGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17) { Transaction = t }
                    .Condition(DbItemField.Alias, "flagsbasegroup")
                    .QueryGroup(0);

                // Without the flags group there are no templates to convert.
                if (flagsGroup != null)
                {
                    var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17);
                    query.Transaction = t;
                    foreach (var item in query.QueryItems(flagsGroup.ID).Values)
                    {
                        if (!new FlagTemplate(item).Update(t))
                            throw new Exception($"ошибка обновления шаблона флага: {item.ID}");
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Turns on the optimized list queries and the adding of payments on the server.
        /// </summary>
        public static void ActivateOptimizeListQueryAndMoneyOperationOnserver(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                Base.Config.SetConfigurationValue("OptimizeListQuery", "1", t);
                Base.Config.SetConfigurationValue("ExecuteAddPayOnServer", "1", t);
            }, transaction);
            Security.Config.OptimizeListQuery = "1";
            Security.Config.ExecuteAddPayOnServer = "1";
        }
    }
}
