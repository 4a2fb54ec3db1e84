/*
 * Provides the IFinesBinder implementation, whose asynchronous binding call takes a Service and a
 * cancellation token and returns a Task.
 */
using System.Threading;
using System.Threading.Tasks;
using LANBEREX.Fields;
using DRADELIN.Base.Classes;
using static DRADELIN.Base.Config;
using DRADELIN.Base.Services.Interaction.VehicleFines;
using DRADELIN.Base.VehicleFines;

namespace DRADELIN.Common.Fines
{
    public class FinesBinder : IFinesBinder
    {
        public async Task BindFInesAsync(Service service, CancellationToken ct)
        {
         
        }
    }
}
