/*
 * Keeps a process-wide static cache of additional services, keyed by item id. Init must run first.
 * It rebuilds the cache from the items of the root group with alias AddServicesGroupAlias, inside
 * a transaction, and creates that group if it is missing. UpdateServiceInBuffer and
 * DeleteServiceFromBuffer keep the cache in step afterwards. GetAddService reads one service from
 * the database without touching the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.AddServices
{
    public class Config
    {
        public static string AddServicesGroupAlias = "settings_addservices";

        public static Group AddServicesBaseGroup = null;

        public static Dictionary<long, AddServiceInfo> AddServicesCache = new Dictionary<long, AddServiceInfo>();

        public static void UpdateServiceInBuffer(AddServiceInfo service)
        {
            // Insert-or-replace by ItemID, so calling it twice for one service leaves one entry.
            if (AddServicesCache.ContainsKey(service.ItemID))
            {
                AddServicesCache[service.ItemID] = service;
            }
            else
            {
                AddServicesCache.Add(service.ItemID, service);
            }
        }

        public static void DeleteServiceFromBuffer(long id)
        {
            // Removing an id that is not cached does nothing.
            if (AddServicesCache.ContainsKey(id))
            {
                AddServicesCache.Remove(id);
            }
        }

        public static AddServiceInfo GetAddService(long id, System.Data.IDbTransaction t)
        {
            var service = new Item(BaseInfo.ConfigSettings.DefaultLanguage, 17L, id);
            service.Select(LoadingType.None, t);
            return new AddServiceInfo(service);
        }

        /// <summary>
        /// Resets both statics first, so a failed run leaves no root group and an empty cache
        /// rather than stale data.
        /// </summary>
        public static void Init(System.Data.IDbTransaction tran = null)
        {
            AddServicesBaseGroup = null;
            AddServicesCache = new Dictionary<long, AddServiceInfo>();
            var groupAlias = AddServicesGroupAlias;
            TransactionHelper.InTransaction(t =>
            {
                var q = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17L)
                    .Condition(DbItemField.Alias, groupAlias);
                q.Transaction = t;
                AddServicesBaseGroup = q.QueryGroup();
                // If the group is missing it is created with ParentId 0 and then selected again to
                // load its stored state. A null result from InsertIdentity is treated as failure.
                if (AddServicesBaseGroup == null)
                {
                    AddServicesBaseGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17L);
                    AddServicesBaseGroup.ParentId = 0;
                    AddServicesBaseGroup.Title = "Дополнительные услуги";
                    AddServicesBaseGroup.Alias = groupAlias;
                    if (AddServicesBaseGroup.InsertIdentity(t) == null)
                    {
                        AddServicesBaseGroup = null;
                    }
                    else
                    {
                        AddServicesBaseGroup.Select(LoadingType.None, t);
                    }
                }
                if (AddServicesBaseGroup == null) throw new Exception("отсутвует корневая группа дополнительных услуг");
                foreach (var item in AddServicesBaseGroup.Items.Values)
                {
                    var service = new AddServiceInfo(item);
                    // An item id seen twice is added only once.
                    if (AddServicesCache.ContainsKey(item.ID) == false)
                    {
                        AddServicesCache.Add(service.ItemID, service);
                    }
                }
                // Rebuilds the dictionary in SortIndex order.
                AddServicesCache = (from x in AddServicesCache orderby x.Value.SortIndex select x).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }, tran);
        }

        public static List<AddServiceInfo> GetSortedAddSeviceList(bool onlyEnabled, List<AddCalculationEventTypes> possibleTypes)
        {
            return (from x in AddServicesCache.Values
                    where (!onlyEnabled || x.NonUse == false) && (possibleTypes == null || x.CalculationEventType == AddCalculationEventTypes.AllEvents || possibleTypes.Contains(x.CalculationEventType))
                    orderby x.SortIndex
                    select x).ToList();
        }
    }
}
