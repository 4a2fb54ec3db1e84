/*
 * Maintains nomenclature groups, which share the warehouse_nomenclature table with nomenclature
 * items and are told apart by IsGroup = 1. Each public method wraps its work in
 * TransactionHelper.InTransaction and passes the same t to the queries inside it. Create and
 * Update require a unique title among groups before writing. Update then copies the group's
 * required-field and reuse flags onto its direct child items with a raw UPDATE.
 * ChangeHierarchyGroup reparents a group, and Delete refuses while child items, child groups or
 * warehouse balances still refer to the group.
 */
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.WarehouseBalance;

namespace DRADELIN.Base.WarehouseNomenclature
{
    /// <summary>
    /// Фабрика для работы с записами групп номенклатур склада
    /// </summary>
    public class WarehouseNomenclatureGroupFactory : TaskBaseObjectFactory<WarehouseNomenclatureGroup>
    {
        /// <summary>
        /// This is the same table that WarehouseNomenclatureHolder uses for items.
        /// </summary>
        public WarehouseNomenclatureGroupFactory() : base("warehouse_nomenclature") { }

        protected override bool OnlyCreatedDefault { get; } = true;

        /// <summary>
        /// Получить все записи групп номенклатур
        /// </summary>
        public IEnumerable<WarehouseNomenclatureGroup> GetAllGroup(IDbTransaction transaction = null)
        {
            // Starts empty and is replaced by the query result inside the transaction.
            var groups = new List<WarehouseNomenclatureGroup>();

            TransactionHelper.InTransaction(
                (t) =>
                {
                    var filter = CreateFilter();
                    filter.AdditionalFilter = $"IsGroup = 1";

                    groups = GetByFilter(filter, t).ToList();
                },
                transaction);

            return groups;
        }

        /// <summary>
        /// Создать новую запись группы номенклатуры
        /// </summary>
        /// <param name="group"></param>
        /// <param name="transaction"></param>
        public void Create(WarehouseNomenclatureGroup group, IDbTransaction transaction = null)
        {
            // A null group is ignored silently rather than rejected.
            if (group == null)
                return;
            
            TransactionHelper.InTransaction(
                (t) =>
                {
                    var filter = CreateFilter();
                    filter.AdditionalFilter = "IsGroup = 1 and Title = @title";
                    // A null title is compared as an empty string, so two untitled groups count as
                    // duplicates.
                    filter.FilterParams.Add(new SqlParameter("@title", group.Title ?? ""));

                    // Any existing group with the same title stops the insert with an exception
                    // before Add runs.
                    var count = GetCountByFilter(filter, t);

                    if (count > 0)
                        throw new Exception("Группа с таким названием уже есть в базе данных");

                    Add(group, t);
                },
                transaction
            );
        }

