// Stand-in for the Wialon tracking service client (an outside server that commands the devices in
// vehicles; not rebuilt here): no events or vehicles, commands logged and refused (TpsServiceStandIn).
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Services.Wialon
{
    public class WialonTpsService : TpsServiceStandIn
    {
        /// <param name="url">The service's base URL, from the provider's settings.</param>
        public WialonTpsService(string url) : base(TpsEventProviders.Wialon, url)
        { }
    }
}
