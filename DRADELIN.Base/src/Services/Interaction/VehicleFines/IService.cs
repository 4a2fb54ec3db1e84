/*
 * Declares two asynchronous, cancellable calls: one fetches fine records using a last creation
 * date and a separate last update date, and the other returns the list of cars.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Services.VehicleFinesServices.Common;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;

namespace DRADELIN.Base.Services.Interaction.VehicleFines
{
    public interface IService
    {
        Task<IEnumerable<VehicleFineData>> GetFinesDataAsync(DateTime lastCreationDate, DateTime lastUpdationDate, CancellationToken ct);

        Task<List<CarCommonInfo>> GetCarsAsync(CancellationToken ct);
    }
}
