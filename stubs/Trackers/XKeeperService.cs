// Stand-in for the X-Keeper GPS-tracker provider client (an outside server that commands the devices
// in vehicles; not rebuilt here): no states, Start/Stop logged and refused (TrackerProviderStandIn).
namespace DRADELIN.Base.Observers
{
    public class XKeeperService : TrackerProviderStandIn
    {
        public XKeeperService(string apiToken) : base("X-Keeper")
        { }
    }
}
