/*
 * The same envelope with the payload typed as a list of XImageOld.
 */
using System.Collections.Generic;

namespace DRADELIN.Images.Web.Dto
{
    public class UploadImagesServiceResponseOld : ServiceResponse<List<XImageOld>>
    {
    }
}