        /// <summary>
        /// Обновить группу номенклатуры склада
        /// </summary>
        /// <param name="group"></param>
        /// <param name="transaction"></param>
        /// <exception cref="Exception"></exception>
        public void Update(WarehouseNomenclatureGroup group, IDbTransaction transaction = null)
        {
            if (group == null)
                return;

            TransactionHelper.InTransaction(
                (t) =>
                {
                    var filter = CreateFilter();
                    filter.AdditionalFilter = "IsGroup = 1 and Title = @title";
                    filter.FilterParams.Add(new SqlParameter("@title", group.Title ?? ""));
                    // Excluding the group's own id lets it be saved under its current title: group
                    // 7 passes unless some other group has the same title.
                    filter.AdditionalFilter += $" and id <> {group.Id}";

                    var count = GetCountByFilter(filter, t);

                    if (count > 0)
                        throw new Exception("Группа с таким названием уже есть в базе данных");

                    // The group row is saved first and the flags are pushed down afterwards, both
                    // under t.
                    Modify(group, t);

                    // Only rows with IsGroup = 0 whose ParentId is this group are changed, so
                    // items in nested subgroups keep their values. Each bool becomes 1 or 0
                    // through Convert.ToInt32. The group's IsRequiredAddFieldName1 to 6 go into
                    // the items' IsRequiredAddValue1 to 6 columns.
                    var cmd = new SqlCommand(
                        $@"UPDATE warehouse_nomenclature
                              SET
	                              IsRequiredAddValue1 = {Convert.ToInt32(group.IsRequiredAddFieldName1)},
	                              IsRequiredAddValue2 = {Convert.ToInt32(group.IsRequiredAddFieldName2)},
	                              IsRequiredAddValue3 = {Convert.ToInt32(group.IsRequiredAddFieldName3)},
	                              IsRequiredAddValue4 = {Convert.ToInt32(group.IsRequiredAddFieldName4)},
	                              IsRequiredAddValue5 = {Convert.ToInt32(group.IsRequiredAddFieldName5)},
	                              IsRequiredAddValue6 = {Convert.ToInt32(group.IsRequiredAddFieldName6)},
                                  IsPossibleReuse = {Convert.ToInt32(group.IsPossibleReuse)}
                                    
                              WHERE ParentId = {group.Id} AND IsGroup = 0;",
                        (SqlConnection)t.Connection)
                        {
                            Transaction = (SqlTransaction)t
                        };

                    cmd.ExecuteNonQuery();
                },
                transaction
            );
        }

        /// <summary>
        /// Переместить запись группы номенклатуры в иерархии
        /// </summary>
        /// <param name="groupId">Переносимая группа</param>
        /// <param name="parentId">В какую группу переносимая группа вкладывается</param>
        /// <param name="transaction"></param>
        /// <exception cref="Exception"></exception>
        public void ChangeHierarchyGroup(long groupId, long parentId, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(
                (t) =>
                {
                    var group = GetById(groupId, t);

                    if (group == null)
                        throw new Exception("Не удалось получить запись группы номенклатуры из БД");

                    // Only ParentId changes, and a false result from TryModify becomes an
                    // exception.
                    group.ParentId = parentId;

                    if (!TryModify(group, t))
                        throw new Exception("Ошибка перемещения группы номенклатуры в иерархии");
                },
                transaction);
        }

        /// <summary>
        /// Удаление группы номенклатуры
        /// </summary>
        public void Delete(long groupId, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(
                (t) =>
                {
                    var group = GetById(groupId, t);

                    if (group == null)
                        throw new Exception("Не удалось получить запись группы номенклатуры из БД");

                    // Three counts must all be zero: items whose ParentId is the group, subgroups
                    // whose ParentId is the group, and warehouse balance rows whose GroupId is the
                    // group.
                    var nomenclatureFactory = new WarehouseNomenclatureFactory();
                    var nomenclatureFilter = nomenclatureFactory.CreateFilter();
                    nomenclatureFilter.ParentId = groupId;

                    var groupFilter = CreateFilter();
                    groupFilter.ParentId = groupId;

                    var nomenclatureCount = nomenclatureFactory.GetCountByFilter(nomenclatureFilter, t);
                    var groupCount = GetCountByFilter(groupFilter, t);

                    var warehouseBalanceFactory = new WarehouseBalanceFactory();
                    var warehouseBalanceFilter = warehouseBalanceFactory.CreateFilter();
                    warehouseBalanceFilter.AdditionalFilter = $"GroupId = {group.Id}";
                    var warehouseBalanceCount = warehouseBalanceFactory.GetCountByFilter(warehouseBalanceFilter, null);

                    if (nomenclatureCount > 0 || groupCount > 0 || warehouseBalanceCount > 0)
                        throw new Exception("Имеются связанные записи, невозможно удалить группу номенклатуры");

                    // DeleteTask runs only after every check passes, and a false result throws.
                    if (!group.DeleteTask((SqlTransaction)t))
                        throw new Exception("Ошибка удаления группы номенклатуры");
                },
                transaction
            );
        }
    }
}
