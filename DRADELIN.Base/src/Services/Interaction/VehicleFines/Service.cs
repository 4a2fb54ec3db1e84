/*
 * Builds one fines-provider client from the given configuration and forwards fines, car and photo
 * requests to it. The constructor picks the client by provider type. GetFinesDataAsync first loads
 * vehicle registration numbers from the database when the client is a Taksi_0nalogService, then
 * requests fines and merges the results by external id. Each forwarding method copies the client's
 * auth token into a static property shared by all instances, which newly built shtrafov.net
 * clients start from.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.Configs.VehicleFines;
using DRADELIN.Base.Services.VehicleFinesServices.Common;
using DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;
using DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.Services.Interaction.VehicleFines
{
    public class Service : IService
    {
        /// <summary>
        /// Because this is static, a token saved by one instance seeds the next Service built in
        /// the process. The empty initial value plus the ?? "" below keep shtrafov.net clients from
        /// receiving null.
        /// </summary>
        static string AuthToken { get; set; } = "";

        IConfig Config { get; }
        public Service(IConfig config)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));

            switch (Config.ProviderType)
            {
                case FinesProviderTypes.Shtrafovnet:
                    ServiceInstance = new ShtrafovnetService
                    {
                        AuthToken = AuthToken ?? "",
                        MainUri = Config.BaseUri,
                        Creditals = new KeyValuePair<string, string>(Config.Login, Config.Password),
                        UnitId = Config.NeedSynchWithShtrafovnet ? Config.OnalogINN : ""
                    };
                    break;
                case FinesProviderTypes.ShtrafovnetV3:
                    ServiceInstance = new ShtrafovnetService
                    {
                        AuthToken = AuthToken ?? "",
                        MainUri = Config.BaseUri,
                        Creditals = new KeyValuePair<string, string>(Config.Login, Config.Password),
                        UnitId = Config.NeedSynchWithShtrafovnet ? Config.OnalogINN : "",
                        DisableCkadTaxes = Config.DisableCkadTaxes
                    };
                    break;
                // This case and EProkat both build a Taksi_0nalogService, which is what makes
                // GetFinesDataAsync load registration numbers for them.
                case FinesProviderTypes.Taksi_0Nalog:
                    // The check reads the INN from the global VehicleFinesConfig singleton, while
                    // the client receives Config.OnalogINN; the check runs only when sync is
                    // enabled.
                    if (Config.NeedSynchWithShtrafovnet && string.IsNullOrEmpty(VehicleFinesConfig.Instance.OnalogINN))
                        throw new Exception("Не указан ИНН компании");
                    ServiceInstance = new Taksi_0nalogService
                    {
                        MainUri = Config.BaseUri,
                        Creditals = new KeyValuePair<string, string>(Config.Login, Config.Password),
                        CompanyINN = Config.OnalogINN,
                        DisableCkadTaxes = Config.DisableCkadTaxes,
                        SyncOnly1CompanyCars = Config.NeedSynchWithShtrafovnet
                    };
                    break;
                case FinesProviderTypes.Onlinegibdd:
                    ServiceInstance = new OnlinegibddService
                    {
                        AuthToken = Config.Token
                    };
                    break;
                case FinesProviderTypes.OnlinegibddV3:
                    ServiceInstance = new OnlinegibddServiceV3
                    {
                        AuthToken = Config.Token,
                        DisableCkadTaxes = Config.DisableCkadTaxes
                    };
                    break;
                // Takes the URL, credentials and INN from the global singleton instead of the
                // injected config, and limits sync to that company's cars.
                case FinesProviderTypes.EProkat:
                    if (string.IsNullOrEmpty(VehicleFinesConfig.Instance.EProkatProviderCompanyINN))
                        throw new Exception("Не указан ИНН компании");
                    ServiceInstance = new Taksi_0nalogService
                    {
                        MainUri = VehicleFinesConfig.Instance.EProkatProviderBaseURL,
                        Creditals = new KeyValuePair<string, string>(VehicleFinesConfig.Instance.EProkatProviderLogin, VehicleFinesConfig.Instance.EProkatProviderPassword),
                        CompanyINN = VehicleFinesConfig.Instance.EProkatProviderCompanyINN,
                        SyncOnly1CompanyCars = true
                    };
                    break;
                // Each other branch assigns ServiceInstance, so after a successful constructor it
                // is not null.
                default:
                    throw new Exception("Wrong VehicleFines ProviderType");
            }
        }

        IVehicleFinesService ServiceInstance { get; set; }

        public async Task<IEnumerable<VehicleFineData>> GetFinesDataAsync(DateTime lastCreationDate, DateTime lastUpdationDate, CancellationToken ct)
        {
            var regNumbers = new List<string>();
            // This is an exact type comparison. For providers other than Taksi_0Nalog and EProkat,
            // regNumbers is passed on as an empty list.
            if (ServiceInstance.GetType() == typeof(Taksi_0nalogService))
            {
                TransactionHelper.InTransaction((t) =>
                {
                    // Column names are built by looking up property ids by name for item type 12
                    // and splicing them into the SQL text.
                    var autoStatePropertyId = CoreValues.GetPropertyId(12L, "AutoState");
                    var regNumberPropertyId = CoreValues.GetPropertyId(12L, "gosNumber");
                    // Skips rows whose AutoState is 20 or whose registration number is empty.
                    // NULLs fail these comparisons too, so GetString never reads a DBNull.
                    using (var reader = OBBELOR.Libs.DB.Exec.ExecuteReader($"SELECT Property_1_{regNumberPropertyId} FROM Items_{12L} WHERE Property_1_{autoStatePropertyId} <> 20 AND Property_1_{regNumberPropertyId} <> ''", (SqlTransaction)t))
                    {
                        // A null reader is logged rather than thrown, leaving regNumbers empty so
                        // that fines are still requested.
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                regNumbers.Add(reader.GetString(0));
                            }
                        }
                        else
                        {
                            UserLogManager.Instance.AddErrorLog($"VehicleFines:GetFinesDataAsync", "Не удалось получить список госномеров автомобилей");
                        }
                    }
                });
            }

            // Single-request providers get one call from lastCreationDate with the flag false, and
            // lastUpdationDate goes unused.
            if (ServiceInstance.IsOneRequestForAllFines)
            {
                var result = await ServiceInstance.GetNewFinesAsync(lastCreationDate, false, ct, regNumbers);
                // Saved after the call so that a token the client obtained during it is reused by
                // later Service instances.
                AuthToken = ServiceInstance.AuthToken;
                return result;
            }

            // Makes two sequential calls: new fines since lastCreationDate with the flag true,
            // then updated fines since lastUpdationDate with it false.
            var created = await ServiceInstance.GetNewFinesAsync(lastCreationDate, true, ct, regNumbers);
            var updated = await ServiceInstance.GetNewFinesAsync(lastUpdationDate, false, ct, regNumbers);
            AuthToken = ServiceInstance.AuthToken;
            // Union keeps the first occurrence of each external id and puts updated first. So a
            // fine with id A returned by both calls appears once, taken from the updated list.
            // Evaluation is deferred until the caller enumerates the result.
            return updated.Union(created, new VehicleFineDataIdEqualityComparer());
        }

        public async Task<List<CarCommonInfo>> GetCarsAsync(CancellationToken ct)
        {
            // The token is copied before the call, so the shared value is the client's token as it
            // stood on entry.
            AuthToken = ServiceInstance.AuthToken;
            return await ServiceInstance.GetAllCarsAsync(ct);
        }

        public void AddNewCar(string title, string stsNumber, string regnumber)
        {
            AuthToken = ServiceInstance.AuthToken;
            ServiceInstance.AddNewCar(title, stsNumber, regnumber);
        }

        public void MoveToArchive(IEnumerable<CarCommonInfo> cars)
        {
            AuthToken = ServiceInstance.AuthToken;
            ServiceInstance.MoveToArchive(cars);
        }
        public void MoveToActive(IEnumerable<CarCommonInfo> cars)
        {
            AuthToken = ServiceInstance.AuthToken;
            ServiceInstance.MoveToActive(cars);
        }

        public void GetPhotosForFineData(VehicleFineData fine)
        {
            AuthToken = ServiceInstance.AuthToken;
            ServiceInstance.GetPhotosForFineData(fine);
        }
    }

    public class VehicleFineDataIdEqualityComparer : IEqualityComparer<VehicleFineData>
    {
        /// <summary>
        /// Two nulls, two fines with null ids, or a null fine and a fine with a null id all compare
        /// equal.
        /// </summary>
        public bool Equals(VehicleFineData x, VehicleFineData y) => x?.CommonExteranlId == y?.CommonExteranlId;
        /// <summary>
        /// Agrees with Equals, since null fines and null ids both hash to 0.
        /// </summary>
        public int GetHashCode(VehicleFineData obj) => obj?.CommonExteranlId?.GetHashCode() ?? 0;
    }
}
