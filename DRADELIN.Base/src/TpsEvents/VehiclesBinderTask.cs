/*
 * Periodically links local vehicles to their identifiers in external TPS providers. The
 * constructor registers BindAction with the base periodic task at a three-hour interval. Each run
 * fetches the provider vehicle list, matches entries to local vehicles by registration number, and
 * writes any missing or changed external id into that vehicle's TpsExternalIds map. The start of
 * the run, the fetched list, the stop and any errors are written to the user log.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DRADELIN.Base.Auto;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.TaskManagment;
using DRADELIN.Base.Modules.Configs.TpsEvents;
using DRADELIN.Base.Services.Interaction.Tps;
using DRADELIN.Base.UserLogs;
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Base.TpsEvents
{
    public class VehiclesBinderTask : SimplePeriodicTask
    {
        private static async Task BindAction(CancellationToken ct)
        {
            UserLogManager.Instance.AddMessageLog(@"VehiclesBinderTask:BindAction", UserActionType.Start, "", "", "", "");

            try
            {
                var binder = new TpsVehicleBinder(TpsEventsConfig.Instance.GetEnabledProvidersConfig());
                if (binder == null)
                {
                    return;
                }

                var items = await binder.GetVehiclesAsync(ct);

                if(items != null)
                    UserLogManager.Instance.AddMessageLog(@"VehiclesBinderTask:BindAction", UserActionType.Action, @"ItemsList", JsonConvert.SerializeObject(items), "", "");

                // Entries without a registration number in Item3 cannot be matched and are
                // skipped; each remaining vehicle is looked up and updated in its own transaction.
                foreach (var vehicle in items.Where(p => !string.IsNullOrEmpty(p.Item3)))
                {
                    await
                        TransactionHelper.InTransactionAsync(async (t, c) =>
                        {
                            // The synchronous factory lookup and Update calls are wrapped in
                            // Task.Run with the transaction's token; a vehicle with no local match
                            // is left unchanged.
                            var auto = await Task.Run(() => new VehicleItemsFactory().GetByRegNumber(vehicle.Item3, t), c);
                            if (auto == null)
                            {
                                return;
                            }

                            var externalIds = auto.TpsExternalIds;
                            // Item1 keys the map and Item2 is the external id; the map is written
                            // only when the key is absent or holds a different value, and then
                            // assigned back through the property so the entity receives the
                            // change.
                            if (!externalIds.ContainsKey(vehicle.Item1) || externalIds[vehicle.Item1] != vehicle.Item2)
                            {
                                externalIds[vehicle.Item1] = vehicle.Item2;
                                auto.TpsExternalIds = externalIds;

                                // An Update that returns false is turned into an exception inside
                                // the transaction callback.
                                if (!await Task.Run(() => auto.Update(t), c))
                                {
                                    throw new Exception();
                                }
                            }
                        }, ct: ct);
                }

                UserLogManager.Instance.AddMessageLog(@"VehiclesBinderTask:BindAction", UserActionType.Stop, "", "", "", "");
            }
            catch (Exception e)
            {
                // Errors are logged and then rethrown, so the caller of the run also sees the
                // failure.
                UserLogManager.Instance.AddErrorLog(@"VehiclesBinderTask:BindAction", e);
                throw e;
            }
        }

        /// <inheritdoc />
        public VehiclesBinderTask() : base(BindAction, TimeSpan.FromHours(3))
        { }
    }
}
