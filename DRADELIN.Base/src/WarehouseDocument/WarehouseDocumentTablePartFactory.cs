/*
 * Queries and changes warehouse document lines: it builds period filters, lists all lines, sums
 * stock per nomenclature on one warehouse, finds nomenclature with free balance, reads selling
 * lines as move records, finds the latest admissions of an item and checks whether items appear in
 * other document types. Every method that touches the database runs its work inside
 * TransactionHelper.InTransaction with the caller's optional transaction. Raw SQL commands are
 * bound to that transaction's connection and transaction, and each reader is closed before the
 * lambda ends. Results are collected into a local list captured by the lambda and returned once it
 * has finished. Create checks a nomenclature's unique-position rule before calling the base Add.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.WarehouseNomenclature;

namespace DRADELIN.Base.WarehouseDocument
{
    public class WarehouseDocumentTablePartFactory : TaskBaseObjectFactory<WarehouseDocumentTablePart>
    {
        public WarehouseDocumentTablePartFactory()
            : base("warehouse_documents_tablepart")
        {
        }

        protected override bool OnlyCreatedDefault { get;} = true;

        /// <summary>
        /// Each condition is appended with " and " only when the filter text is already non-empty,
        /// so any subset of the three conditions yields valid text. A dateBegin or dateEnd at or
        /// below MinSystemDate adds no bound, and onlyRealisation null or false adds no sign
        /// condition.
        /// </summary>
        public TaskFilter GetTablePartsFilter(string textFilter, DateTime dateBegin, DateTime dateEnd, bool? onlyRealisation)
        {
            var filter = CreateFilter();
            // Ограничение по дате начала периода
            if (dateBegin > DateTime2.MinSystemDate)
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }

                filter.AdditionalFilter += "operationDate >= @dateBegin";
                filter.FilterParams.Add(new SqlParameter("@dateBegin", dateBegin));
            }

            // Ограничение по дате окончания периода
            if (dateEnd > DateTime2.MinSystemDate)
            {
                // A dateEnd with a time of day is an inclusive bound at that instant, for example
                // 15:30 gives operationDate <= 15:30. A dateEnd at midnight stands for the whole
                // day and becomes an exclusive bound at the next midnight, so lines at 23:59 of
                // that day are kept. Only seconds, minutes and hours are tested, so a value that
                // differs from midnight by milliseconds alone is treated as a whole day.
                if (dateEnd.Second > 0 || dateEnd.Minute > 0 || dateEnd.Hour > 0)
                {
                    if (filter.AdditionalFilter != "")
                    {
                        filter.AdditionalFilter += " and ";
                    }

                    filter.AdditionalFilter += "operationDate <= @dateEnd";
                    filter.FilterParams.Add(new SqlParameter("@dateEnd", dateEnd));
                }
                else
                {
                    if (filter.AdditionalFilter != "")
                    {
                        filter.AdditionalFilter += " and ";
                    }

                    filter.AdditionalFilter += "operationDate < @dateEnd";
                    filter.FilterParams.Add(new SqlParameter("@dateEnd", dateEnd.AddDays(1).Date));
                }
            }

            // Ограничение по отгруженным документам
            if (onlyRealisation.HasValue && onlyRealisation.Value)
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }

                // Outgoing lines carry negative counts, so this keeps only lines that took stock
                // out.
                filter.AdditionalFilter += "CountNom < 0";
            }

            return filter;
        }

        /// <summary>
        /// Возвращает все строки таблиц всех документов
        /// </summary>
        public IEnumerable<WarehouseDocumentTablePart> GetList(IDbTransaction transaction = null)
        {
            // Starts as an empty list so the method returns a non-null sequence; GetAll's result
            // replaces it inside the transaction.
            IEnumerable<WarehouseDocumentTablePart> listResult = new List<WarehouseDocumentTablePart>();
            TransactionHelper.InTransaction(t =>
            {
                listResult = GetAll(t);
            }, transaction);
            return listResult;
        }

        /// <summary>
        /// Returns each nomenclature's net quantity on the warehouse as the SUM of signed CountNom
        /// over all its lines, keeping only items whose sum is positive. For example, lines +10 and
        /// -4 give 6 and are listed, while +10, -3 and -7 give 0 and are dropped.
        /// </summary>
        public IEnumerable<WarehouseDocumentTablePart> GetListNomeclatureInWarehouse(long warehouseId, WarehouseDocumentType documentType, IDbTransaction transaction = null)
        {
            var listResult = new List<WarehouseDocumentTablePart>();
            TransactionHelper.InTransaction(t =>
            {
                string sql = string.Empty;
                
                // Moving and write-off use a LEFT JOIN to nomenclature, but the WHERE test
                // nom.IsMoveLocked = 0 is false for a missing nomenclature row, so lines without
                // one are dropped here too.
                if (documentType == WarehouseDocumentType.Moving || documentType == WarehouseDocumentType.Writeoff)
                {
                    sql = @"
SELECT 
	ISNULL(part.NomenclatureId, 0) NomenclatureId
	,ISNULL(part.NomenclatureTitle, '') NomenclatureTitle
	,ISNULL(balance.VendorCode, '') VendorCode
	,SUM(part.CountNom) CountNom
	,ISNULL(balance.groupId, 0) GroupId
	,ISNULL(balance.groupName, '') GroupTitle	
FROM warehouse_documents_tablepart AS part
LEFT JOIN warehouse_balance AS balance ON balance.nomenclatureId = part.NomenclatureId AND balance.warehouseId = part.WarehouseId
LEFT JOIN warehouse_nomenclature AS nom ON nom.Id = part.NomenclatureId
WHERE part.WarehouseId = @warehouseId AND nom.IsMoveLocked = 0
GROUP BY part.NomenclatureId, part.NomenclatureTitle, balance.VendorCode, balance.groupId, balance.groupName
ORDER BY part.NomenclatureTitle, balance.VendorCode;";
                }
                else if (documentType == WarehouseDocumentType.Selling)
                {
                    // For selling, items marked IsPossibleReuse are also excluded, and the sum is
                    // rounded to 2 decimals so that float residue such as 0.0000001 counts as
                    // zero.
                    sql = @"
SELECT 
	ISNULL(part.NomenclatureId, 0) NomenclatureId
	,ISNULL(part.NomenclatureTitle, '') NomenclatureTitle
	,ISNULL(balance.VendorCode, '') VendorCode
	,ROUND(SUM(part.CountNom), 2) CountNom
	,ISNULL(balance.groupId, 0) GroupId
	,ISNULL(balance.groupName, '') GroupTitle	
FROM warehouse_documents_tablepart AS part
INNER JOIN warehouse_nomenclature AS nom ON nom.id = part.NomenclatureId
LEFT JOIN warehouse_balance AS balance ON balance.nomenclatureId = part.NomenclatureId AND balance.warehouseId = part.WarehouseId
WHERE part.WarehouseId = @warehouseId AND nom.IsPossibleReuse = 0 AND nom.IsMoveLocked = 0
GROUP BY part.NomenclatureId, part.NomenclatureTitle, balance.VendorCode, balance.groupId, balance.groupName
ORDER BY part.NomenclatureTitle, balance.VendorCode;";
                }

                var command = new SqlCommand(sql, t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                command.Parameters.AddWithValue("@warehouseId", warehouseId);
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var itemTablePart = new WarehouseDocumentTablePart();
                    itemTablePart.VendorCode = reader["VendorCode"].ToString();
                    itemTablePart.NomenclatureId = Convert.ToInt64(reader["NomenclatureId"]);
                    itemTablePart.NomenclatureTitle = reader["NomenclatureTitle"].ToString();
                    itemTablePart.Count = Convert.ToDouble(reader["CountNom"]);
                    itemTablePart.GroupId = Convert.ToInt64(reader["GroupId"]);
                    itemTablePart.GroupTitle = reader["GroupTitle"].ToString();
                    itemTablePart.WarehouseId = warehouseId;

                    // Grouping also by title, vendor code and group can produce several rows for
                    // one nomenclature; rows come sorted by title and vendor code, and only the
                    // first positive row per NomenclatureId is kept. A non-positive row is never
                    // added, so it does not block a later positive row for the same id.
                    if (itemTablePart.Count > 0 && !listResult.Any(x => x.NomenclatureId == itemTablePart.NomenclatureId))
                    {
                        listResult.Add(itemTablePart);
                    }
                }

                reader.Close();

            }, transaction);
            return listResult;
        }

        /// <summary>
        /// Returns distinct nomenclature ids with positive realCount in the balance table on
        /// warehouses selected by the Items_17/Groups_17 subquery. The WHERE conditions on balance
        /// columns discard rows the LEFT JOIN left unmatched, so it acts as an inner join. Only
        /// nomenclature that has at least one document line on that warehouse can appear.
        /// </summary>
        public IEnumerable<long> GetListFreeNomIdInWarehouse(IDbTransaction transaction = null)
        {
            var listResult = new List<long>();

            TransactionHelper.InTransaction(t =>
            {
                var sql = $@"
SELECT 
	DISTINCT(balance.nomenclatureId) NomenclatureId
FROM warehouse_documents_tablepart as part
LEFT JOIN warehouse_balance as balance on balance.warehouseId = part.WarehouseId AND balance.nomenclatureId = part.NomenclatureId
WHERE balance.WarehouseId IN (SELECT items17.Id	FROM Items_17 as items17
					            WHERE items17.GroupId = (SELECT Id FROM Groups_17 WHERE Alias = 'warehouse_config') AND items17.Property_1_22 = 1)
	AND balance.realCount > 0;";

                var reader = (new SqlCommand(sql, t.Connection as SqlConnection) { Transaction = t as SqlTransaction }).ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        listResult.Add(Convert.ToInt64(reader["NomenclatureId"]));
                    }
                }

                reader.Close();

            }, transaction);

            return listResult;
        }
        
        /// <summary>
        /// Reads every line of documents whose DocumentType is 4 and whose RelativeObjectId is
        /// baseObjectId, newest line id first. CountNom is negated in SQL, so a stored -2 comes
        /// back as Count 2. The line's id goes to TablePartFictionId and its parent to DocumentId.
        /// </summary>
        public IEnumerable<WarehouseDocumentTablePartMove> GetListTablePartsFromDocTypeSelling(long baseObjectId, IDbTransaction transaction = null)
        {
            var listResult = new List<WarehouseDocumentTablePartMove>();
            TransactionHelper.InTransaction(t =>
            {
                var sql = @"
SELECT
	part.id
	,part.parentid
	,part.operationDate
	,part.WarehouseId
	,part.WarehouseTitle
	,nom.VendorCode
	,NomenclatureId
	,NomenclatureTitle
	,(CountNom * (-1)) AS CountNom
FROM warehouse_documents_tablepart AS part
INNER JOIN warehouse_nomenclature AS nom ON nom.id = part.NomenclatureId
WHERE part.parentid in (SELECT id FROM warehouse_documents WHERE DocumentType = 4 AND RelativeObjectId = @baseObjectId)
ORDER BY part.id desc, part.operationDate;";

                var command = new SqlCommand(sql, t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                command.Parameters.AddWithValue("@baseObjectId", baseObjectId);
                var reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {

                        var warehouseSourceDocumentTablePart = new WarehouseDocumentTablePartMove();
                        warehouseSourceDocumentTablePart.AccountDate = Convert.ToDateTime(reader["operationDate"]);
                        warehouseSourceDocumentTablePart.WarehouseSourceId = Convert.ToInt64(reader["WarehouseId"]);
                        warehouseSourceDocumentTablePart.WarehouseSourceTitle = reader["WarehouseTitle"].ToString();
                        warehouseSourceDocumentTablePart.Count = Convert.ToDouble(reader["CountNom"]);
                        warehouseSourceDocumentTablePart.NomenclatureId = Convert.ToInt64(reader["NomenclatureId"]);
                        warehouseSourceDocumentTablePart.NomenclatureTitle = reader["NomenclatureTitle"].ToString();
                        warehouseSourceDocumentTablePart.VendorCode = reader["VendorCode"].ToString();

                        warehouseSourceDocumentTablePart.TablePartFictionId = Convert.ToInt64(reader["id"]);
                        warehouseSourceDocumentTablePart.DocumentId = Convert.ToInt64(reader["parentid"]);

                        listResult.Add(warehouseSourceDocumentTablePart);
                    }
                }

                reader.Close();

            }, transaction);
            return listResult;
        }

        /// <summary>
        /// For each warehouse, returns the admission lines of this nomenclature dated at the latest
        /// admission operationDate for that item and warehouse; several lines on that same date are
        /// all returned. The outer EXISTS is needed because max_dates only fixes the date, and a
        /// line of another document type on that date would otherwise match. Enum values are
        /// written into the SQL as integers, while the nomenclature id is a parameter.
        /// </summary>
        public IEnumerable<WarehouseDocumentTablePart> GetLastAdmissionsToWarehouses(long nomenclatureId, IDbTransaction transaction = null)
        {
            var result = new List<WarehouseDocumentTablePart>();

            TransactionHelper.InTransaction(t =>
            {
                var sql = $@"
                    select 
                        wdp.id,
                        wdp.operationDate,
                        wdp.WarehouseId,
                        wdp.WarehouseTitle,
                        wdp.CountNom,
                        wdp.PriceNom,
                        wdp.parentid
                    from warehouse_documents_tablepart wdp
                    inner join (
                        select p.nomenclatureid, p.warehouseid, max(p.operationdate) as maxoperationdate
                        from warehouse_documents_tablepart p
                        where exists(
		                    select 1
		                    from warehouse_documents d
		                    where d.id = p.parentid
			                    and d.DocumentType = {(int)WarehouseDocumentType.Admission})
                        group by p.nomenclatureid, p.warehouseid
                        ) as max_dates 
                        on max_dates.warehouseid = wdp.warehouseid
                        and max_dates.nomenclatureid = wdp.nomenclatureid
                        and max_dates.maxoperationdate = wdp.operationdate
                    where wdp.nomenclatureid = @nomenclatureId
	                    and exists(	
		                    select 1
		                    from warehouse_documents wd
		                    where wd.id = wdp.parentid
			                    and wd.DocumentType = {(int)WarehouseDocumentType.Admission})
                ";

                var command = new SqlCommand(sql, t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                command.Parameters.AddWithValue("@nomenclatureId", nomenclatureId);
                var reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Only date, warehouse, count, price and parent document are mapped; the
                        // caller already knows the nomenclature.
                        var itemTablePart = new WarehouseDocumentTablePart
                        {
                            AccountingDate = Convert.ToDateTime(reader["operationDate"]),
                            WarehouseId = Convert.ToInt64(reader["WarehouseId"]),
                            WarehouseTitle = reader["WarehouseTitle"].ToString(),
                            Count = Convert.ToDouble(reader["CountNom"]),
                            Price = Convert.ToDouble(reader["PriceNom"]),
                            DocumentId = Convert.ToInt64(reader["parentid"]),
                        };
                        result.Add(itemTablePart);
                    }
                }
                reader.Close();

            }, transaction);

            return result;
        }

        /// <summary>
        /// A null line is ignored without error. The nomenclature is loaded in the same
        /// transaction, and a missing record throws. For a unique-position item, the insert is
        /// refused when any balance row on any warehouse still holds a positive realCount of it.
        /// Because the check and Add share one transaction, a throw rolls back nothing written
        /// before it in the caller's transaction only if TransactionHelper does so.
        /// </summary>
        public void Create(WarehouseDocumentTablePart tablePart, IDbTransaction transaction = null)
        {
            if (tablePart == null)
            {
                return;
            }

            TransactionHelper.InTransaction(t =>
            {
                var nomenclatureFactory = new WarehouseNomenclatureFactory();
                var nomenclature = nomenclatureFactory.GetById(tablePart.NomenclatureId, t);
                if (nomenclature == null)
                {
                    throw new Exception("Не удалось получить запись номенклатуры из базы данных");
                }
                if (nomenclature.IsUniquePosition)
                {
                    var warehouseBalanceFactory = new WarehouseBalance.WarehouseBalanceFactory();
                    var filter = warehouseBalanceFactory.CreateFilter();
                    filter.AdditionalFilter = "nomenclatureId = @nomenclatureId AND realCount > 0";
                    filter.FilterParams.Add(new SqlParameter("@nomenclatureId", nomenclature.Id));
                    if (warehouseBalanceFactory.GetCountByFilter(filter, t) > 0)
                    {
                        throw new Exception($@"В таблице остатков уже присутствует номенклатура с уникальной позицией из табличной части: {nomenclature.Title}, Артикул: {nomenclature.VendorCode}, ID: {nomenclature.Id}");
                    }
                }

                Add(tablePart, t);
            }, transaction);
        }

        /// <summary>
        /// Throws when the line does not exist or DeleteTask reports failure, so callers see one
        /// exception path for both cases; the transaction is passed on as a SqlTransaction.
        /// </summary>
        public void Delete(long tablePartId, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var tablePart = GetById(tablePartId, t);
                if (tablePart == null)
                {
                    throw new Exception("Не удалось получить запись номенклатуры табличной части из БД");
                }

                if (!tablePart.DeleteTask(t as SqlTransaction))
                {
                    throw new Exception("Ошибка удаления номенклатуры табличной части");
                }

            }, transaction);
        }

        public bool CheckBeforeDeleteTablePartsDocAdmisson(List<long> nomencaltureIds, IDbTransaction transaction = null)
        {
            var result = false;

            TransactionHelper.InTransaction(t =>
            {
                var parameterNames = nomencaltureIds.Select((id, index) => "@nomenclatureId" + index).ToList();

                var sql = $@"SELECT COUNT(doc.Id) Counter
                            FROM warehouse_documents_tablepart as part
                            LEFT JOIN warehouse_documents as doc ON doc.id = part.parentid
                            WHERE NomenclatureId IN ({string.Join(",", parameterNames)}) AND DocumentType > 1;";

                var command = new SqlCommand(sql, t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                for (var i = 0; i < parameterNames.Count; i++)
                {
                    command.Parameters.AddWithValue(parameterNames[i], nomencaltureIds[i]);
                }
                var reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (Convert.ToInt32(reader["Counter"]) > 0)
                        {
                            result = true;
                        }
                    }
                }
                reader.Close();

            }, transaction);

            return result;
        }

    }
}
