/*
 * Stores and caches the settings of personal account fields as items of one catalog and group in
 * the core item store. Reads run as queries inside TransactionHelper and join a transaction passed
 * by the caller. Writes change the stored item, then keep the shared LkConfig.LkFieldsBuffer in
 * step by adding, replacing or removing the entry under its ItemID. The cache readers answer from
 * that buffer only and never touch the store. Both creating methods look the tag up first, so
 * neither adds a second item for a tag it can already find.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using DRADELIN.Base.Common.Transactions;
using Exception = System.Exception;

namespace DRADELIN.Common.LK
{
    /// <summary>
    /// Управление полями Личного кабинета клиента.
    /// </summary>
    public class LkFieldItemFactory
    {
        /// <summary>
        /// Every query and every new item in this class uses this catalog together with
        /// LkConfig.LkFieldsConfigGroup.ID.
        /// </summary>
        private const long CatalogId = 17;

        /// <summary>
        /// Возвращает список настроек полей Личного кабинета.
        /// </summary>
        /// <param name="transaction">Текущая транзакция.</param>
        /// <returns>Список настроек полей Личного кабинета.</returns>
        public IEnumerable<LkFieldItem> GetAll(IDbTransaction transaction = null)
        {
            var result = new List<LkFieldItem>();

            // The helper runs the query in the passed transaction when one is given. The result
            // stays an empty list if the query finds nothing.
            TransactionHelper.InTransaction(
                t =>
                {
                    // Sorted by SortIndex, so the list follows the configured field order.
                    var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId)
                        .OrderBy(DbItemField.SortIndex);
                    query.Transaction = t;
                    result = query.QueryItems(LkConfig.LkFieldsConfigGroup.ID).Values
                        .Select(x => new LkFieldItem(x)).ToList();
                }, transaction);

            return result;

        }


        /// <summary>
        /// Возвращает настройку поля Личного кабинета по идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор.</param>        
        /// <param name="transaction">Текущая транзакция.</param>
        /// <returns>Настройка поля Личного кабинета.</returns>
        public LkFieldItem GetById(long id, IDbTransaction transaction = null)
        {
            LkFieldItem result = null;

            TransactionHelper.InTransaction(
                t =>
                {
                    var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
                    query.Transaction = t;
                    // The result stays null when no item has this ID.
                    var item = query.Condition(DbItemField.ID, SearchSign.Equal, id)
                        .QueryItem(LkConfig.LkFieldsConfigGroup.ID);
                    if (item != null)
                    {
                        result = new LkFieldItem(item);
                    }
                }, transaction);

            return result;

        }


        public LkFieldItem GetByTag(string tag, IDbTransaction transaction = null)
        {
            LkFieldItem result = null;
            // A null or empty tag returns null without running a query.
            if (!string.IsNullOrEmpty(tag))
            {
                TransactionHelper.InTransaction(
                    t =>
                    {
                        var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
                        query.Transaction = t;

                        // The tag is matched against the item's strValue0 column.
                        var item = query.Condition("strValue0", SearchSign.Equal, tag)
                            .QueryItem(LkConfig.LkFieldsConfigGroup.ID);
                        if (item != null)
                        {
                            result = new LkFieldItem(item);
                        }
                    }, transaction);
            }

            return result;
        }

        /// <summary>
        /// Создает конфигурацию поля.
        /// </summary>
        /// <param name="tag">Tag - по этому полю сопоставляем исполняемый код.</param>
        /// <param name="name">Название поля.</param>
        /// <param name="description">Описание поля.</param>
        /// <param name="isEnable">Доступен ли функционал Личного кабинета. </param>
        /// <param name="transaction">Текущая транзакция.</param>
        /// <returns>Конфигурация поля Личного кабинета.</returns>
        public LkFieldItem CreateField(string tag, string name, string description = "", bool isEnable = true, IDbTransaction transaction = null)
        {
            if (string.IsNullOrEmpty(tag))
            {
                throw new System.ArgumentNullException("tag");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentNullException("name");
            }

            LkFieldItem result = null;

            TransactionHelper.InTransaction(
                t =>
                {
                    // The lookup runs in the same transaction, so an item created earlier in that
                    // transaction is found.
                    var oldConfig = GetByTag(tag, t);
                    // When the tag already exists, nothing is changed and null is returned.
                    if (oldConfig == null)
                    {
                        // The new item is created empty. Tag, name, description and flag are
                        // written by the Update call below, and a failed save throws.
                        var configItem = DRADELIN.Base.Common.CoreLink.CoreValues.AddCoreItem(CatalogId, LkConfig.LkFieldsConfigGroup.ID, t);

                        if (configItem != null)
                        {
                            LkFieldItem lkField = new LkFieldItem(configItem)
                            {
                                Tag = tag,
                                Name = name,
                                Description = description,
                                IsEnable = isEnable
                            };
                            if (!lkField.DBItem.Update(t))
                                throw new System.Exception(
                                    "Ошибка обновления конфигурации поля Личного кабинета: '" + lkField.Tag + "'.");

                            // The buffer gets the entry only after the save has succeeded.
                            LkConfig.LkFieldsBuffer.Add(lkField.ItemID, lkField);
                            result = new LkFieldItem(configItem);
                        }
                        else
                            throw new Exception("Ошибка создания конфигурации поля Личного кабинета.");
                    }
                }, transaction);

            return result;
        }

        public LkFieldItem CreateOrUpdate(string tag, string name, string description = "", bool isEnable = true, IDbTransaction transaction = null)
        {
            if (string.IsNullOrEmpty(tag))
            {
                throw new System.ArgumentNullException("tag");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentNullException("name");
            }

            LkFieldItem result = null;

            TransactionHelper.InTransaction(
               t =>
               {
                   var callItem = GetByTag(tag, t);
                   // A missing tag follows the same creation path as CreateField, and the new item
                   // is returned.
                   if (callItem == null)
                   {
                       var configItem = DRADELIN.Base.Common.CoreLink.CoreValues.AddCoreItem(CatalogId, LkConfig.LkFieldsConfigGroup.ID, t);

                       if (configItem != null)
                       {
                           LkFieldItem lkField = new LkFieldItem(configItem)
                           {
                               Tag = tag,
                               Name = name,
                               Description = description,
                               IsEnable = isEnable
                           };
                           if (!lkField.DBItem.Update(t))
                               throw new System.Exception(
                                   "Ошибка обновления конфигурации поля Личного кабинета: '" + lkField.Tag + "'.");

                           LkConfig.LkFieldsBuffer.Add(lkField.ItemID, lkField);
                           result = new LkFieldItem(configItem);
                       }
                       else
                           throw new Exception("Ошибка создания конфигурации поля Личного кабинета.");
                   }
                   else
                   {
                       // An existing item gets only its name and description changed. isEnable is
                       // not applied to it, and the method returns null on this path.
                       callItem.Name = name;
                       callItem.Description = description;

                       if (!callItem.Update(transaction))
                           throw new System.Exception("Ошибка обновления конфигурации поля Личного кабинета: '" + callItem.Tag + "'.");
                       // The buffer entry is replaced only when it is already present, so an item
                       // missing from the buffer is not added here.
                       if (LkConfig.LkFieldsBuffer.Count > 0 && LkConfig.LkFieldsBuffer.ContainsKey(callItem.ItemID))
                       {
                           LkConfig.LkFieldsBuffer[callItem.ItemID] = callItem;
                       }


                   }

               }, transaction);

            return result;
        }

        /// <summary>
        /// Обновляет конфигурацию поля.
        /// </summary>
        /// <param name="lkField">Конфигурация поля.</param>
        /// <param name="transaction">Текущая транзакция.</param>
        /// <exception cref="System.ArgumentNullException">Конфигурация поля не может быть пустой.</exception>        
        /// <exception cref="System.Exception">Ошибка связанная с обновлением конфигурации поля.</exception>
        public void Update(LkFieldItem lkField, IDbTransaction transaction = null)
        {
            if (lkField == null)
            {
                throw new System.ArgumentNullException("lkField");
            }

            // A false result from the item's own Update throws, with the tag in the message.
            if (!lkField.Update(transaction))
                throw new System.Exception("Ошибка обновления конфигурации поля Личного кабинета: '" + lkField.Tag + "'.");

            // As in CreateOrUpdate, only an entry already in the buffer is refreshed.
            if (LkConfig.LkFieldsBuffer.Count > 0 && LkConfig.LkFieldsBuffer.ContainsKey(lkField.ItemID))
            {
                LkConfig.LkFieldsBuffer[lkField.ItemID] = lkField;
            }
        }


        /// <summary>
        /// Удаляет конфигурацию поля.
        /// </summary>
        /// <param name="lkField">Конфигурация поля.</param>
        /// <param name="transaction">Текущая транзакция.</param>
        public void Delete(LkFieldItem lkField, IDbTransaction transaction = null)
        {
            if (lkField == null)
            {
                throw new System.ArgumentNullException("lkField");
            }

            if (!lkField.Delete(transaction))
                throw new System.Exception("Не удалось удалить конфигурацию поля Личного кабинета: '" + lkField.Tag + "'.");

            // The entry is removed from the buffer only after a successful delete. An item that
            // was never buffered needs nothing more.
            if (LkConfig.LkFieldsBuffer.Count > 0 && LkConfig.LkFieldsBuffer.ContainsKey(lkField.ItemID))
            {
                LkConfig.LkFieldsBuffer.Remove(lkField.ItemID);
            }
        }

        public IEnumerable<LkFieldItem> GetAllFromCache()
        {
            List<LkFieldItem> result = new List<LkFieldItem>();

            // Returns a new list copied from the buffer values, or an empty list when the buffer
            // is empty.
            if (LkConfig.LkFieldsBuffer.Count > 0)
            {
                result = LkConfig.LkFieldsBuffer.Values.ToList();
            }

            return result;
        }

        public LkFieldItem GetByIdFromCache(long id)
        {
            LkFieldItem result = null;

            // Returns null when the ID is not in the buffer. The store is not queried.
            if (LkConfig.LkFieldsBuffer.Count > 0 && LkConfig.LkFieldsBuffer.ContainsKey(id))
            {
                result = LkConfig.LkFieldsBuffer[id];
            }

            return result;
        }
    }
}
