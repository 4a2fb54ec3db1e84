// Stand-in for the Stels tracking service client (an outside server that commands the devices in
// vehicles; not rebuilt here): no events or vehicles, commands logged and refused (TpsServiceStandIn).
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Services.StelsTps
{
    public class StelsTpsService : TpsServiceStandIn
    {
        /// <param name="url">The service's base URL, from the provider's settings.</param>
        public StelsTpsService(string url) : base(TpsEventProviders.Stels, url)
        { }
    }
}
