using System.Configuration;
using System.Web;

namespace DRADELIN.Images.Web
{
    /// <summary>
    /// Обработчик images.ashx сервера картинок: operation = ping, upload, uploadV2, getImageUrls,
    /// getImageUrlsByDate; картинки сохраняются в папку images корня сайта.
    /// Порт для ссылок на картинки за прокси - настройка imagesCustomPort (по умолчанию нет).
    /// </summary>
    public class ImagesHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            new FullUploadImagesRequestProcessor().ProcessRequest(context, ConfigurationManager.AppSettings["imagesCustomPort"]);
        }
    }
}
