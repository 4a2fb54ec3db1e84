/*
 * Payload of a URL-list service response: the URL list and the log string start empty rather than
 * null.
 */
using System.Collections.Generic;

namespace DRADELIN.Images.Web.Dto
{
    public class ImagesUrlsResult
    {
        public List<string> Urls { get; set; } = new List<string>();
        public string Log { get; set; } = "";
    }
    
    public class GetImagesUrlsResponse : ServiceResponse<ImagesUrlsResult>
    {
    }
}
