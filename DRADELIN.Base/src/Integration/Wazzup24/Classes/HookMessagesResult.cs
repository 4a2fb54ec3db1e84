/*
 * Wraps a Wazzup24 webhook body; messages and statuses both use InputMessage and stay null when
 * their JSON field is absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class HookMessagesResult
    {
        //DRADELIN.Base.Integration.Wazzup24.Classes.HookMessagesResult
        public List<InputMessage> messages { get; set; }

        public List<InputMessage> statuses { get; set; }
    }
}
