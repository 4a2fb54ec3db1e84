/*
 * Declares a fines client that holds a settable auth token, fetches fines after a given time, adds
 * cars, moves cars between active and archive, and loads photos. The using alias ties
 * VehicleFineData to the Shtrafovnet.Dto type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;
using VehicleFineData = DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto.VehicleFineData;

namespace DRADELIN.Base.Services.VehicleFinesServices.Common
{
    public interface IVehicleFinesService
    {
        string AuthToken { get; set; }

        Task<List<VehicleFineData>> GetNewFinesAsync(DateTime lastDateTime, bool creation, CancellationToken ct, List<string> regNumbers = null);
        void AddNewCar(string title, string stsNumber, string regnumber);

        void MoveToActive(IEnumerable<CarCommonInfo> cars);

        void MoveToArchive(IEnumerable<CarCommonInfo> cars);

        Task<List<CarCommonInfo>> GetAllCarsAsync(CancellationToken ct);

        bool IsOneRequestForAllFines { get; }

        List<string> GetPhotos(string id);

        /// <summary>
        /// This returns nothing, so any photos it loads can reach the caller only through the fine
        /// object passed in.
        /// </summary>
        void GetPhotosForFineData(VehicleFineData fine);
    }
}
