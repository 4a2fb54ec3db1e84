/*
 * Declares a single cancellable asynchronous pass over fines that takes only the token and returns
 * no result.
 */
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Services.Interaction.VehicleFines;
using DRADELIN.Base.Services.VehicleFinesServices.Common;

namespace DRADELIN.Base.VehicleFines
{
    public interface IFinesProcessor
    {
        Task ProcessFInesAsync(CancellationToken ct);
       
    }
}
