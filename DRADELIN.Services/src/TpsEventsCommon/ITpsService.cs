/*
 * Declares an asynchronous, cancellable contract for reading events in a time range, listing or
 * fetching vehicles, and sending vehicle commands.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DRADELIN.Services.StelsTps.Dto;

namespace DRADELIN.Services.TpsEventsCommon
{
    public interface ITpsService
    {
        Task<IEnumerable<Event>> GetEventsAsync(DateTime from, DateTime to, System.Threading.CancellationToken ct);
        Task<IEnumerable<TpsAutoInfo>> GetVehiclesAsync(System.Threading.CancellationToken ct);
        Task<TpsAutoInfo> GetVehicleAsync(string id, System.Threading.CancellationToken ct);
        /// <summary>
        /// The command is a string paired with an untyped object, and the task returns no result.
        /// </summary>
        Task ExecVehicleCommand(string id, Tuple<string, object> commandInfo, System.Threading.CancellationToken ct);
    }
}
