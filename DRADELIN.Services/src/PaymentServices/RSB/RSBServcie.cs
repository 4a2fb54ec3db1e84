/*
 * Sends signed XML requests for gift card operations to a remote gateway over HTTP POST and turns
 * its XML replies into result objects. Each public operation builds a request body, signs that
 * body with the private key of a certificate loaded from disk, wraps body and signature in a
 * gateway envelope, and passes it to Execute. Execute posts it with basic network credentials,
 * parses the reply, checks it for service errors through CheckError, and returns the container
 * element for the caller to read field by field. Every failure surfaces as a plain Exception whose
 * message carries the cause.
 */
using OBBELOR.Libs.SimpleHttp;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace DRADELIN.Services.PaymentServices.RSB
{
    public class RSBServcie
    {
        /// <summary>
        /// Holds the certificate once Cert has loaded it, so the file is read only on first use.
        /// </summary>
        private X509Certificate2 _cert;

        /// <summary>
        /// Only stores the settings, so a bad URL or certificate path shows up on the first
        /// request, not here.
        /// </summary>
        public RSBServcie(string url, string login, string pass, string certPath)
        {
            BaseUrl = url;
            Login = login;
            Pass = pass;
            CertPath = certPath;
        }

        public string BaseUrl { get; private set; }

        public string Login { get; private set; }

        public string Pass { get; private set; }

        public string CertPath { get; private set; }

        /// <summary>
        /// Builds the id from local time: four-digit year, then month, day, hour, minute, second
        /// and millisecond, 17 digits in all.
        /// </summary>
        protected string GetNewTransactionId()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }

        /// <summary>
        /// Loads lazily from CertPath. The file must contain a private key, because GetSign reads
        /// Cert.PrivateKey.
        /// </summary>
        public X509Certificate2 Cert
        {
            get
            {
                if (_cert == null)
                {
                    _cert = new X509Certificate2(CertPath);
                }
                return _cert;
            }
        }

        /// <summary>
        /// Signs the UTF-8 bytes of data using RSA with SHA-1. The cast throws InvalidCastException
        /// if the certificate's key is not an RSACryptoServiceProvider.
        /// </summary>
        protected string GetSign(string data)
        {
            var bytedata = Encoding.UTF8.GetBytes(data);
            var sign = ((RSACryptoServiceProvider)Cert.PrivateKey).SignData(bytedata, new SHA1CryptoServiceProvider());
            // Produces uppercase hex without separators. For example, bytes 0A FF become "0A-FF",
            // then "0aff", then "0AFF".
            return BitConverter.ToString(sign).ToLower().Replace("-", "").ToUpper();
        }

        /// <summary>
        /// Returns the first rsb_ns:container under the reply's root. Throws when the reply is
        /// empty, is not XML, lacks a root, lacks a container, or reports a service error.
        /// resultHtml receives the raw reply whenever one arrived, even when the method later
        /// throws.
        /// </summary>
        protected XmlElement Execute(string postParams, out string resultHtml)
        {
            resultHtml = "";

            // ServicePointManager.SecurityProtocol is process-wide. For the duration of this call
            // it also allows TLS 1.0, which affects every other request made in the process
            // meanwhile.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            XmlElement container = null;

            try {
                NetworkCredential credential = new NetworkCredential(Login, Pass);

                var req = new SimpleRequest(BaseUrl, HttpMetod.POST, null, 100000, "", null, "", "", false, credential, null);

                var res = req.Execute(postParams, Encoding.UTF8);
                // A null result and an empty body are handled the same way, by the branch below.
                if (res != null && !string.IsNullOrEmpty(res.ResultHtml)) {
                    resultHtml = res.ResultHtml;
                    try {
                        var doc = new XmlDocument();
                        doc.LoadXml(res.ResultHtml);
                        if (doc.DocumentElement == null) {
                            throw new Exception("ответ сервиса не содержит данных");
                        }

                        // Runs before the container lookup, so an error reply fails here with its
                        // code and description instead of being read as data.
                        var error = CheckError(doc);

                        if (error != null) {
                            throw new Exception("ошибка сервиса " + error.Code + ": " + error.Description);
                        }

                        container = GetResponseContainer(doc);
                        if (container == null) {
                            throw new Exception("ответ сервиса не содержит контейнера с данными");
                        }
                    }
                    catch(Exception e) {
                        // Every failure inside this block, including the service-error and
                        // missing-container exceptions thrown above, is rethrown with this
                        // parse-error prefix added in front of its message.
                        throw new Exception("ошибка преобразования XML-ответа сервиса: " + e.Message);
                    }
                }
                else {
                    // Composes the message from the request's own error text, appending the raw
                    // response only when both are non-empty.
                    var RespErr = req.OriginalError;
                    if (!string.IsNullOrEmpty(req.OriginalResponse) && !string.IsNullOrEmpty(RespErr)) {
                        RespErr += ": " + req.OriginalResponse;
                    }

                    throw new Exception("ответ сервиса пуст: " + RespErr);
                }
            }
            catch (Exception e) {
                // Narrows the global protocol setting back to TLS 1.1 and 1.2 on the failure path,
                // mirroring the success path below.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                throw e;
            }

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            return container;
        }

        /// <summary>
        /// Returns null when the reply carries no error. A root other than rsb_ns:gateway_response,
        /// including a null document, yields a synthetic error with Code "0".
        /// </summary>
        protected ServiceError CheckError(XmlDocument document)
        {
            ServiceError error = null;

            // Names are compared with their prefix, so a reply that binds the namespace to another
            // prefix will not match.
            if (document != null && document.DocumentElement != null && document.DocumentElement.Name == "rsb_ns:gateway_response") {
                // GetElementsByTagName searches all descendants, not just direct children. Only
                // the first match is read.
                var nodes = document.DocumentElement.GetElementsByTagName("rsb_ns:failure");
                if (nodes != null && nodes.Count > 0) {
                    error = new ServiceError();
                    foreach (XmlNode child in nodes[0].ChildNodes) {
                        switch (child.Name) {
                            case "rsb_ns:error-code":
                                error.Code = child.InnerText;
                                break;
                            case "rsb_ns:error-description":
                                error.Description = child.InnerText;
                                break;
                        }
                    }
                } else {
                    // A second error form: an rsb_ns:error element inside the container, holding
                    // code and description children.
                    var container = GetResponseContainer(document);
                    if (container != null) {
                        foreach (XmlElement child in container.ChildNodes) {
                            switch (child.Name) {
                                case "rsb_ns:error":
                                    error = new ServiceError();
                                    foreach (XmlElement subchild in child.ChildNodes) {
                                        switch (subchild.Name) {
                                            case "rsb_ns:code":
                                                error.Code = subchild.InnerText;
                                                break;
                                            case "rsb_ns:description":
                                                error.Description = subchild.InnerText;
                                                break;
                                        }
                                    }
                                    break;
                            }
                            // Stops at the first error element found in the container.
                            if (error != null) {
                                break;
                            }
                        }
                    }
                }

            }
            else {
                error = new ServiceError() { Code = "0", Description = "формат xml-ответа не соответствует документации" };
            }

            return error;
        }

        protected XmlElement GetResponseContainer(XmlDocument document)
        {
            return GetResponseContainer(document.DocumentElement);
        }

        /// <summary>
        /// Looks only at direct children of the root and returns the first rsb_ns:container, or
        /// null if there is none.
        /// </summary>
        protected XmlElement GetResponseContainer(XmlElement documentElement)
        {
            XmlElement container = null;
            foreach (XmlElement child in documentElement.ChildNodes) {
                if (child.Name == "rsb_ns:container") {
                    container = child;
                    break;
                }
            }
            return container;
        }

        /// <summary>
        /// Списание с виртуальноц подарочной карты
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="idCard"></param>
        /// <param name="resultXml"></param>
        /// <param name="responseHtml"></param>
        /// <returns></returns>
        public GiftDepositResult GiftDeposit(long sum, string idCard, out string resultXml, out string responseHtml)
        {
            // Only this body is signed. The envelope tags added below are not covered by the
            // signature.
            var body = "";
            body += "<rsb_ns:target>giftdeposit</rsb_ns:target>";
            body += "<rsb_ns:operation>repay</rsb_ns:operation>";
            // Escaping the card id keeps characters such as < or & from breaking the XML or the
            // signed text.
            body += "<rsb_ns:idcard>" + System.Security.SecurityElement.Escape(idCard) + "</rsb_ns:idcard>";
            body += "<rsb_ns:amount>" + sum + "</rsb_ns:amount>";
            body += "<rsb_ns:transaction-id>" + GetNewTransactionId() + "</rsb_ns:transaction-id>";

            // resultXml hands the exact request text back to the caller.
            resultXml = "";
            resultXml += "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            resultXml += "<rsb_ns:gateway xmlns:rsb_ns=\"http://dit.rsb.ru/gateway/request\">";
            resultXml += "<rsb_ns:request>";
            resultXml += body;
            resultXml += "</rsb_ns:request>";
            // GetSign receives the same body string that is embedded above, so the signature
            // matches the request content byte for byte.
            resultXml += "<rsb_ns:sig>" + GetSign(body) + "</rsb_ns:sig>";
            resultXml += "</rsb_ns:gateway>";

            var responseContainer = Execute(resultXml, out responseHtml);
            if (responseContainer == null) {
                throw new Exception("ответ сервиса не содержит контейнера с данными");
            }

            var result = new GiftDepositResult();

            // Unknown tags are ignored. A field whose tag is absent keeps the value the result
            // object was created with.
            foreach (XmlElement child in responseContainer.ChildNodes) {
                switch (child.Name)
                {
                    case "rsb_ns:idlog":
                        result.idlog = child.InnerText;
                        break;
                    case "rsb_ns:transaction-id":
                        result.transaction_id = child.InnerText;
                        break;
                    case "rsb_ns:card":
                        result.card = child.InnerText;
                        break;
                    case "rsb_ns:expiry":
                        result.expiry = child.InnerText;
                        break;
                    case "rsb_ns:amount":
                        result.amount = child.InnerText;
                        break;
                    case "rsb_ns:authcode":
                        result.authcode = child.InnerText;
                        break;
                    case "rsb_ns:dateoper":
                        result.dateoper = child.InnerText;
                        break;
                    case "rsb_ns:idstatus":
                        result.idstatus = child.InnerText;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Идентификация подарочной карты
        /// </summary>
        /// <param name="idCard"></param>
        /// <param name="resultXml"></param>
        /// <param name="responseHtml"></param>
        /// <returns></returns>
        public IdentPrepaidResult IdentPrepaid(ClientInfo client, string idCard, out string resultXml, out string responseHtml)
        {
            var body = "";
            body += "<rsb_ns:target>client_system</rsb_ns:target>";
            body += "<rsb_ns:operation>ident_prepaid</rsb_ns:operation>";
            body += "<rsb_ns:product></rsb_ns:product>";
            // A null client omits the client block entirely, and the body is still signed and
            // sent.
            body += (client == null ? "" : client.ToXml(""));
            body += "<rsb_ns:idcard>" + System.Security.SecurityElement.Escape(idCard) + "</rsb_ns:idcard>";
            body += "<rsb_ns:currency>3810</rsb_ns:currency>";
            body += "<rsb_ns:amount>0</rsb_ns:amount>";
            body += "<rsb_ns:transaction-id>" + GetNewTransactionId() + "</rsb_ns:transaction-id>";
            body += "<rsb_ns:agent></rsb_ns:agent>";

            resultXml = "";
            resultXml += "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            resultXml += "<rsb_ns:gateway xmlns:rsb_ns=\"http://dit.rsb.ru/gateway/request\">";
            resultXml += "<rsb_ns:request>";
            resultXml += body;
            resultXml += "</rsb_ns:request>";
            resultXml += "<rsb_ns:sig>" + GetSign(body) + "</rsb_ns:sig>";
            resultXml += "</rsb_ns:gateway>";

            var responseContainer = Execute(resultXml, out responseHtml);

            var result = new IdentPrepaidResult();

            // Execute has already thrown if there is no container, so responseContainer is
            // non-null here.
            foreach (XmlElement child in responseContainer.ChildNodes) {
                switch (child.Name) {
                    case "rsb_ns:idlog":
                        result.idlog = child.InnerText;
                        break;
                    case "rsb_ns:transaction-id":
                        result.transaction_id = child.InnerText;
                        break;
                    case "rsb_ns:idblank":
                        result.idblank = child.InnerText;
                        break;
                    case "rsb_ns:idclient":
                        result.idclient = child.InnerText;
                        break;
                    case "rsb_ns:card":
                        result.card = child.InnerText;
                        break;
                    case "rsb_ns:expiry":
                        result.expiry = child.InnerText;
                        break;
                    case "rsb_ns:authcode":
                        result.authcode = child.InnerText;
                        break;
                    case "rsb_ns:dateoper":
                        result.dateoper = child.InnerText;
                        break;
                    case "rsb_ns:idstatus":
                        result.idstatus = child.InnerText;
                        break;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Both properties default to empty strings, so a reply missing either tag still gives a usable
    /// message in Execute.
    /// </summary>
    public class ServiceError
    {
        public string Code { get; set; } = "";

        public string Description { get; set; } = "";
    }


}
