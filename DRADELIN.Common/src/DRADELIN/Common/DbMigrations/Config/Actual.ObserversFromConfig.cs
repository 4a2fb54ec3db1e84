/*
 * Seeds observer provider credentials from the "observersConfig" app setting, a JSON array of
 * name, login and password entries, inserting each entry through ProviderConfigFactory inside one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Newtonsoft.Json;
using DRADELIN.Base;
using DRADELIN.Base.Observers;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Common.Transactions;
namespace DRADELIN.Common.DbMigrations.Config
{
	public static partial class Actual
	{
		public static void LoadObserversFromConfig(IDbTransaction transaction = null)
		{
			string source = ConfigurationManager.AppSettings["observersConfig"];
			// A missing or empty setting does nothing, and any failure, including a "null" JSON
			// that leaves configItems null, is logged instead of rethrown.
			if(!String.IsNullOrEmpty(source))
			{
				try
				{
					var configItems = JsonConvert.DeserializeObject(source, typeof(List<ProviderConfigItemMigration>)) as List<ProviderConfigItemMigration>;
					var configFactory = new ProviderConfigFactory();

					TransactionHelper.InTransaction((dbTrans) =>
					{
						foreach(ProviderConfigItemMigration configItem in configItems)
						{
							configFactory.Insert(configItem.Name, configItem.Login, configItem.Password, "", dbTrans);
						}
					}, transaction);
				}
				catch(Exception ex)
				{
					UserLogManager.Instance.AddErrorLog("ошибка инициализации observersConfig", ex, "");
				}
			}
		}
        
        /// <summary>
        /// Holds one deserialized entry; missing JSON properties stay "" instead of null.
        /// </summary>
        private class ProviderConfigItemMigration
        {
            public string Name { get; set; } = "";
            public string Login { get; set; } = "";
            public string Password { get; set; } = "";
        }
	}
}
