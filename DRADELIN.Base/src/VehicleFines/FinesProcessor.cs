/*
 * Pulls fines from the configured provider service, keeps only valid entries and saves each one
 * through the items factory, oldest first, in its own transaction. Each fine's save runs inside
 * ExceptionsEater, so a failed fine is logged with its JSON and stack trace and the loop moves on.
 * After the loop, the optional binder receives the same service instance, even if loading failed.
 */
using OBBELOR.Libs;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Modules.Configs.VehicleFines;
using DRADELIN.Base.Services.Interaction.VehicleFines;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.VehicleFines
{
    public class FinesProcessor : IFinesProcessor
    {
        /// <summary>
        /// May be null, in which case the bind step after loading is skipped.
        /// </summary>
        private readonly IFinesBinder _binder;

        public FinesProcessor(IFinesBinder binder)
        {
            _binder = binder;
        }

        public IFinesBinder Binder => _binder;

        public async Task ProcessFInesAsync(CancellationToken ct)
        {
            var service = new Service(VehicleFinesConfig.Instance);
            var factory = new VehicleFineItemsFactory();
            // Falls back to 20 days when there is no config instance.
            var backCountDays = VehicleFinesConfig.Instance?.BackCountDays ?? 20;
            var backDate = DateTime.UtcNow - TimeSpan.FromDays(backCountDays);

            var fromDate = backDate;
            var toDate = DateTime.UtcNow - TimeSpan.FromDays(backCountDays);
            try
            {
                // Invalid entries are dropped and the rest are sorted by provider creation time,
                // so older fines are saved before newer ones.
                var values = (await service.GetFinesDataAsync(fromDate, toDate, ct))
                    .Where(vd => vd.IsValid())
                    .OrderBy(x => x.ExternalCreationDateTime)
                    .ToList();
                foreach (var vehicleFineData in values)
                {
                    // Fines without a unique id are skipped, since that id is the key used to find
                    // an existing record.
                    if (!string.IsNullOrEmpty(vehicleFineData.UniqueFineId))
                    {
                        // The returned exception is null when the save succeeded; in either case
                        // the loop continues with the next fine.
                        Exception ex = await ExceptionsEater.TryCallDefaultAsync(async cc =>
                        {
                            Func<IDbTransaction, CancellationToken, Task> saveAction = async (t, c) =>
                              {
                                  // The lookup runs inside the same transaction as the save, so a
                                  // known fine updates its record instead of adding a second one.
                                  var finesParser = await factory.GetByUniqueFineIdAsync(vehicleFineData.UniqueFineId, t, c);
                                  if (finesParser == null)
                                  {
                                      // Photos are requested only for newly created records that
                                      // have a bill id; existing records never trigger a photo
                                      // request here.
                                      finesParser = await factory.CreateAsync(c);
                                      if (!string.IsNullOrEmpty(vehicleFineData.BillId))
                                      {
                                          service.GetPhotosForFineData(vehicleFineData);
                                      }
                                  }
                                  // Fine data and source are overwritten on both new and existing
                                  // records before the upsert.
                                  finesParser.FineData = vehicleFineData;
                                  finesParser.SourceString = VehicleFinesConfig.Instance.ProviderType.ToString();
                                  await factory.ModifyOrAddAsync(finesParser, t, c);
                              };

                            await TransactionHelper.InTransactionAsync(saveAction, null, cc);
                        }, ct);

                        if (ex != null)
                        {
                            UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None, "ошибка загрузки списка штрафов: ", ex.Message, "",
                                "JSON:" + JsonConvert.SerializeObject(vehicleFineData) + Environment.NewLine +
                                "TRACE:" + ex.StackTrace, null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures of the fetch or the sort; per-fine failures are already handled
                // inside the loop. When an inner exception is present, it is logged instead of the
                // outer one.
                UserLogManager.Instance.AddErrorLog("FinesProcessor:ProcessFInesAsync", e.InnerException ?? e, e.Message, "", false);
            }

            // Still runs after a failure logged above, because that exception is not rethrown.
            if (_binder != null)
                await _binder.BindFInesAsync(service, ct);
        }
    }
}
