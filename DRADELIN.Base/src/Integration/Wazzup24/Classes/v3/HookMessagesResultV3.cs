/*
 * Wraps a Wazzup24 v3 webhook body with separate message and status lists, each null when its
 * field is absent.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.Wazzup24.Classes.v3
{
    public class HookMessagesResultV3
    {
        //DRADELIN.Base.Integration.Wazzup24.Classes.v3.HookMessagesResultV3
        public List<InputMessageV3> messages { get; set; }

        public List<InputStatusV3> statuses { get; set; }
    }
}
