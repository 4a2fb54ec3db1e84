using DRADELIN.Base.Common.Utils.Generic;

namespace DRADELIN.Base.Modules.Configs.Acquiring
{
    /// <summary>
    /// A copy of the acquiring settings taken before a reload, to compare with after it.
    /// </summary>
    public class AcquiringConfigProxy : Proxy<IAcquiringConfig>, IAcquiringConfig
    {
        public AcquiringConfigProxy(IAcquiringConfig origin) : base(origin) {}

        public string RabbitMqConnectionString { get; }
        public string AcquiringExchange { get; }
        public string RegKey { get; }
    }
}
