/*
 * Lead fields read from amoCRM: the id, the name and a deleted flag.
 */
namespace DRADELIN.Base.Integration.AmoCRM.CallAnalysis.Models
{
    public class LeadResponse
    {
        public int id { get; set; }

        public string name { get; set; }

        public bool is_deleted { get; set; }
    }
}
