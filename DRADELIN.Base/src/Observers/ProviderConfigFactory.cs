/*
 * Reads and creates provider account records kept as core items of catalog CatalogId in the
 * Config.ProviderCfgGroup group. GetAll queries that group and wraps each item in a
 * ProviderConfigItem. Insert adds a new core item there, fills its fields through the wrapper and
 * saves it. Both run through TransactionHelper.InTransaction with an optional caller transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Observers
{
    /// <summary>
    /// Фабрика учётных записей GPS провайдеров (каталог 17, группа Config.ProviderCfgGroup)
    /// </summary>
    public class ProviderConfigFactory
    {
        /// <summary>
        /// Must match the catalog Config uses to find and create the provider_cfgs group.
        /// </summary>
        private const long CatalogId = 17L;

        /// <summary>
        /// Все учётные записи провайдеров, в порядке добавления
        /// </summary>
        public IEnumerable<ProviderConfigItem> GetAll(IDbTransaction transaction = null)
        {
            // Filled inside the lambda; stays empty if the group has no items.
            var list = new List<ProviderConfigItem>();
            TransactionHelper.InTransaction(t =>
            {
                // Sorting by item ID ascending is what gives the order in which records were
                // added.
                var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId).OrderBy(DbItemField.ID, SortModes.ASC);
                query.Transaction = t;

                list = query.QueryItems(Config.ProviderCfgGroup.ID)
                    .Values.Select(x => new ProviderConfigItem(x)).ToList();
            }, transaction);
            return list;
        }

        /// <summary>
        /// Добавляет учётную запись провайдера
        /// </summary>
        public ProviderConfigItem Insert(string name, string login, string password, string apiToken, IDbTransaction transaction = null)
        {
            // A null or empty name is rejected before any core item is created.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            ProviderConfigItem result = null;
            TransactionHelper.InTransaction(t =>
            {
                // The new item already belongs to the provider group, so a later GetAll finds it.
                var item = CoreValues.AddCoreItem(CatalogId, Config.ProviderCfgGroup.ID, t);
                result = new ProviderConfigItem(item)
                {
                    Name = name,
                    Login = login,
                    Password = password,
                    ApiToken = apiToken
                };
                // The field values are stored only by this update; a failed save throws, so Insert
                // never returns an item whose fields were not saved.
                if (!result.DBItem.Update(t))
                {
                    throw new Exception("Ошибка обновления учётной записи провайдера '" + name + "'.");
                }
            }, transaction);
            return result;
        }
    }
}
