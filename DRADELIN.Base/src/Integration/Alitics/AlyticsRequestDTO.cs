/*
 * Flat data object for one Alytics transaction record: ids, the client ids, revenue and profit, a
 * count, a state, a link, the creation date as a string and five UTM tags. Every string field
 * starts empty rather than null.
 */
namespace DRADELIN.Base.Integration.Alitics
{
    public class AlyticsRequestDTO
    {
        public string id = "";
        public string number = "";
        public string client_id = "";
        public string ym_client_id = "";
        public decimal revenue;
        public decimal profit;
        public int count;
        public int state;
        public string href = "";
        public string creation_date = "";
        public string utm_source = "";
        public string utm_medium = "";
        public string utm_content = "";
        public string utm_campaign = "";
        public string utm_term = "";
    }
}
