/*
 * Sends an image or PDF to the Yandex Cloud OCR recognizeText endpoint and returns the parsed
 * result. Each SendDocument call first runs GetIAMToken, which exchanges the stored OAuth token
 * for an IAM token and keeps it in _iamToken. The document type picks the recognition model, and
 * the file extension picks the MIME type. The file bytes go out base64-encoded inside a JSON body.
 * Transport failures, errors reported by the service, and responses without entities all end in
 * exceptions, so a returned result carries a non-empty entity list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Services.YandexOCR.Enums;
using DRADELIN.Base.Services.YandexOCR.Models;
using Formatting = Newtonsoft.Json.Formatting;
using IDbTransaction = System.Data.IDbTransaction;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;


namespace DRADELIN.Base.Services.YandexOCR
{
    public class Service
    {
        #region Constructors...

        public Service()
        {
            
        }
        #endregion

        #region Variables...

        /// <summary>
        /// The OAuth token is sent in the IAM token request; the folder id goes into the
        /// x-folder-id header of every OCR call.
        /// </summary>
        private string _oauthToken = "<oauth-token>";
        /// <summary>
        /// Starts empty and is replaced on every GetIAMToken call. The Authorization header reads
        /// it when the header list is built, so the token must be fetched before that point.
        /// </summary>
        private string _iamToken = "";
        private string _folderId = "<folder-id>";
        /// <summary>
        /// Адреса сервисов IAM и OCR
        /// </summary>
        public static string IamUrl = "https://iam.api.cloud.yandex.net/iam/v1";
        /// <summary>
        /// Public static and writable, so changing it redirects every later SendDocument call;
        /// "/recognizeText" is appended to it.
        /// </summary>
        public static string OcrUrl = "https://ocr.api.cloud.yandex.net/ocr/v1";
        #endregion

        #region Methods...

        private void GetIAMToken()
        {
            // The OAuth token travels in the query string of a POST with no body.
            SimpleRequest request = new SimpleRequest(IamUrl + $"/tokens?yandexPassportOauthToken={_oauthToken}",  HttpMetod.POST);

            SimpleResponse response = request.Execute();

            // A null response is reported with request.OriginalError. A non-null response that
            // carries no token is reported with the raw response text instead.
            if (response != null)
            {
                IAMTokenResponse iam = response.ResultHtml.Deserialize<IAMTokenResponse>(Config.JsonDateFormatSettings);
                if (iam == null || string.IsNullOrEmpty(iam.iamToken))
                {
                    throw new Exception($"Ошибка получения IAM-token: {request.OriginalResponse}");
                }

                // The token is only stored after it is known to be non-empty, so _iamToken never
                // becomes empty through this path.
                _iamToken = iam.iamToken;
                return;
            }

            throw new Exception($"Не удалось получить IAM-token: {request.OriginalError}");
        }

        /// <summary>
        /// Метод отправки файла на НЕ синхронное распознание
        /// </summary>
        /// <param name="file">Путь до файла</param>
        /// <param name="docType">Тип документа</param>
        /// <param name="languageCode">Код языка</param>
        /// <returns>Ответ Yandex</returns>
        public RecognizeResponse SendDocument(string file, DocTypes? docType, LanguageCodes languageCode = LanguageCodes.Ru)
        {
            // A missing document type is rejected before any network call or file read happens.
            if (docType == null)
            {
                throw new Exception("Не указан тип документа");
            }

            // A new IAM token is requested on every call. This must run before the headers below,
            // because the Bearer value is interpolated from _iamToken when the list is built.
            GetIAMToken();

            string url = OcrUrl + "/recognizeText";

            List<KeyValuePair<string, string>> headers =
                new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("Authorization", $"Bearer {_iamToken}"),
                    new KeyValuePair<string, string>("x-folder-id",_folderId)
                };
            
            // Модель ИИ
            AIModels model = AIModels.Page;

            // Only the three listed types change the model. Any other DocTypes value keeps the
            // default Page model set just above.
            switch (docType.Value)
            {
                case DocTypes.Passport:
                {
                    model = AIModels.Passport;
                    break;
                }
                case DocTypes.DriverLicenseFront:
                {
                    model = AIModels.DriverLicenseFront;
                    break;
                }
                case DocTypes.DriverLicenseBack:
                {
                    model = AIModels.DriverLicenseBack;
                    break;
                }
            }

            // Тип файла
            byte[] fileBytes = null;
            MimeTypes mimeType = MimeTypes.Jpeg;
            // The file must exist; otherwise a FileNotFoundException without a path is thrown. The
            // whole file is read into memory and later base64-encoded, which grows it by about a
            // third: a 3 MB scan becomes a 4 MB string.
            if (File.Exists(file))
            {
                FileInfo fileInfo = new FileInfo(file);
                fileBytes = File.ReadAllBytes(fileInfo.FullName);

                // Extension includes the leading dot and is compared case-sensitively. For
                // "scan.PNG" the value ".PNG" matches no case, so the MIME type stays Jpeg, as it
                // does for any unlisted extension.
                switch (fileInfo.Extension)
                {
                    case ".jpg":
                    case ".jpeg":
                    {
                        mimeType = MimeTypes.Jpeg;
                        break;
                    }
                    case ".png":
                    {
                        mimeType = MimeTypes.Png;
                        break;
                    }
                    case ".pdf":
                    {
                        mimeType = MimeTypes.Pdf;
                        break;
                    }
                }
            }
            else
            {
                throw new FileNotFoundException();
            }
            
            // Здесь мы берем нужные нам данные
            string content = Newtonsoft.Json.JsonConvert.SerializeObject(new RecognizeRequest()
            {
                Model = model.ToStringRepresentation(),
                MimeType = mimeType.ToStringRepresentation(),
                LanguageCodes = new List<string>(){languageCode.ToStringRepresentation()},
                Content = Convert.ToBase64String(fileBytes),

            });

            // Posts the JSON body built above, with the Bearer and folder-id headers. The language
            // is sent as a one-element list.
            SimpleRequest request = new SimpleRequest(url,  HttpMetod.POST, userContentType: "application/json", requestHeaders: headers);

            SimpleResponse response = request.Execute(content);

            // A null response means the request failed. The raw response body is still tried as an
            // ErrorResponse so the service's own message can be added to the exception.
            if (response == null)
            {
                ErrorResponse errorResponse = null;
                // If the body cannot be read as an ErrorResponse, errorResponse stays null and
                // errorText stays empty, so the exception then carries only OriginalError.
                ExceptionsEater.CallDefault(() => errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(request.OriginalResponse));
                string errorText = "";
                if (errorResponse != null)
                    errorText = errorResponse.error.message;
                throw new Exception($"Ошибка отправки документа на распознание, оригинальная ошибка:" + request.OriginalError + "\r\n" + errorText);
            }

            RecognizeResponse result = Newtonsoft.Json.JsonConvert.DeserializeObject<RecognizeResponse>(response.ResultHtml);

            // Проверки на ошибки
               // - Вначале проверим, правильно ли нам удается распознать
               // - Выбрасываем соответствующие ошибки
               List<string> errors = new List<string>();
            
               // Errors are collected rather than thrown one by one, so a single exception can
               // report both problems. With a service error and no entities, the message has a
               // header line followed by two lines.
               if (result.Result.Error != null)
               {
                   errors.Add(result.Result.Error.Message);
               }
            
               // Null and empty entity lists both count as failure, so callers such as
               // DriverLicense.FillFromResponse receive at least one entity.
               if (result.Result.TextAnnotation.Entities == null || 
                   result.Result.TextAnnotation.Entities?.Count == 0)
               {
                   errors.Add("Не удалось распознать персональные данные");
               }
               if (errors.Count > 0)
               {
                   StringBuilder stringBuilder = new StringBuilder();
                   stringBuilder.Append("При распознании документа возникли ошибки:\r\n");
                   foreach (string s in errors)
                   {
                       stringBuilder.Append($"{s}\r\n");
                   }
            
                   throw new Exception(stringBuilder.ToString());
               }

               // Reached only when the errors list stayed empty.
               return result;
        }

        #endregion
    }
}
