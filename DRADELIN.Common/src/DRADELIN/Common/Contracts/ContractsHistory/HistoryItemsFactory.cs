using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Common.Modules.ContractHistory;
using OBBELOR.Libs.Services.Tasks;

namespace DRADELIN.Common.Contracts.ContractsHistory
{
    /// <summary>
    /// Factory of the contract history records (lombardContractHistory): the daily snapshots
    /// written by Utils.CreateContractsHistory, read by the contract history module and the
    /// reserve figures of the reports.
    /// </summary>
    public class HistoryItemsFactory : TaskBaseObjectFactory<HistoryItem>
    {
        public HistoryItemsFactory() : base(HistoryItem.TableName) { }

        public IEnumerable<HistoryItem> GetAll()
        {
            return GetAll(null);
        }

        public override BaseDtoFactory GetDtoFactory()
        {
            return new ContractHistoryDtoFactory();
        }

        /// <summary>
        /// Turns the history module's filter (smart text, record date range, contract type,
        /// contract state) into a TaskFilter limited to the user's filials; unknown keys are
        /// ignored.
        /// </summary>
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId,
            List<string> currentUserRoles, Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {
            string smartFilterText = null;
            DateTime? dateFrom = null;
            DateTime? dateTo = null;
            List<DogovorFamily?> families = null;
            string contractsState = null;

            foreach (var key in filter.Keys)
            {
                var val = filter[key];

                switch (key)
                {
                    case BaseDtoFactory.SmartFilterKey:
                        smartFilterText = val;
                        break;
                    case "dateAccountBegin":
                        dateFrom = DtoUtils.RestoreDate(val);
                        break;
                    case "dateAccountEnd":
                        dateTo = DtoUtils.RestoreDate(val);
                        break;
                    case "ddlContractType":
                        var contractType = DtoUtils.RestoreLongCollection(val);
                        if (contractType != null)
                        {
                            families = contractType.Select(x => (DogovorFamily?)((int)x)).ToList();
                        }
                        break;
                    case "ddlCurrentContractsState":
                        contractsState = val;
                        break;
                }
            }

            return GetFilter(smartFilterText, dateFrom, dateTo, aviableUserFilials, families, contractsState);
        }

        /// <summary>
        /// Filter of history records. dateFrom and dateTo bound the record date (AccountDate) by
        /// whole days, so the same date for both gives the records of that day. Null arguments
        /// set no condition; "открытые" and "реализация" select the open (8, 11, 18) and
        /// realisation (10) contract states, any other state value none.
        /// </summary>
        public TaskFilter GetFilter(string smartFilterText, DateTime? dateFrom, DateTime? dateTo, List<long> filialIds, List<DogovorFamily?> families, string contractsState)
        {
            var filter = base.CreateFilter();

            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(smartFilterText))
            {
                AppendFilter(filter, sb, smartFilterText, checkNull: null, condition: Conditions.Like, parameterName: "text", properties: new[] { "ContractNumber", "ContractClientName" });
            }
            AppendFilter(filter, sb, dateFrom == null ? dateFrom : dateFrom.Value.Date, checkNull: null, condition: Conditions.GreaterOrEqual, parameterName: "dateMin", properties: new[] { "AccountDate" });
            AppendFilter(filter, sb, dateTo == null ? dateTo : dateTo.Value.Date.AddDays(1), checkNull: null, condition: Conditions.Less, parameterName: "dateMax", properties: new[] { "AccountDate" });

            if (filialIds != null)
            {
                AppendFilter(filter, sb, filialIds, Conditions.Equal, "filial", "FilialId");
            }

            if (families != null)
            {
                var codes = families.Where(x => x.HasValue).Select(x => x.Value.GetDogovorFamilyCode()).Where(x => x != "").Distinct().ToList();
                AppendFilter(filter, sb, codes, Conditions.Equal, "family", "FamilyCode");
            }

            List<int> states = null;
            switch (contractsState)
            {
                case "открытые":
                    states = new List<int> { (int)DogovorState.Opened, (int)DogovorState.Extended, (int)DogovorState.ExtendedOpened };
                    break;
                case "реализация":
                    states = new List<int> { (int)DogovorState.Realisation };
                    break;
            }
            if (states != null)
            {
                AppendFilter(filter, sb, states, Conditions.Equal, "state", "ContractState");
            }

            filter.AdditionalFilter += sb.ToString();
            return filter;
        }
    }
}
