/*
 * Settings holder for an enabled flag, key, sign, URL, requester timeout and manager role ids. The
 * class only stores these values, with no defaults or checks.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Telephony.Interaction.Vats.Model {
    public class VatsClientSettings {
        public bool Enabled { get; set; }

        public string Key { get; set; }

        public string Sign { get; set; }

        public string Url { get; set; }

        public int RequesterTimeout { get; set; }
        
        public IEnumerable<string> ManagerRoleIds { get; set; }

    }
}
