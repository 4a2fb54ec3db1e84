/*
 * Keeps the warehouse_balance table in step with warehouse document rows and reads it back.
 * RecalculateBalance sums document quantities per warehouse and item and takes the price from the
 * latest document row of type 1. It then zeroes the affected balance rows and updates or inserts
 * one row per result. The other methods read counts and warehouse ids, stamp contract and client
 * data on rows, or total the table per warehouse. RestoreCollectionFilter turns UI filter values
 * into arguments for GetBalanceFilter, which builds the list's TaskFilter; every database method
 * runs its commands through TransactionHelper.InTransaction, passing along the optional caller
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Warehouse;
using System.Text;
using System.Data.SqlClient;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.WarehouseBalance {
	public class WarehouseBalanceFactory : TaskBaseObjectFactory<WarehouseBalance>
	{
		protected override bool OnlyCreatedDefault => true;
		
		/// <summary>
		/// The table name given to the base factory is the same warehouse_balance table that the
		/// hand-written SQL below reads and writes.
		/// </summary>
		public WarehouseBalanceFactory() : base("warehouse_balance") { }

		public void RecalcBalance(IDbTransaction transaction = null) {
			// Passing -1 and null makes both conditions "> 0", so every warehouse and every item
			// is recalculated.
			RecalculateBalance(-1, null, transaction);
		} 
		
		public void RecalcBalance(long nomenclatureId, List<long> warehouseIds, IDbTransaction transaction = null) {
			// With no item and no warehouses given, this overload does nothing, unlike the
			// parameterless one, which recalculates everything.
			if (nomenclatureId <= 0 && (warehouseIds == null || warehouseIds.Count == 0)) {
				return;
			}

			RecalculateBalance(nomenclatureId, warehouseIds, transaction);
		}
		
		public void RecalculateBalance(long nomenclatureId, List<long> warehouseIds, IDbTransaction transaction = null) {
			// Both fragments are pasted after a column name in the SQL. Item 42 gives "= 42" and
			// -1 gives "> 0". Warehouses [3, 8] are joined with commas by
			// CommonTools.JoinSeparator into an IN list, and a null or empty list gives "> 0".
			string nomencles = nomenclatureId > 0 ? string.Format("= {0}", nomenclatureId) : "> 0";
			string warehouses = warehouseIds != null && warehouseIds.Count > 0 ? $"IN ({CommonTools.JoinSeparator(warehouseIds, ",", false)})" : "> 0";

			// tc sums CountNom per warehouse and item, rounded to 2 places. tp takes PriceNom from
			// the row with the latest operationDate among documents of type 1, and the left join
			// with isnull gives 0 when there is none. The inner joins keep only warehouses in the
			// group aliased 'warehouse_config', and only non-group items whose parent is a group.
			var query = string.Format(
				@"
				select tc.warehouseId, tc.NomenclatureId, tc.RealCount, isnull(tp.LastPrice, 0) LastPrice,
					wh.Property_1_19 warehouseName, 
					nom.title NomenclatureTitle, nom.VendorCode, 
					gr.id groupId, gr.title groupTitle
				from (
					SELECT p.warehouseId, p.NomenclatureId, ROUND(SUM(p.CountNom), 2) RealCount
					FROM warehouse_documents_tablepart as p
					WHERE p.WarehouseId {0}
						AND p.NomenclatureId {1}
					GROUP BY p.warehouseId, p.NomenclatureId) tc
				left join (
					select p.WarehouseId, p.NomenclatureId, p.PriceNom LastPrice
					from warehouse_documents_tablepart p
					inner join (
						select p.WarehouseId, p.NomenclatureId, max(p.operationDate) lastDate
						from warehouse_documents_tablepart p
						inner join warehouse_documents d on d.id = p.parentid
						where d.documenttype = {2}
							and p.WarehouseId {3}
							and p.NomenclatureId {4}
						group by p.NomenclatureId, p.WarehouseId) t 
						on t.lastDate = p.operationDate 
							and t.NomenclatureId = p.NomenclatureId 
							and t.WarehouseId = p.WarehouseId) tp
					on tp.WarehouseId = tc.WarehouseId 
						and tp.NomenclatureId = tc.NomenclatureId
				inner join Items_17 wh on id = tc.WarehouseId 
					and wh.GroupId = (
						SELECT Id 
						FROM Groups_17 
						WHERE Alias = 'warehouse_config')
				inner join warehouse_nomenclature as nom on nom.id = tc.NomenclatureId and nom.IsGroup = 0
				inner join warehouse_nomenclature as gr on nom.parentid = gr.id and gr.IsGroup = 1
				",
				warehouses,
				nomencles,
				1,
				warehouses,
				nomencles
			);
			
			TransactionHelper.InTransaction(t => {
				// The casts assume the transaction from the helper is a SQL Server one, and every
				// command below shares it with the zeroing and upserts.
				SqlCommand cmd = new SqlCommand(query, t.Connection as SqlConnection);
				cmd.Transaction = t as SqlTransaction;
				
				// Rows are buffered before any other command runs, because an open SqlDataReader
				// occupies the connection and the zeroing and update commands need it.
				List<WarehouseBalanceUpdate> wbList = new List<WarehouseBalanceUpdate>();
				
				using(SqlDataReader nomReader = cmd.ExecuteReader()) {
					while (nomReader.Read()) {
						WarehouseBalanceUpdate wb = new WarehouseBalanceUpdate {
							warehouseId = Convert.ToInt64(nomReader["warehouseId"]),
							warehouseName = nomReader["warehouseName"].ToString(), 
							nomId = Convert.ToInt64(nomReader["NomenclatureId"]), 
							nomTitle = nomReader["NomenclatureTitle"].ToString(),
							vendorCode = nomReader["VendorCode"].ToString(),
							groupId = Convert.ToInt64(nomReader["groupId"]), 
							groupTitle = nomReader["groupTitle"].ToString(),
							realCount = Convert.ToDouble(nomReader["RealCount"]), 
							lastPrice = Convert.ToDouble(nomReader["LastPrice"])
						};
						// Value is count times last price, e.g. 3.5 units at 200 gives 700; items
						// with no typed document price get 0.
						wb.realPrice = wb.realCount * wb.lastPrice;
						wbList.Add(wb);
					}
				}
				
				// Every balance row of the chosen warehouses and items is zeroed first, so a row
				// that no longer has stock does not keep its old count.
				var zeroBalance = @"
					UPDATE warehouse_balance 
					SET realCount = 0, realPrice = 0 
					WHERE warehouseId " + warehouses + @" 
						AND nomenclatureId " + nomencles + @"
					";
					
				var cmdZeroBalance =
					new SqlCommand(zeroBalance, t.Connection as SqlConnection) {
						Transaction = t as SqlTransaction
					};
				
				// This has to run before the upserts, since afterwards only rows returned by the
				// query carry non-zero values.
				cmdZeroBalance.ExecuteNonQuery();

				if (wbList.Count > 0) {
					// For each result row, the script updates every balance row already matching
					// the warehouse and item, or inserts a new one. A new row gets the fixed
					// clientid shown and the current time for creationtime and timertime.
					var updateBalance = @"
						DECLARE @countBalance int = (SELECT COUNT(id) FROM warehouse_balance where warehouseId = @warehouseId and nomenclatureId = @nomId);

						IF(@countBalance > 0)
						BEGIN
							UPDATE warehouse_balance 
							SET warehouseName = @warehouseName, 
								nomenclatureName = @nomTitle, groupId = @groupId, groupName = @groupTitle, 
								realCount = @realCount, realPrice = @realPrice, vendorCode = @vendorCode
							WHERE warehouseId = @warehouseId and nomenclatureId = @nomId
						END
						ELSE
						BEGIN
							INSERT INTO warehouse_balance 
								(clientid, creationtime, timertime, warehouseId, warehouseName, 
								nomenclatureId, nomenclatureName, groupId, groupName, 
								realCount, realPrice, vendorCode) 
							VALUES (
								'3b420a2e-67c4-40ee-bbb3-7675d8ffb9e3', GETDATE(), GETDATE(), @warehouseId, @warehouseName,
								@nomId, @nomTitle, @groupId, @groupTitle, 
								@realCount, @realPrice, @vendorCode)
						END
					";

					foreach (var bUpdate in wbList) {
						// A new command is built for each row, so the parameters added below never
						// collide with those of the previous row.
						SqlCommand cmdUpdateBalance = new SqlCommand(updateBalance, t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
						
						cmdUpdateBalance.Parameters.AddWithValue("@warehouseId", bUpdate.warehouseId);
						cmdUpdateBalance.Parameters.AddWithValue("@warehouseName", bUpdate.warehouseName);
						cmdUpdateBalance.Parameters.AddWithValue("@nomId", bUpdate.nomId);
						cmdUpdateBalance.Parameters.AddWithValue("@nomTitle", bUpdate.nomTitle);
						cmdUpdateBalance.Parameters.AddWithValue("@groupId", bUpdate.groupId);
						cmdUpdateBalance.Parameters.AddWithValue("@groupTitle", bUpdate.groupTitle);
						cmdUpdateBalance.Parameters.AddWithValue("@realCount", bUpdate.realCount);
						cmdUpdateBalance.Parameters.AddWithValue("@realPrice", bUpdate.realPrice);
						cmdUpdateBalance.Parameters.AddWithValue("@vendorCode", bUpdate.vendorCode);
						
						cmdUpdateBalance.ExecuteNonQuery();
					}
				}
			}, transaction);
		}
		
		/// <summary>
		/// Sums realCount over warehouses in the 'warehouse_config' group whose Property_1_21 is 0,
		/// and ISNULL yields 0 when nothing matches. Convert.ToInt32 rounds the 2-place total to
		/// the nearest integer with ties to even, so 2.5 becomes 2 and 3.5 becomes 4.
		/// </summary>
		public int GetCountFreeNomenclatureOnPhysicalWarehouses(long nomenclatureId, IDbTransaction transaction = null) {
			int result = 0;
			
			TransactionHelper.InTransaction(t => {
				SqlCommand cmd = new SqlCommand(string.Format(
					@"
DECLARE @configWarehouseGroupId bigint = 0;
SET @configWarehouseGroupId = (SELECT Id FROM Groups_17 WHERE Alias = 'warehouse_config');

SELECT ISNULL(ROUND(SUM(wb.realCount), 2), 0) RealCount
FROM warehouse_balance as wb
WHERE wb.warehouseId in (SELECT Id
						FROM Items_17 as items17
						WHERE items17.GroupId = @configWarehouseGroupId and Property_1_21 = 0)
AND wb.nomenclatureId = {0};", 
					nomenclatureId
				),
				t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
				
				using(SqlDataReader dataReader = cmd.ExecuteReader()) {
					while (dataReader.Read()) {
						// The aggregate query returns a single row, so this loop assigns at most
						// once.
						result = Convert.ToInt32(dataReader["RealCount"]);			
					}
				}
			}, transaction);
			
			return result;
		}
		
		/// <summary>
		/// Same rounding to int as above, but for one warehouse and one item, read through
		/// ExecuteScalar.
		/// </summary>
		public int GetCountNomenclatureOnWarehouses(long nomenclatureId, long warehouseId, IDbTransaction transaction = null) {
			int result = 0;
			
			TransactionHelper.InTransaction(t => {
				SqlCommand cmd = new SqlCommand(string.Format(
					@"SELECT ISNULL(ROUND(SUM(realCount), 2), 0) RealCount
							FROM warehouse_balance
							WHERE warehouseId = {0} AND nomenclatureId = {1};", 
					warehouseId,
					nomenclatureId
				),
				t.Connection as SqlConnection);
				
				cmd.Transaction = t as SqlTransaction;
				
				result = Convert.ToInt32(cmd.ExecuteScalar());			
			}, transaction);
			
			return result;
		}
		
		/// <summary>
		/// Returns the distinct ids, as int, of warehouses in the 'warehouse_config' group with
		/// Property_1_21 equal to 0 that hold a positive count of the item. The result is an empty
		/// list when none qualify.
		/// </summary>
		public IEnumerable<int> GetFreeNomenclatureOnPhysicalWarehouses(long nomenclatureId, IDbTransaction transaction = null) {
			List<int> result = new List<int>();
			
			TransactionHelper.InTransaction(t => {
				SqlCommand cmd = new SqlCommand(string.Format(
					@"
DECLARE @configWarehouseGroupId bigint = 0;
SET @configWarehouseGroupId = (SELECT Id FROM Groups_17 WHERE Alias = 'warehouse_config');

SELECT DISTINCT(wb.warehouseId) WarehouseId
FROM warehouse_balance as wb
WHERE wb.warehouseId in (SELECT Id
						FROM Items_17 as items17
						WHERE items17.GroupId = @configWarehouseGroupId and Property_1_21 = 0)
AND wb.nomenclatureId = {0} AND wb.realCount > 0;", 
					nomenclatureId
				),
				t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

				using (SqlDataReader dataReader = cmd.ExecuteReader()) {
					if (dataReader.HasRows) {
						while (dataReader.Read())
							result.Add(Convert.ToInt32(dataReader["WarehouseId"]));
					}
				}
			}, transaction);
			
			return result;
		}
		
		/// <summary>
		/// Numeric values are formatted into the SQL text, while the three strings go in as
		/// parameters with null replaced by "". Only rows with a positive count are changed, so a
		/// zeroed row keeps its earlier contract data. Defaults of 0, "" and BaseObjectTypes.None
		/// clear the fields.
		/// </summary>
		public void SetContractClientIdInWarehouseBalance(
			long warehouseId,
			long nomenclatureId,
			long contractId = 0,
			string contractNumber = "",
			long clientId = 0,
			string clientFio = "",
			long relativeObjectId = 0,
			string relativeObjectName = "",
			BaseObjectTypes relativeObjectType = BaseObjectTypes.None,
			IDbTransaction transaction = null
		) {
			TransactionHelper.InTransaction(t => {
				SqlCommand cmd = new SqlCommand(string.Format(@"
							UPDATE warehouse_balance
							SET contractId = {0}, 
								contractNumber = @contractNumber, 
								ContractClientId = {1}, 
								ContractClientFio = @clientFio, 
								RelativeObjectId = {2}, 
								RelativeObjectName = @relativeObjectName,
								RelativeObjectType = {3}
							WHERE warehouseId = {4} AND nomenclatureId = {5} AND realCount > 0",
					contractId, 
					clientId, 
					relativeObjectId,
					(long)relativeObjectType,
					warehouseId,
					nomenclatureId
				),
				t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

				cmd.Parameters.AddWithValue("@contractNumber", contractNumber ?? "");
				cmd.Parameters.AddWithValue("@clientFio", clientFio ?? "");
				cmd.Parameters.AddWithValue("@relativeObjectName", relativeObjectName ?? "");

				cmd.ExecuteNonQuery();
			}, transaction);
		}
		
		/// <summary>
		/// Unlike the method above, this one updates the item's rows in every listed warehouse
		/// whatever their count. It throws when the list is empty, and a null list fails in Any()
		/// with ArgumentNullException.
		/// </summary>
		public void SetLastContractClientIdInWarehouseBalance(
			List<long> warehouseIds,
			long nomenclatureId,
			long contractId = 0,
			string contractNumber = "",
			long clientId = 0,
			string clientFio = "",
			IDbTransaction transaction = null
		) {
			if (warehouseIds.Any()) {
				TransactionHelper.InTransaction(t => {
					SqlCommand cmd = new SqlCommand(string.Format(@"
							UPDATE warehouse_balance
							SET LastContractId = {0}, 
								LastContractNumber = @contractNumber, 
								LastContractClientId = {1}, 
								LastContractClientFio = @clientFio
							WHERE warehouseId in ({2}) AND nomenclatureId = {3};",
						contractId, 
						clientId, 
						string.Join(",", warehouseIds),
						nomenclatureId
					),
					t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

					cmd.Parameters.AddWithValue("@contractNumber", contractNumber ?? "");
					cmd.Parameters.AddWithValue("@clientFio", clientFio ?? "");

					cmd.ExecuteNonQuery();
				}, transaction);
			} else {
				throw new Exception("Не переданы Id складов для записи полсдних договора и клиента объекту маяка");
			}
		}
		
		/// <summary>
		/// Lists, as long, each warehouse id from balance rows of the item whose count is positive;
		/// no warehouse-group filter is applied here.
		/// </summary>
		public IEnumerable<long> GetWarehouseIdListForNomIdAndCountGreatZero(long nomenclatureId, IDbTransaction transaction = null) {
			List<long> result = new List<long>();
			
			TransactionHelper.InTransaction(t => {
				SqlCommand cmd = new SqlCommand(string.Format(
					@"SELECT warehouseId
							FROM warehouse_balance
							WHERE nomenclatureId = {0} AND realCount > 0",
					nomenclatureId
				),
				t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

				using(var reader = cmd.ExecuteReader()) {
					while(reader.Read()) {
						result.Add(Convert.ToInt64(reader["warehouseId"]));
					}				
				}
			}, transaction);
			
			return result;
		}
		
		/// <summary>
		/// Totals count and value per warehouse id and name across all items. Each result record
		/// carries the warehouse name and both sums converted to decimal.
		/// </summary>
		public IEnumerable<WarehouseBalanceTable> GetWarehouseListWithCountNom(IDbTransaction transaction = null) {
			List<WarehouseBalanceTable> result = new List<WarehouseBalanceTable>();
			
			TransactionHelper.InTransaction(t => {
				SqlCommand cmd = new SqlCommand(@"
					SELECT 
						warehouseId
						,warehouseName
						,SUM(realCount) countNom
						,SUM(realPrice) priceNom
					FROM warehouse_balance
					GROUP BY warehouseId, warehouseName
					ORDER BY warehouseId
				",
				t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

				using (var reader = cmd.ExecuteReader()) {
					if (reader.HasRows) {
						while (reader.Read()) {
							WarehouseBalanceTable rec = new WarehouseBalanceTable {
								WarehouseTitle = reader["warehouseName"].ToString(),
								CountNomenclature = Convert.ToDecimal(reader["countNom"]),
								PriceNomenclature = Convert.ToDecimal(reader["priceNom"])
							};
							result.Add(rec);
						}
					}
				}
			}, transaction);
			
			return result;
		}

		/// <summary>
		/// Reads only the five known filter keys and ignores the rest. A count text that is empty
		/// or fails double.TryParse leaves 0, which GetBalanceFilter treats as no bound.
		/// </summary>
		public override object RestoreCollectionFilter(
			string moduleId, 
			List<long> aviableUserFilials,
			long currentUserFilial,
			List<long> aviableUserCompanies,
			long currentUserId,
			List<string> currentUserRoles,
			Dictionary<string, string> filter,
			int? pageNumber = default(int?), 
			int? pageSize = default(int?), 
			string sortProperty = null,
			SortModes orderDirection = SortModes.DESC)
		{
			List<long> warehouseIds = null;
			string txtSmartFilter = "";
			List<WarehouseConfigItem> warehouseList = null;
			double fromCount = 0;
			double toCount = 0;
			bool isGreatZero = false;

			foreach (var key in filter.Keys) {
				var value = filter[key];
				switch (key) {
					case "txtSmartFilter" :
						txtSmartFilter = value;

						break;
					case "ddlWarehouse" :
						// If every chosen id is missing from the cache, warehouseList ends up
						// empty and GetBalanceFilter adds no warehouse condition.
						warehouseIds = DtoUtils.RestoreLongCollection(value);

						if (warehouseIds != null) {
							var factory = new WarehouseConfigFactory();
							var warehouses = factory.GetAllFromCacheInUse().ToList();

							warehouseList = new List<WarehouseConfigItem>();

							// A chosen id that is not among the cached warehouses in use is
							// skipped.
							warehouseIds.ForEach(id => {
								// Take(1) adds at most one cached item per id, though an id chosen
								// twice is added twice.
								warehouseList.AddRange(warehouses.Where(w => w.ItemID == id).Take(1));
							});
						}
						break;
					case "chbGreateFromZero" :
						isGreatZero = DtoUtils.RestoreBoolValueWithDefault(value);
						break;
					case "txtCountFrom" :
						if (!string.IsNullOrEmpty(value)) {
							double numValueFrom;
							if (double.TryParse(value, out numValueFrom)) {
								fromCount = numValueFrom;
							}
						}
						break;
					case "txtCountTo" :
						if (!string.IsNullOrEmpty(value)) {
							double numValueTo;
							if (double.TryParse(value, out numValueTo)) {
								toCount = numValueTo;
							}
						}
						break;
				}
			}

			// The list stays empty here, so no groupId condition is ever added from this path.
			var groupsForSearch = new List<long>();
			
			return GetBalanceFilter(txtSmartFilter, groupsForSearch, warehouseList, fromCount, toCount, isGreatZero);
		}

		/// <summary>
		/// Text search uses LIKE over the listed columns. Count bounds are added only when above 0,
		/// so 0 or a negative value means no bound. After the clause builder's text is appended,
		/// the warehouse, positive-count and group conditions are joined with " and ". For example,
		/// with warehouses 5 and 7, checkIsGreatZero set and nothing else, an empty filter becomes
		/// "warehouseId in (5,7) and  realCount &gt; 0 ". groupsForSearch must not be null, since
		/// its Count is read.
		/// </summary>
		public TaskFilter GetBalanceFilter(string text, List<long> groupsForSearch,
            List<WarehouseConfigItem> warehouseList = null, double countFrom = 0, double countTo = 0, bool checkIsGreatZero = false)
		{
			TaskFilter filter = CreateFilter();
			
			StringBuilder filterClause = new StringBuilder();

			DefaultTaskItemsFactory<WarehouseBalance>.AppendFilter(filter, filterClause, text, null, Conditions.Like, "text", "id", "warehouseName", "nomenclatureName", "realCount", "vendorCode", "contractNumber", "ContractClientFio", "RelativeObjectName", "LastContractNumber", "LastContractClientFio");

			if (countFrom > 0) {
				DefaultTaskItemsFactory<WarehouseBalance>.AppendFilter(filter, filterClause, countFrom, null, Conditions.GreaterOrEqual, "countFrom", "realCount");
			}
			
			if (countTo > 0) {
				DefaultTaskItemsFactory<WarehouseBalance>.AppendFilter(filter, filterClause, countTo, null, Conditions.LessOrEqual, "countTo", "realCount");
			}
			
			filter.AdditionalFilter += filterClause.ToString();

			if (warehouseList != null && warehouseList.Count > 0) {
				if (filter.AdditionalFilter != "") {
					filter.AdditionalFilter += " and ";
				}
								
				filter.AdditionalFilter += string.Format("warehouseId in ({0})", string.Join(",", warehouseList.Select(x => x.ItemID)));
			}
			
			if (checkIsGreatZero == true) {
				if (filter.AdditionalFilter != "") {
					filter.AdditionalFilter += " and ";
				}
				
				filter.AdditionalFilter += " realCount > 0 ";
			}
			
			if (groupsForSearch.Count > 0) {
				if (filter.AdditionalFilter != "") {
					filter.AdditionalFilter += " and ";
				}
				
				filter.AdditionalFilter += string.Format("groupId in ({0})", string.Join(",", groupsForSearch));
			}

			
			
			return filter;
		}
	}

	/// <summary>
	/// Holds one row read by RecalculateBalance until the reader is closed and the balance table
	/// can be written.
	/// </summary>
	class WarehouseBalanceUpdate
	{
		internal long warehouseId { get; set; }

		internal string warehouseName { get; set; }

		internal long nomId { get; set; }

		internal string nomTitle { get; set; }
		
		internal string vendorCode { get; set; }

		internal long groupId { get; set; }

		internal string groupTitle { get; set; }

		internal double realCount { get; set; }

		internal double lastPrice { get; set; }

		/// <summary>
		/// Derived in RecalculateBalance as realCount times lastPrice rather than read from the
		/// query.
		/// </summary>
		internal double realPrice { get; set; }
	}
}
