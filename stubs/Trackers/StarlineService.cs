// Stand-in for the Starline GPS-tracker provider client (an outside server that commands the devices
// in vehicles; not rebuilt here): no states, Start/Stop logged and refused (TrackerProviderStandIn).
namespace DRADELIN.Base.Observers
{
    public class StarlineService : TrackerProviderStandIn
    {
        public StarlineService(string apiToken, string apiSecret, string login, string password) : base("Starline")
        { }
    }
}
