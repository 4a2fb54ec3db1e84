/*
 * Builds database queries over act records for lookups by car and for the filtered act list,
 * passing table id 11 to the base factory. GetLastAct and GetActsByAuto build a filter and run it
 * inside the caller's transaction. RestoreCollectionFilter turns the UI's key-value filter
 * dictionary into typed values and passes most of them to GetActsFilter. It then adds the state,
 * sign-state and new-damage conditions to the query it gets back. GetActsFilter adds each supplied
 * criterion as a further condition, with the free-text search and the filial list each grouped as
 * an OR block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Tortalor.Aquilon2.Core;
using System.Linq;
using DRADELIN.Base.Auto;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Acts
{
    public class ActItemsFactory : CoreBaseObjectFactory<ActInfo>
    {
        /// <summary>
        /// This field is public and mutable. The constructor reads it at construction time, so
        /// changing it affects only factories created afterwards.
        /// </summary>
        public static long TableIdConst = 11;

        public ActItemsFactory()
            : base(TableIdConst)
        {
        }

        /// <summary>
        /// Получить последний акт (с конечными статусами) по автомобилю для рекомендаций
        /// </summary>
        public ActInfo GetLastAct(long autoId, List<ActStates> states, List<ActTypes> types, IDbTransaction tran)
        {
            var filter = CreateNewFilter();
            // A non-positive car id adds no car condition, so the query then spans all cars.
            if (0 < autoId)
                filter = filter.Condition("autoId", autoId);

            // Null or empty state and type lists impose no restriction. Enum values are compared
            // as their long values.
            if (states != null && states.Count > 0)
                filter = filter.Condition("actState", SearchSign.In, states.Select(x => (long)x).ToArray());

            if (types != null && types.Count > 0)
                filter = filter.Condition("actType", SearchSign.In, types.Select(x => (long)x).ToArray());

            // Sorting by finish time descending puts the most recently finished act first in the
            // result.
            filter = filter.OrderBy("finishedTime", SortModes.DESC);

            return GetItemByFilter(filter, tran);
        }

        public override object RestoreCollectionFilter(string moduleId, 
                                                              List<long> aviableUserFilials, 
                                                              long currentUserFilial, 
                                                              List<long> aviableUserCompanies, 
                                                              long currentUserId, 
                                                              List<string> currentUserRoles, 
                                                              Dictionary<string, string> filter, 
                                                              int? pageNumber, 
                                                              int? pageSize, 
                                                              string sortProperty, 
                                                              SortModes orderDirection)
        {
            string smartFilter = null;
            ActStates? state = null;
            ActSignState? signState = null;
            List<ActTypes> types = null;
            List<long> contractTypes = null;
            DateTime? planFrom = null;
            DateTime? planTo = null;
            DateTime? factFrom = null;
            DateTime? factTo = null;
            List<long> filialsIds = null;
            bool rentOnly = false;
            DateTime? lastModifyFrom = null;
            DateTime? lastModifyTo = null;
            List<long> arr = null;

            // Unknown keys are ignored. Each recognized key sets its own variable, and the
            // DtoUtils helpers decide how a malformed value is handled.
            foreach (var key in filter.Keys)
            {
                var value = filter[key];
                switch (key)
                {
                    case "txtSmartFilter":
                        smartFilter = value;
                        break;
                    case "ddlActType":
                        {
                            // The multi-select value is restored as a list of longs and cast to
                            // act types. A null result leaves types null, which means no type
                            // condition.
                            arr = DtoUtils.RestoreLongCollection(value);
                            if (arr != null)
                                types = arr.Select(x => (ActTypes)x).ToList();

                            break;
                        }
                    case "ddlContractType":
                        {
                            contractTypes = DtoUtils.RestoreLongCollection(value);
                            break;
                        }
                    case "datePlanFrom":
                        {
                            planFrom = DtoUtils.RestoreDate(value);
                            break;
                        }
                    case "datePlanTo":
                        {
                            planTo = DtoUtils.RestoreDate(value);
                            break;
                        }
                    case "dateFactFrom":
                        {
                            factFrom = DtoUtils.RestoreDate(value);
                            break;
                        }
                    case "dateFactTo":
                        {
                            factTo = DtoUtils.RestoreDate(value);
                            break;
                        }
                    case "ddlFilials":
                        {
                            // The filial selection is restored against the user's available
                            // filials and current filial rather than taken as is.
                            filialsIds = DtoUtils.RestoreFilials(value, aviableUserFilials, currentUserFilial);
                            break;
                        }
                    case "ddlActState":
                        {
                            long? ls = DtoUtils.RestoreLongValue(value);
                            if (ls != null)
                                state = (ActStates)ls;
                            break;
                        }
                    case "ddlActSignState":
                        {
                            long? ls = DtoUtils.RestoreLongValue(value);
                            if (ls != null)
                                signState = (ActSignState)ls;
                            break;
                        }
                    case "chbNewDamages":
                        {
                            // The new-damages checkbox maps to the HasNewDamages condition that is
                            // added after the base filter is built.
                            rentOnly = DtoUtils.RestoreBoolValueWithDefault(value);
                            break;
                        }
                    case "dtLastModificationFrom":
                        {
                            lastModifyFrom = DtoUtils.RestoreDate(value);
                            break;
                        }
                    case "dtLastModificationTo":
                        {
                            lastModifyTo = DtoUtils.RestoreDate(value);
                            break;
                        }

                }
            }

            long? userId = null;
            // The userId passed is always null and the car id is -1, so no user or car condition
            // is applied. States are passed as null too, and the single selected state is added
            // afterwards instead.
            var res = GetActsFilter(userId, null, types, contractTypes, planFrom, planTo, factFrom, factTo, lastModifyFrom, lastModifyTo, -1,
                                           smartFilter, filialsIds);
            if (rentOnly)
                res.Condition("HasNewDamages", true);

            if (state != null)
                res.Condition("actState", (long)state);

            if (signState != null)
                res.Condition("ActSignState", (long)signState);

            return res;
        }

        public Query GetActsFilter(long? userId, List<ActStates> states, List<ActTypes> types, List<long> contractTypes, DateTime? plannedTimeMin, DateTime? plannedTimeMax, DateTime? clientTimeMin, DateTime? clientTimeMax, DateTime? lastModificationFrom, DateTime? lastModificationTo, long autoId, string smartFilter, IEnumerable<long> filialCodes)
        {
            var filter = CreateNewFilter();

            if (userId != null)
                filter = filter.Condition("userId", userId.Value);

            if (states != null && states.Count > 0)
                filter.Condition("actState", SearchSign.In, states.Select(x => (long)x).ToArray());

            // Time bounds use strict Greater and Lower comparisons, so an act whose time falls
            // exactly on a bound is excluded.
            if (plannedTimeMin.HasValue)
                filter = filter.Condition("plannedTime", SearchSign.Greater, plannedTimeMin.Value);

            if (plannedTimeMax.HasValue)
                filter = filter.Condition("plannedTime", SearchSign.Lower, plannedTimeMax.Value);

            if (clientTimeMin.HasValue)
                filter = filter.Condition("clientTime", SearchSign.Greater, clientTimeMin.Value);

            if (clientTimeMax.HasValue)
                filter = filter.Condition("clientTime", SearchSign.Lower, clientTimeMax.Value);

            if (autoId > 0)
                filter = filter.Condition("autoId", autoId);

            // The free-text search forms its own OR group. It matches the car title against the
            // whole text and against each brand pattern derived from it, plus several numerically
            // keyed fields. The whole group is then ANDed into the main filter.
            if (!string.IsNullOrEmpty(smartFilter))
            {
                var autoCond = CreateNewFilter();
                autoCond.Or();
                foreach (var pattern in CarTypes.GetMarkaPatterns(smartFilter))
                {
                    autoCond.Condition("autoTitle", SearchSign.LIKE, "%" + pattern + "%");
                }
                autoCond.Condition("autoTitle", SearchSign.LIKE, "%" + smartFilter + "%");
                autoCond.Condition(-12L, SearchSign.LIKE, "%" + smartFilter + "%");
                autoCond.Condition(-3L, SearchSign.LIKE, "%" + smartFilter + "%");
                autoCond.Condition(5L, SearchSign.LIKE, "%" + smartFilter + "%");

                // When GetLong yields a positive value from the text, an exact match is also
                // allowed. For example, 1234 adds an equality test with 1234 beside the LIKE
                // matches.
                var smartFilterId = CommonTools.GetLong(smartFilter, false);
                if (smartFilterId > 0)
                    autoCond.Condition(-8L, SearchSign.Equal, smartFilterId);

                filter = filter.And(autoCond);
            }

            if (types != null && types.Count > 0)
                filter = filter.Condition("actType", SearchSign.In, types.Select(x => (long)x).ToArray());

            if (contractTypes != null && contractTypes.Count > 0)
                filter = filter.Condition("contractCustomType", SearchSign.In, contractTypes.ToArray());

            if (filialCodes != null && filialCodes.Any())
            {
                // Filials form an OR group of equality conditions, so an act in any listed filial
                // passes. The group is then ANDed with the rest of the filter.
                var subFilter = CreateNewEmptyFilter();
                foreach (var fc in filialCodes)
                {
                    subFilter = subFilter.Or().Condition("filialId", fc);
                }

                filter = filter.And(subFilter);
            }

            // Modification dates are cut to whole days. The upper bound is the inclusive start of
            // the following day, so a To value at any time on day D reaches the midnight that
            // starts day D+1.
            if (lastModificationFrom.HasValue)
                filter = filter.Condition(DbItemField.LastModification, SearchSign.Greater, lastModificationFrom.Value.Date);
            if (lastModificationTo.HasValue)
                filter = filter.Condition(DbItemField.LastModification, SearchSign.LowerOrEqual, lastModificationTo.Value.Date.AddDays(1));

            return filter;
        }

        public List<ActInfo> GetActsByAuto(long autoId, IDbTransaction tran)
        {
            var filter = CreateNewFilter();
            // As in GetLastAct, a non-positive id leaves the filter unrestricted.
            if (0 < autoId)
                filter = filter.Condition("autoId", autoId);

            return GetByFilter(filter, tran).ToList();
        }
    }
}
