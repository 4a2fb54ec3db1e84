using System.Collections.Generic;
using System.Data;
using System.Text;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;


namespace DRADELIN.Base.TableViewSettings
{
    public class TableViewSettingsFactory : DefaultMyVerySmartTaskItemsFactory<TableViewSettings, long>
    {
        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        /// <value>
        /// The name of the table.
        /// </value>
        protected override string TableName => TableViewSettings.TableName;

        /// <summary>
        /// Получение настроек отображения по id пользователя и названию страницы
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="moduleId"></param>
        /// <param name="settingName"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public IEnumerable<TableViewSettings> GetItems(long? userId, string moduleId, string settingName, IDbTransaction transaction = null)
        {
            // Three equality conditions on user, settings name and module, written into one
            // builder and appended to the filter.
            var filter = NewFilter;

            var sb = new StringBuilder();

            // The null second argument to AppendFilter is passed the same way for each field; how
            // a null value is handled is left to the base class.
            AppendFilter(filter, sb, userId, null, Conditions.Equal, "UserId", "UserId");
            AppendFilter(filter, sb, settingName, null, Conditions.Equal, "SettingsName", "SettingsName");
            AppendFilter(filter, sb, moduleId, null, Conditions.Equal, "ModuleId", "ModuleId");
            
            filter.AdditionalFilter += sb.ToString();

            return GetByFilter(filter, transaction);
        }


        /// <summary>
        /// Получение настроек отображения по Id пользователя и Id модуля
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="moduleId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public IEnumerable<TableViewSettings> GetModuleSettings(long? UserId, string moduleId, IDbTransaction transaction = null)
        {
            // Same as GetItems but without the settings name, so it returns every named layout of
            // that user on that module.
            var filter = NewFilter;

            var sb = new StringBuilder();

            AppendFilter(filter, sb, UserId, null, Conditions.Equal, "UserId", "UserId");
            AppendFilter(filter, sb, moduleId, null, Conditions.Equal, "ModuleId", "ModuleId");

            filter.AdditionalFilter += sb.ToString();

            return GetByFilter(filter, transaction);
        }


    }
}
