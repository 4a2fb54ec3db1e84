/*
 * Result of a Scorista request: the check type, request id and error, with a report link and a
 * success flag derived from them and left out of JSON.
 */
using DRADELIN.Services.Scorista;

namespace DRADELIN.Base.Scorista
{
    public class ScoristaResponse
    {
        [Newtonsoft.Json.JsonIgnore]
        public string Url
        {
            get
            {
                // Only Delo and FullHistory have a link; every other check type gives an empty
                // string.
                switch (CheckType)
                {
                    case CheckTypes.Delo:
                        return Service.GetDossierUrl(RequestId);
                    case CheckTypes.FullHistory:
                        return Service.GetFullHistoryUrl(RequestId);
                    default:
                        return "";
                }
            }
        }
        public CheckTypes CheckType { get; set; }
        public string Error { get; set; }
        public string RequestId { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool Succceded
        {
            get
            {
                // Needs a request id, no error and a link, so a check type without a link never
                // counts as succeeded.
                return !string.IsNullOrEmpty(RequestId) && string.IsNullOrEmpty(Error) && !string.IsNullOrEmpty(Url);
            }
        }        
    }
}
