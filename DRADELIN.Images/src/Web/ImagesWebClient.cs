/*
 * WebClient whose requests time out after 20 seconds.
 */
using System;
using System.Net;

namespace DRADELIN.Images.Web
{
    public class ImagesWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            if (request == null) return null;

            // Timeout is set in milliseconds.
            request.Timeout = 20 * 1000;

            return request;
        }
    }
}
