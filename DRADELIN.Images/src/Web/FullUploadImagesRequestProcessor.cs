/*
 * Dispatches an HTTP request, by its operation field, to the matching upload or listing handler
 * and always writes back one serialized ServiceResponse. Handlers are created fresh for each call,
 * so no state is shared between requests. Any exception from a handler becomes a response whose
 * Error holds the exception message, so the client always gets a serialized reply.
 */
using Newtonsoft.Json;
using System;
using System.Web;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Images.Dom;
using DRADELIN.Images.Web.Dto;
using DRADELIN.Base.Common.Utils.Json;
namespace DRADELIN.Images.Web
{
    public class FullUploadImagesRequestProcessor
    {
        public void ProcessRequest(HttpContext context, string customPort)
        {
            ServiceResponse res;
            string operation = context.Request["operation"];

            try
            {
                // A missing operation value falls to the default branch; ping, unknown operations
                // and failures all report State 0, while the handlers report 1 on success.
                switch (operation)
                {
                    case "ping":
                        res = new ServiceResponse() { State = "0", Error = "" };
                        break;
                    case "upload":
                        res = new ImagesUploadingRequestProcessorOld().ProcessUploadRequest(context, customPort);
                        break;
                    case "uploadV2":
                        res = new ImagesUploadingRequestProcessor().ProcessUploadRequest(context, customPort);
                        break;
                    case "getImageUrls":
                        res = new ImagesUploadingRequestProcessor().ProcessGetImagesUrlRequest(context);
                        break;
                    case "getImageUrlsByDate":
                        res = new ImagesUploadingRequestProcessor().ProcessGetImagesUrlByDateRequest(context);
                        break;
                    default:
                        res = new ServiceResponse()
                        {
                            State = "0",
                            Error = "operation unknown"
                        };
                        break;
                }
            }
            catch(Exception exc)
            {
                res = new ServiceResponse()
                {
                    State = "0",
                    Error = exc.Message
                };
            }
            
            context.Response.ContentType = "text/plain";
            // The wildcard origin header lets browser pages from any origin read the reply.
            context.Response.AppendHeader("Access-Control-Allow-Origin", "*");
            context.Response.Write(res.Serialize());
        }
}
}
