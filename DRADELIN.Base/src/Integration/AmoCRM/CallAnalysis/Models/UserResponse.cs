/*
 * amoCRM user fields; Processor copies the name into the call's user name.
 */
namespace DRADELIN.Base.Integration.AmoCRM.CallAnalysis.Models
{
    public class UserResponse
    {
        public int id { get; set; }

        public string name { get; set; }

        public string email { get; set; }
    }
}
