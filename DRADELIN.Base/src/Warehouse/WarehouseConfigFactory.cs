/*
 * Creates, edits, deletes and reads warehouse configuration records: core items of catalog 17
 * stored under the group from Config.WarehouseConfigGroup. Writes run through
 * TransactionHelper.InTransaction with the caller's transaction, if any, and change
 * Config.WarehouseBuffer only after the database work for that record. Update and Delete also
 * rewrite or remove rows in warehouse_balance, warehouse_documents and
 * warehouse_documents_tablepart that refer to the warehouse by id. The FromCache methods never
 * query the database, so their results depend on what Config.Init loaded and on later changes to
 * the buffer.
 */
namespace DRADELIN.Base.Warehouse
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using Tortalor.Aquilon2.Core;
    using Common.CoreLink;
    using Common.Transactions;
    using WarehouseBalance;
    using WarehouseDocument;


    /// <summary>
    /// Фабрика для работы с конфигурацией складов
    /// </summary>
    public class WarehouseConfigFactory
    {
        /// <summary>
        /// The same catalog id that Config uses to look up and create the warehouse group; every
        /// query in this class is limited to it.
        /// </summary>
        private const long CatalogId = 17L;

        /// <summary>
        /// Создает новый склад в базе данных
        /// </summary>
        /// <param name="name">Наименование склада</param>
        /// <param name="isVirtualType">Тип склада</param>
        /// <param name="description">Описание склада</param>
        /// <param name="address">Адрес склада</param>
        /// <param name="isAdmissionAccept">Возможность использовать склад для приема (перемещения)</param>
        /// <param name="isMoveByDefault">Склад используемый в качестве склада по умолчанию для конечного склада документов Перемещение</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Экземпляр склада</returns>
        /// <exception cref="System.ArgumentNullException">Вызывается, если не заполнено наименование склада</exception>
        /// <exception cref="System.Exception">Вызывается в случае ошибки создания и обновления конфигурации склада в базе</exception>
        public WarehouseConfigItem Create(
            string name,
            bool isVirtualType,
            string description,
            string address = null,
            bool isAdmissionAccept = true,
            bool isMoveByDefault = false,
            IDbTransaction transaction = null)
        {
            // Only the name is mandatory; a null description is stored as an empty string by the
            // Description setter.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            WarehouseConfigItem warehouseConfigItem = null;

            TransactionHelper.InTransaction(t =>
                                            {
                                                // Adds a new core item under the warehouse group;
                                                // reading WarehouseConfigGroup here runs the group
                                                // lookup if no group is cached yet.
                                                var configItem = CoreValues.AddCoreItem(CatalogId, Config.WarehouseConfigGroup.ID, t);
                                                if (configItem != null)
                                                {
                                                    // The values are set on the wrapper and reach the
                                                    // database through DBItem.Update below.
                                                    var warehouse = new WarehouseConfigItem(configItem)
                                                                    {
                                                                        Name = name,
                                                                        IsVirtualType = isVirtualType,
                                                                        Description = description,
                                                                        IsAdmissionNomenclatureAccept = isAdmissionAccept,
                                                                        IsMoveByDefault = isMoveByDefault
                                                                    };

                                                    //Если адрес склада не пустой, то записываем его в базу
                                                    if (!string.IsNullOrEmpty(address))
                                                    {
                                                        // A null or empty address is skipped, leaving the
                                                        // new item's default value.
                                                        warehouse.Address = address;
                                                    }


                                                    // Saves the new values in the same transaction as
                                                    // the item creation; a false result throws before
                                                    // the warehouse is cached.
                                                    var result = warehouse.DBItem.Update(t);
                                                    if (!result)
                                                    {
                                                        throw new Exception("Ошибка обновления данных Склада '" + warehouse.Name + "'.");
                                                    }


                                                    //Добавляем склад в кэш
                                                    Config.WarehouseBuffer.Add(warehouse.ItemID, warehouse);

                                                    // The populated warehouse object goes into the
                                                    // cache, while the caller gets a second
                                                    // WarehouseConfigItem built from the same
                                                    // configItem. Dictionary.Add throws if that id is
                                                    // already cached.
                                                    warehouseConfigItem = new WarehouseConfigItem(configItem);
                                                }
                                                else
                                                {
                                                    throw new Exception("Ошибка создания конфигурации склада.");
                                                }
                                            }, transaction);

            return warehouseConfigItem;
        }


        /// <summary>
        /// Обновляет данные о складе в базе
        /// </summary>
        /// <param name="warehouse">Экземпляр обновляемого склада</param>
        /// <param name="transaction">Транзакция</param>
        /// <exception cref="System.Exception">Вызывается в случае ошибки обновления конфигурации склада в базе</exception>
        public void Update(WarehouseConfigItem warehouse, IDbTransaction transaction = null)
        {
            // Saves the record with the transaction exactly as passed, outside the InTransaction
            // block used for the rename below. The rename runs only when this save returns true.
            var result = warehouse.Update(transaction);
            if (!result)
            {
                throw new Exception("Ошибка обновления данных Склада '" + warehouse.Name + "'.");
            }

            TransactionHelper.InTransaction(t =>
                                            {
                                                // Copies the current name into the name columns of
                                                // balance rows and document table part rows for this
                                                // warehouse id, so existing records show the new
                                                // name.
                                                var command = new SqlCommand(
                        @"UPDATE warehouse_balance SET warehouseName = @warehouseName WHERE warehouseId = @warehouseId;
                            UPDATE warehouse_documents_tablepart SET WarehouseTitle = @warehouseName WHERE WarehouseId = @warehouseId;", t.Connection as SqlConnection)
                    {
                        Transaction = t as SqlTransaction
                    };
                                                // A null name is written as an empty string,
                                                // matching what the Name setter stores.
                                                command.Parameters.AddWithValue("@warehouseName", warehouse.Name ?? string.Empty);
                                                command.Parameters.AddWithValue("@warehouseId", warehouse.ItemID);
                                                command.ExecuteNonQuery();
                                            }, transaction);
            //Обновляем кэш
            if (Config.WarehouseBuffer.Count > 0 && Config.WarehouseBuffer.ContainsKey(warehouse.ItemID))
            {
                // Only refreshes an entry that is already cached; a warehouse missing from the
                // buffer is not added.
                Config.WarehouseBuffer[warehouse.ItemID] = warehouse;
            }
        }


        /// <summary>
        /// Удаляет конфигурацию склада, включая все связанные записи во всех таблицах из базы данных
        /// </summary>
        /// <param name="warehouseId">Идентификатор склада</param>
        /// <param name="transaction">Транзакция</param>
        /// <exception cref="System.Exception">Вызывается в случае ошибки удаления конфигурации склада из базы</exception>
        public void Delete(long warehouseId, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
                                            {
                                                // Loaded inside the same transaction; an unknown id
                                                // throws before any row is deleted.
                                                var warehouse = GetById(warehouseId, t);

                                                if (warehouse == null)
                                                {
                                                    throw new Exception("Не удалось получить запись конфигурации склада из базы данных");
                                                }

                                                // Document ids are first copied from the table part
                                                // into a table variable, because the next statements
                                                // delete those same table part rows. Whole documents
                                                // are removed, including their rows for other
                                                // warehouses. Example: if document 10 has rows for
                                                // warehouses 5 and 6, deleting warehouse 5 removes
                                                // both rows and document 10.
                                                new SqlCommand(String.Format(@"DECLARE @warehouseId int = {0};
                                DECLARE @tableDoc table 
	                                (DocId bigint);

                                INSERT INTO @tableDoc
                                SELECT 
	                                tablePart.parentid
                                FROM warehouse_documents_tablepart as tablePart
                                WHERE tablePart.WarehouseId = @warehouseId;

                                DELETE FROM warehouse_balance WHERE warehouseId = @warehouseId;
                                DELETE FROM warehouse_documents_tablepart WHERE parentid in (SELECT DocId FROM @tableDoc);
                                DELETE FROM warehouse_documents WHERE id in (SELECT DocId FROM @tableDoc);", warehouse.ItemID), 
                                                    t.Connection as SqlConnection)
                                                    {
                                                        Transaction = t as SqlTransaction
                                                    }.ExecuteNonQuery();

                                                //Удаление конфигурации
                                                var result = warehouse.Delete(t);
                                                // Runs after the dependent rows are deleted; a false
                                                // result throws inside the transaction.
                                                if (!result)
                                                {
                                                    throw new Exception("Не удалось удалить конфигурацию склада '" + warehouse.Name + "'.");
                                                }

                                                //обновляет остатки по складам и номенклатуре
                                                var warehouseBalanceFactory = new WarehouseBalanceFactory();
                                                // Balances are recalculated after this warehouse's
                                                // rows and documents are gone, within the same
                                                // transaction.
                                                warehouseBalanceFactory.RecalcBalance(t);
                                            }, transaction);
            //Очищаем кэш
            if (Config.WarehouseBuffer.Count > 0 && Config.WarehouseBuffer.ContainsKey(warehouseId))
            {
                // The cache entry is removed only after the transaction block has returned.
                Config.WarehouseBuffer.Remove(warehouseId);
            }
        }


        /// <summary>
        /// Проверяет наличие записей о конфигурации склада в других таблицах базы данных перед удалением конфигурации склада
        /// </summary>
        /// <param name="warehouseId">Идентификатор склада</param>
        /// <returns>
        /// true - больше чем 0 найдено записей о конфигурации разных складов, в противном случае false
        /// </returns>
        public bool CheckRelationRecordsBeforeDelete(long warehouseId)
        {
            var warehouseDocumentFactory = new WarehouseDocumentFactory();
            var filter = warehouseDocumentFactory.CreateFilter();
            // Both counts use a filter string with the id appended, e.g. warehouseId = 42.
            filter.AdditionalFilter = "warehouseId = " + warehouseId;
            var countDocs = warehouseDocumentFactory.GetCountByFilter(filter);

            var warehouseBalanceFactory = new WarehouseBalanceFactory();
            var balanceFilter = warehouseBalanceFactory.CreateFilter();
            balanceFilter.AdditionalFilter = "warehouseId = " + warehouseId;
            var countBalance = warehouseBalanceFactory.GetCountByFilter(balanceFilter);
            
            // Any related row makes the result true. Example: 0 documents and 3 balance rows give
            // true; only 0 and 0 give false.
            if (countDocs > 0 || countBalance > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Получает конфигурации всех складов из базы
        /// </summary>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Список всех конфигураций складов</returns>
        public IEnumerable<WarehouseConfigItem> GetAll(IDbTransaction transaction = null)
        {
            var configList = new List<WarehouseConfigItem>();

            TransactionHelper.InTransaction(t =>
            {
                // Items come back sorted by SortIndex ascending, and each is wrapped as a
                // WarehouseConfigItem before the transaction block ends.
                var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId).OrderBy(DbItemField.SortIndex, SortModes.ASC);
                query.Transaction = t;
                configList = query.QueryItems(Config.WarehouseConfigGroup.ID).Values.Select(x => new WarehouseConfigItem(x)).ToList();
            }, transaction);

            return configList;
        }


        /// <summary>
        /// Получает конфигурацию склада по его идентификатору
        /// </summary>
        /// <param name="id">Идентификатор склада</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>
        /// Экземпляр конфигурации указанного склада
        /// </returns>
        public WarehouseConfigItem GetById(long id, IDbTransaction transaction = null)
        {
            WarehouseConfigItem warehouseConfigItem = null;

            TransactionHelper.InTransaction(t =>
                                            {
                                                // Matches on the item ID. When nothing is found the
                                                // method returns null rather than throwing, and
                                                // Delete relies on that to report an unknown id.
                                                var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId) {Transaction = t}
                                                    .Condition(DbItemField.ID, SearchSign.Equal, id);

                                                var item = query.QueryItem(Config.WarehouseConfigGroup.ID);

                                                if (item != null)
                                                {
                                                    warehouseConfigItem = new WarehouseConfigItem(item);
                                                }
                                            }, transaction);
            return warehouseConfigItem;
        }

        /// <summary>
        /// Получает список складов из кэша
        /// </summary>
        /// <returns></returns>
        public IEnumerable<WarehouseConfigItem> GetAllFromCache()
        {
            // Returns a new list, so callers can change it without touching the buffer, but the
            // warehouse objects in it are the cached instances.
            var warehouseList = new List<WarehouseConfigItem>();
            if (Config.WarehouseBuffer.Count > 0)
            {
                warehouseList = Config.WarehouseBuffer.Values.ToList();
            }
            return warehouseList;
        }


        /// <summary>
        /// Получает список действующих складов из кэша
        /// </summary>
        /// <returns></returns>
        public IEnumerable<WarehouseConfigItem> GetAllFromCacheInUse()
        {
            var warehouseList = new List<WarehouseConfigItem>();
            if (Config.WarehouseBuffer.Count > 0)
            {
                // Keeps only warehouses whose IsNotUse flag is false.
                warehouseList = Config.WarehouseBuffer.Values.Where(x => x.IsNotUse == false).ToList();
            }
            return warehouseList;
        }

        /// <summary>
        /// Получает склад из кэша по его идентификатору
        /// </summary>
        /// <param name="id">Идентификатор склада</param>
        /// <returns></returns>
        public WarehouseConfigItem GetByIdFromCache(long id)
        {
            WarehouseConfigItem warehouse = null;
            // Returns null for an id not in the cache; it does not fall back to GetById.
            if (Config.WarehouseBuffer.Count > 0 && Config.WarehouseBuffer.ContainsKey(id))
            {
                warehouse = Config.WarehouseBuffer[id];
            }

            return warehouse;
        }
    }
}
