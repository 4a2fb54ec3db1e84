/*
 * Declares one method that turns an image upload request into a ServiceResponse.
 */
using System.Web;
using DRADELIN.Images.Web.Dto;

namespace DRADELIN.Images.Web
{
    public interface IImagesUploadingRequestProcessor
    {
        ServiceResponse ProcessUploadRequest(HttpContext context, string customPort);
    }
}
