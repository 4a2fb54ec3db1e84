using System;
using System.Collections.Generic;

namespace DRADELIN.Services.TpsEventsCommon
{
    /// <summary>
    /// A vehicle in the common format of the tracking providers, with the commands it accepts:
    /// each a name paired with the value to send.
    /// </summary>
    public class TpsAutoInfo
    {
        public string Id { get; set; }

        public TpsEventProviders ProviderType { get; set; }

        public string GosNumber { get; set; }

        public IEnumerable<Tuple<string, object>> PossibleCommands { get; set; }
    }
}
