// Stand-in for the Wayrecall GPS-tracker provider client (an outside server that commands the devices
// in vehicles; not rebuilt here): no states, Start/Stop logged and refused (TrackerProviderStandIn).
namespace DRADELIN.Base.Observers
{
    public class WayrecallService : TrackerProviderStandIn
    {
        public WayrecallService(string login, string password) : base("Wayrecall")
        { }
    }
}
