// Stand-in base for the clients of the Stels, Gelios and Wialon tracking services (outside
// servers that command the devices in vehicles; not rebuilt here). A stand-in returns no events
// and no vehicles, and a vehicle command is recorded in the log and then refused, so nothing
// reports a remote action that did not happen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.UserLogs;
using DRADELIN.Services.StelsTps.Dto;

namespace DRADELIN.Services.TpsEventsCommon
{
    public abstract class TpsServiceStandIn : ITpsService
    {
        private readonly TpsEventProviders _provider;
        private readonly string _url;

        protected TpsServiceStandIn(TpsEventProviders provider, string url)
        {
            _provider = provider;
            _url = url;
        }

        public Task<IEnumerable<Event>> GetEventsAsync(DateTime from, DateTime to, CancellationToken ct)
        {
            return Task.FromResult(Enumerable.Empty<Event>());
        }

        public Task<IEnumerable<TpsAutoInfo>> GetVehiclesAsync(CancellationToken ct)
        {
            return Task.FromResult(Enumerable.Empty<TpsAutoInfo>());
        }

        public Task<TpsAutoInfo> GetVehicleAsync(string id, CancellationToken ct)
        {
            return Task.FromResult<TpsAutoInfo>(null);
        }

        public Task ExecVehicleCommand(string id, Tuple<string, object> commandInfo, CancellationToken ct)
        {
            var text = _provider + " (" + _url + "): command " + commandInfo?.Item1 + " = " + commandInfo?.Item2 + " for vehicle " + id;
            UserLogManager.Instance.AddMessageLog("TpsEvents", UserActionType.Action, text);
            throw new NotSupportedException(text + ": no " + _provider + " client in this build");
        }
    }
}
