// Stand-in for the Gelios tracking service client (an outside server that commands the devices in
// vehicles; not rebuilt here): no events or vehicles, commands logged and refused (TpsServiceStandIn).
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Services.Gelios
{
    public class GeliosTpsService : TpsServiceStandIn
    {
        /// <param name="url">The service's base URL, from the provider's settings.</param>
        public GeliosTpsService(string url) : base(TpsEventProviders.Gelios, url)
        { }
    }
}
