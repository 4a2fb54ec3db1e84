// Stand-in for the iRZ Observers GPS-tracker provider client (an outside server that commands the devices
// in vehicles; not rebuilt here): no states, Start/Stop logged and refused (TrackerProviderStandIn).
namespace DRADELIN.Base.Observers
{
    public class IRZObserversService : TrackerProviderStandIn
    {
        public IRZObserversService(string login, string password) : base("iRZ Observers")
        { }
    }
}
