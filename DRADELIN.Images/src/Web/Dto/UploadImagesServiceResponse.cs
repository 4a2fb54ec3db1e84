/*
 * Envelope for an upload reply, whose data payload is a list of XImage.
 */
using System.Collections.Generic;
using DRADELIN.Images.Dom;

namespace DRADELIN.Images.Web.Dto
{
    public class UploadImagesServiceResponse : ServiceResponse<List<XImage>>
    {
    }
}
