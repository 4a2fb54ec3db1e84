using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Geovisor.Kenejda;

namespace DRADELIN.Base.Geovisor
{
    /// <summary>
    /// Фабрика правонарушений геовизора (таблица kenejda_service).
    /// </summary>
    public class GeovisorFactory : TaskBaseObjectFactory<KenejdaSrv>
    {
        public GeovisorFactory() : base("kenejda_service")
        {
        }
    }
}
