// Stand-in for the Автоконтроль GPS-tracker provider client (an outside server that commands the devices
// in vehicles; not rebuilt here): no states, Start/Stop logged and refused (TrackerProviderStandIn).
namespace DRADELIN.Base.Observers
{
    public class VehicleControlService : TrackerProviderStandIn
    {
        public VehicleControlService(string login, string password) : base("Автоконтроль")
        { }
    }
}
