/*
 * Entity type and id of the amoCRM record a call came from.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.AmoCRM.CallAnalysis.Models
{
    public class CallData
    {
        public string EntityType { get; set; }
        public int EntityId { get; set; }
    }
}
