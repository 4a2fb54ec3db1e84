// Stand-in for the Автофон GPS-tracker provider client (an outside server that commands the devices
// in vehicles; not rebuilt here): no states, Start/Stop logged and refused (TrackerProviderStandIn).
namespace DRADELIN.Base.Observers
{
    public class AutofonService : TrackerProviderStandIn
    {
        public AutofonService(string apiToken, string password) : base("Автофон")
        { }
    }
}
