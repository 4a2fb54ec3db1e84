/*
 * Builds, loads and filters collateral records from the Collateral table, and turns generic
 * CollateralBase rows into their concrete collateral classes. RestoreCollectionFilter parses a UI
 * filter dictionary into typed criteria, and GetFilter turns those criteria into a MyTaskFilter.
 * GetItems adds sorting and a row limit to that filter and runs it through GetByFilter; GetByType
 * reuses GetItems with only the type set. GetByIds runs a separate query for each batch of ids.
 * The text search targets the MainField columns that each concrete collateral's FixRedundancy
 * fills in.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Electronics;
using DRADELIN.Base.Collaterals.Jewelery;
using DRADELIN.Base.Collaterals.Other;
using DRADELIN.Base.Collaterals.RealEstate;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Collaterals.Watch;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Collaterals.Common
{
    public class CollateralItemsFactory : MyTaskBaseObjectFactory<CollateralBase>
    {
		protected override string TableName => "Collateral";

		/// <summary>
		/// Picks the concrete class from CollateralType and wraps the given record in it through
		/// the copying constructor. A null value, or a type with no case here such as None, yields
		/// null.
		/// </summary>
		public override CollateralBase Create(CollateralBase value)
        {
            switch (value?.CollateralType)
            {
                case CollateralTypes.Auto: return Create<CollateralAuto>(value);
                case CollateralTypes.Other: return Create<CollateralOther>(value);
                case CollateralTypes.Electronics: return Create<CollateralElectronics>(value);
                case CollateralTypes.Jewelery: return Create<CollateralJewelery>(value);
                case CollateralTypes.Watch: return Create<CollateralWatch>(value);
                case CollateralTypes.Realty: return Create<CollateralRealEstate>(value);
                default: return null;
            }
        }

        /// <summary>
        /// Needs T to have a public constructor taking one CollateralBase, as CollateralAuto,
        /// CollateralRealEstate and CollateralWatch do; otherwise Activator throws.
        /// </summary>
        public virtual T Create<T>(CollateralBase value) where T : CollateralBase
        {
            return (T)Activator.CreateInstance(typeof(T), value);
        }

        public virtual T Create<T>() where T : CollateralBase
        {
            return Activator.CreateInstance<T>();
        }

        /// <summary>
        /// The new object keeps its default values, including the CollateralType set by its
        /// parameterless constructor, and is added inside the caller's transaction before being
        /// returned.
        /// </summary>
        public virtual T CreateAndAdd<T>(IDbTransaction transaction) where T : CollateralBase
        {
            T obj = Create<T>();
            Add(obj, transaction);
            return obj;
        }

        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {
            var txtSmartFilter = "";
            List<long> filials = null;
            DateTime? dateFrom = null;
            DateTime? dateTo = null;
            CollateralTypes? ddlCollateralType = null;
            CollateralStates? ddlCollateralStatus = null;

            var dataFrom = filter;
            // Keys not listed in the switch are ignored. A criterion whose key is absent stays
            // null, or stays empty text for the search.
            foreach (var key in dataFrom.Keys)
            {
                var val = dataFrom[key];
                switch (key)
                {
                    case "txtSmartFilter":
                        txtSmartFilter = val;
                        break;
                    case "ddlFilial":
                        filials = DtoUtils.RestoreFilials(val, aviableUserFilials, currentUserFilial);
                        break;
                    case "dateFrom":
                        dateFrom = DtoUtils.RestoreDate(val);
                        break;
                    case "dateTo":
                        dateTo = DtoUtils.RestoreDate(val);
                        break;
                    case "ddlCollateralType":
                        var ddlCollateralTypeValue = DtoUtils.RestoreLongValue(val);
                        // A null result leaves the type unset; otherwise the number is cast
                        // directly to CollateralTypes.
                        ddlCollateralType = ddlCollateralTypeValue == null ? (CollateralTypes?)null : (CollateralTypes?)ddlCollateralTypeValue.Value;
                        break;
                    case "ddlCollateralStatus":
                        var ddlCollateralStatusValue = DtoUtils.RestoreLongValue(val);
                        ddlCollateralStatus = ddlCollateralStatusValue == null ? (CollateralStates?)null : (CollateralStates?)ddlCollateralStatusValue.Value;
                        break;

                }
            }

            return GetFilter(dateFrom, dateTo, ddlCollateralType, ddlCollateralStatus, filials, txtSmartFilter);
        }

        /// <summary>
        /// Every AppendFilter call shares the same filter and StringBuilder, and the text collected
        /// in sb is appended to AdditionalFilter only after all six calls. The search text is
        /// compared with Like against Name, MainField1 to MainField3 and both contract names.
        /// Branch ids are compared with Equal against FilialCode.
        /// </summary>
        public virtual MyTaskFilter GetFilter(DateTime? dateFrom, DateTime? dateTo, CollateralTypes? collateralType, CollateralStates? collateralState,  List<long> filialIds, string smartFilter)
        {
            var filter = NewFilter;

            var sb = new StringBuilder();
            DefaultMyTaskItemsFactory<CollateralBase, long>.AppendFilter<DateTime>(filter, sb, dateFrom, null, Conditions.GreaterOrEqual, "CreatedDateTimeDtMin", "CreatedDateTimeDt");
            DefaultMyTaskItemsFactory<CollateralBase, long>.AppendFilter<DateTime>(filter, sb, dateTo, null, Conditions.LessOrEqual, "CreatedDateTimeDtMax", "CreatedDateTimeDt");
            DefaultMyTaskItemsFactory<CollateralBase, long>.AppendFilter<CollateralTypes>(filter, sb, collateralType, null, Conditions.Equal, "CollateralTypeLn", "CollateralTypeLn");
            DefaultMyTaskItemsFactory<CollateralBase, long>.AppendFilter<CollateralStates>(filter, sb, collateralState, null, Conditions.Equal, "CollateralStateLn", "CollateralStateLn");
            DefaultMyTaskItemsFactory<CollateralBase, long>.AppendFilter<string>(filter, sb, smartFilter, null, Conditions.Like, "smartFilter", "Name", "MainField1", "MainField2", "MainField3", "InContractName", "OutContractName");
            DefaultMyTaskItemsFactory<CollateralBase, long>.AppendFilter<long>(filter, sb, filialIds, Conditions.Equal, "FilialCode", "FilialCode");
            filter.AdditionalFilter += sb.ToString();
            return filter;
        }

		/// <summary>
		/// CommonTools.SplitArray is given the ids with a size of 500, and each batch reads
		/// NewFilter again, so one batch's condition is never added to another's filter. Results
		/// are concatenated in batch order; for ids 1, 2 and 3 the added text is " id in (1,2,3)".
		/// </summary>
		public IEnumerable<CollateralBase> GetByIds(List<long> ids, IDbTransaction transaction = null)
		{
			var allItems = new List<CollateralBase>();

			foreach (var batch in CommonTools.SplitArray(ids, 500))
			{
				var filter = NewFilter;
				filter.AdditionalFilter += $" id in ({string.Join(",", batch)})";
				allItems.AddRange(GetByFilter(filter, transaction));
			}

			return allItems;
		}


		public virtual IEnumerable<CollateralBase> GetItems(string sortColumn, SortOrder sortOrder, int? take, DateTime? dateFrom, DateTime? dateTo, CollateralTypes? collateralType,
            CollateralStates? collateralState, List<long> filialIds, string smartFilter, IDbTransaction transaction = null)
        {
            var filter = GetFilter(dateFrom, dateTo, collateralType, collateralState, filialIds, smartFilter);
            // Sorting is applied only when an order is given and the column name consists solely
            // of word characters, dots and square brackets. Otherwise OrderQuery is left as
            // GetFilter set it. For example, "Name" with Ascending gives " order by Name asc", and
            // Descending gives desc.
            if (SortOrder.Unspecified != sortOrder && !String.IsNullOrEmpty(sortColumn) && Regex.IsMatch(sortColumn, @"^[\w\.\[\]]+$"))
            {
                var sortModeStr = (sortOrder == SortOrder.Ascending) ? "asc" : "desc";
                filter.OrderQuery = $" order by {sortColumn} {sortModeStr}";
            }

            // Setting take also resets Skip to 0, so a limited result always starts at the first
            // row.
            if (take != null)
            {
                filter.Skip = 0;
                filter.Take = take;
            }
            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// Returns collateral of one type with no date, state, branch or search criteria, and with
        /// no explicit order or limit.
        /// </summary>
        public IEnumerable<CollateralBase> GetByType(CollateralTypes type, IDbTransaction transaction = null)
        {
            return GetItems(sortColumn: null, sortOrder: SortOrder.Unspecified, take: null, dateFrom: null, dateTo: null, collateralType: type, collateralState: null, filialIds: null, smartFilter: null, transaction:  transaction);
        }
	}
}
