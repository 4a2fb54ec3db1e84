/*
 * Builds a query string from a contract and print arguments, sends it to the configured document
 * service's handler, and reads the reply as either a downloadable file or an HTML print page. The
 * constructor stores the contract and PrintArgs and picks the object that every log entry refers
 * to. Execute clears earlier results, runs ParamsForHandler and then ExecuteHandler inside
 * ExceptionsEater, writes a success or error entry to the user log with the request URL and
 * parameters, and rethrows the captured exception on failure. GetFile works only after Execute has
 * set ResultType to File, and downloads Url to disk. PrintArgs carries every input value.
 */
using System;
using System.Linq;
using System.IO;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Common.Utils.Exceptions;
using WelneLin.Libs;

namespace DRADELIN.Base.Print
{
    /// <summary>
    /// Отвечает за печать, используя сервис грузинцев 
    /// </summary>
    public class XPrinter
    {
        /// <summary>
        /// Set during Execute and not cleared at its start, so an error before they are assigned
        /// logs the previous call's values, or just "?" on the first call.
        /// </summary>
        private string _requestUrl;
        private string _requestParams;
        /// <summary>
        /// May be null; in that case the logging object, the dogovor id and the sign user come from
        /// PrintArgs instead.
        /// </summary>
        private DRADELIN.Base.Dogovors.BaseDogovor _di;
        private PrintArgs _args;

        public XPrinter(DRADELIN.Base.Dogovors.BaseDogovor contract, PrintArgs args)
        {
            _di = contract;
            _args = args;
            InitBaseObjectProxy();
        }

        /// <summary>
        /// Задать объект сформирования документа, для логирования
        /// </summary>
        private BaseObjectProxy _baseObjectProxy = new BaseObjectProxy();
        /// <summary>
        /// The contract takes precedence; the id, type and name from args are used only without a
        /// contract, and with neither the default proxy created by the field initializer stays.
        /// </summary>
        private void InitBaseObjectProxy()
        {
            if (_di != null)
            {
                _baseObjectProxy = new BaseObjectProxy(_di);
            }
            else if (_args != null)
            {
                _baseObjectProxy = new BaseObjectProxy(
                    _args.BaseObjectId,
                    _args.BaseObjectType,
                    _args.BaseObjectName
                );
            }
        }

        public XPrinter Execute()
        {
            // Resetting these first means a failed run leaves no stale Url or FileName, and
            // GetFile refuses to work with a None result.
            ResultType = ResultTypeEnum.None;
            FileName = null; Url = null;
            Exception exception;

            // When TryCallDefault returns true the action is logged with the produced Url;
            // otherwise the error message and stack trace are logged and the exception is
            // rethrown, so callers see the failure only after it is logged.
            if (ExceptionsEater.TryCallDefault(
                () => 
                {
                    if (string.IsNullOrEmpty(Config.ServiceUrl))
                        throw new Exception("Не задан сервер обработки (RootUrl)");

                    // ServiceUrl is joined without a separator, so it has to end with '/' for the
                    // handler path, and the buffer and print paths below, to form valid URLs.
                    _requestUrl = Config.ServiceUrl + "handlers/word.ashx";
                    // ParamsForHandler reads _args with no null check, so Execute needs PrintArgs
                    // even when a contract is given.
                    _requestParams = ParamsForHandler();
                    ExecuteHandler();
                },
                out exception
            ))
            {
                Exception logException;
                UserLogManager.Instance.AddLogActionSafe(
                    UserEventTypes.UserAction,
                    UserActionType.Action,
                    "Формирование документа",
                    _baseObjectProxy,
                    Url,
                    _requestUrl + "?" + _requestParams,
                    "",
                    out logException,
                    null,
                    false
                );
            }
            else
            {
                Exception logException;
                UserLogManager.Instance.AddLogActionSafe(
                    UserEventTypes.Error,
                    UserActionType.Action,
                    "Формирование документа",
                    _baseObjectProxy,
                    exception.Message,
                    _requestUrl + "?" + _requestParams,
                    exception.StackTrace,
                    out logException,
                    null,
                    false
                );
                // Rethrowing here means the return below is reached only on success, leaving a
                // usable ResultType.
                throw exception;
            }
            return this;
        }

        public enum ResultTypeEnum { None, File, Html }
        public ResultTypeEnum ResultType { get; private set; }
        
        /// <summary>
        /// Полный путь до ресурса, сгенерированного на сервере
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Имя файла, полученного с сервера. 
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Вернуть этот файл. Если выполнить данный метод не для файла, или ошибка сохранения, то будет выброшено исключение
        /// </summary>
        /// <returns>ФУЛ путь на диске</returns>
        public string GetFile(string outputDir, string outputFilename)
        {
            if (!Directory.Exists(outputDir))
                throw new FileNotFoundException("Не найден каталог для сохранения: " + outputDir);

            // The order of checks matters: None means Execute has not succeeded, while Html means
            // it succeeded but the result is a page, not a downloadable file.
            if (ResultType == ResultTypeEnum.None)
                throw new InvalidOperationException("Файл ещё не был сформирован или была ошибка формирования. Сначала необходимо вызывать метод Execute");
            
            if (ResultType != ResultTypeEnum.File)
                throw new Exception("Сформированный объект не является файлом для скачивания: " + ResultType.ToString());

            // The file is saved under the caller's name, not under FileName from the server.
            string path = Path.Combine(outputDir, outputFilename);
            if (!HttpEngine.GetFile(Url, path))
                throw new Exception("ошибка сохранения файла");
            return path;
        }

        #region [ PRIVATE MATHODS ]
        /// <summary>
        /// Запустить обработчик и получить ответ от него
        /// </summary>
        private void ExecuteHandler()
        {
            var response = (new OBBELOR.Libs.SimpleHttp.SimpleRequest(_requestUrl)).Execute(_requestParams);
            if (response == null)
                throw new Exception("При формировании документа возникли ошибки на сервере XLombard. Ответ пришёл пустой.");

            string resultText = ""; 
            resultText = response.ResultHtml;
            
            // "url-html:" does not start with "url:", so the order of the two checks does not
            // decide the branch. A reply of "url:abc.docx" gives FileName "abc.docx" and Url
            // ServiceUrl + "buffer/abc.docx"; Replace removes every "url:" in the text, not only
            // the prefix.
            if (resultText.StartsWith("url:"))
            {
                ResultType = ResultTypeEnum.File;
                FileName = resultText.Replace("url:", "");
                Url = Config.ServiceUrl + "buffer/" + FileName;
            }
            else if (resultText.StartsWith("url-html:"))
            {
                ResultType = ResultTypeEnum.Html;
                // Any text after the "url-html:" prefix is ignored; the page is addressed with the
                // same parameters that were sent, and FileName stays null.
                Url = Config.ServiceUrl + @"print/print.aspx?" + _requestParams;
            }
            else
                throw new Exception("При формировании документа возникли ошибки на сервере XLombard. Оригинальный текст ошибки: " + resultText );
        }

        /// <summary>
        /// Получить строку параметров для отправки на сервер, для обработки
        /// </summary>
        private string ParamsForHandler()
        {
            // Uses the args value when positive, otherwise the contract's sign user, otherwise -1;
            // the result also feeds the parameters value for several document ids below.
            long signUserId = _args.DogovorSignUserId;
            if (signUserId <= 0)
                signUserId = (_di != null && _di.ContractSignUser != null) ? _di.ContractSignUser.ID : -1;

            // A non-positive value falls back to the user of the current client session.
            long currentUserId = _args.CurrentUserId;
            if (currentUserId <= 0)
                currentUserId = ClientSession.Instance.User.ID;

            
            // Of the values in this statement, only the string document number is URL-encoded; the
            // others go in as they are.
            string p = "oper=saveDog&additionalType=" + _args.AdditionalType
                + "&fId=" + _args.FilialId
                + "&companyId=" + _args.CompanyId
                + "&documentObjectId=" + _args.DocumentObjectId
                + "&docType=" + _args.DocumentId 
                + "&currentUser=" + currentUserId
                + "&docNumber=" + _args.DocumentNumber
                + "&docStringNumber=" + System.Web.HttpUtility.UrlEncode(_args.StringDocumentNumber);

            // operationId is sent only for positive ids; clientLegalType is always sent, as -1
            // when not set.
            if (_args.OperationId > 0)            
                p += "&operationId=" + _args.OperationId;

            p += "&clientLegalType=" + _args.ClientLegalType;

            if (_di != null)
            {
                // dogUser and attUser are sent only with a contract; a missing attorney worker is
                // sent as -1.
                p += "&dogUser=" + signUserId +
                    "&attUser=" + ((_di.AttorneyWorker != null) ? _di.AttorneyWorker.ID : -1);
            }
            // Contract id if positive, else args.DogovorId, and never below 0: no contract with
            // DogovorId 0 gives 0, and DogovorId -5 also gives 0.
            long dogovorId = _di?.ID ?? -1;
            dogovorId = dogovorId <= 0 ? _args.DogovorId : dogovorId;
            dogovorId = Math.Max(dogovorId, 0);
            p += "&id=" + dogovorId;

            p += "&date=" + _args.Date.ToString("dd.MM.yyyy");
            p += "&date2=" + _args.Date2.ToString("dd.MM.yyyy");
            p += "&operationDate=" + _args.OperationDate.ToString("dd.MM.yyyy");

            p += "&baseObjectId=" + _args.BaseObjectId;

            p += "&longAttr1=" + _args.LongAttribute_1;
            p += "&longAttr2=" + _args.LongAttribute_2;
            p += "&boolAttr1=" + (_args.BoolAttribute_1 ? "1" : "0");
            p += "&boolAttr2=" + (_args.BoolAttribute_2 ? "1" : "0");
            // Unlike the dates above, the date attributes use Config.DefaultDateFormat instead of
            // the fixed dd.MM.yyyy pattern.
            p += "&dateAttr1=" + _args.DateAttribute_1.ToString(Config.DefaultDateFormat);
            p += "&dateAttr2=" + _args.DateAttribute_2.ToString(Config.DefaultDateFormat);
            

            // Each document id adds its own extra values; ids in neither switch get no parameters
            // value. The two switches share no id, so the switches add at most one parameters key.
            switch (_args.DocumentId)
            {                
                case 9192: case 9198: case 9199:
                    p += "&actId=" + (_args.Tag as DRADELIN.Base.Log.LogMessage).Id;
                    p += "&actUser=" + (_args.Tag as DRADELIN.Base.Log.LogMessage).UserId;
                    break;
                case 9189: case 9190: case 9191: case 9193:
                    p += "&clientId=" + _args.ClientId;
                    break;
                case 5:
                    p += "&parameters=" + _args.Date.ToString("dd.MM.yyyy");
                    break;
                case 6: case 3002: case 10002: case 20002: 
                case 30002: case 40002: case 50002: case 50005: 
                case 60002: case 60005: case 77002: case 77005:
                case 78002: case 78005:
                    // The parameters value is three comma-separated items, date, user and date2,
                    // where the user is the sign user or, when that is not positive,
                    // args.CurrentUserId.
                    p += "&parameters=" + _args.Date.ToString("dd.MM.yyyy") + "," + (signUserId <= 0 ? _args.CurrentUserId : signUserId) + "," + _args.Date2.ToString("dd.MM.yyyy");
                    break;
                case 4: case 3003: case 10003: case 10021: case 10022: case 10023: case 10024: case 10025: case 10026: case 10027: case 10028: case 20003: case 20021: case 20022: case 20023: case 20024: case 20025: case 20026: case 20027: case 20028: case 30003: case 30021: case 30022: case 30023: case 30024: case 30025: case 30026: case 30027: case 30028: case 40003: case 40021: case 40022: case 40023: case 40024: case 40025: case 40026: case 40027: case 40028: case 50003: case 50004: case 50021: case 50022: case 50023: case 50024: case 50025: case 50026: case 50027: case 50028: case 60003: case 60004: case 60021: case 60022: case 60023: case 60024: case 60025: case 60026: case 60027: case 60028: case 77003: case 77004: case 77021: case 77022: case 77023: case 77024: case 77025: case 77026: case 77027: case 77028: case 78003: case 78004: case 78021: case 78022: case 78023: case 78024: case 78025: case 78026: case 78027: case 78028:
                    p += "&parameters=" + (signUserId <= 0 ? _args.CurrentUserId : signUserId);
                    break;
                case 995: case 996: case 997: case 998: case 99700: case 99800:
                    p += "&ko_text=" + System.Web.HttpUtility.UrlEncode(_args.Text1);
                    p += "&ko_text2=" + System.Web.HttpUtility.UrlEncode(_args.Text2);
                    p += "&ko_clientId=" + _args.ClientId;
                    // The value is formatted with the current culture, and any comma is swapped
                    // for a dot, so 1234,5 is sent as 1234.5.
                    p += "&ko_summ=" + _args.Summ.ToString().Replace(",", ".");
                    p += "&ko_nds=" + (_args.IsNds ? "1" : "0");
                    p += "&ko_date=" + _args.Date.ToString("dd.MM.yyyy");                    
                    // For these ids AdditionalParams is sent here as accountNumber and, when not
                    // empty, appended again raw at the end.
                    p += "&accountNumber=" + _args.AdditionalParams;
                    // The seven values are joined with commas and encoded as one value; the
                    // separator before CompanyOkpo includes a space.
                    p += "&parameters=" + System.Web.HttpUtility.UrlEncode(_args.CompanyName + ","
                        + _args.CompanyShortName + ","
                        + _args.StructTitle + ","
                        + _args.Director + ","
                        + _args.Accountant + ","
                        + _args.Kassir + ", "
                        + _args.CompanyOkpo)
                        ;
                    break;
                case 90:
                    p += "&parameters=" + _args.Date.ToString("dd.MM.yyyy");
                    break;
                case 91:
                    p += "&parameters=" + _args.Date.ToString("dd.MM.yyyy");
                    break;
            }
            switch (_args.DocumentId)
            {
                case 2000: case 2001: case 2007: case 2008:
                case 2009:
                    p += "&parameters=" + (signUserId <= 0 ? _args.CurrentUserId : signUserId);
                    break;
            }



            // Appended unencoded and last, so it must already be in key=value form and may repeat
            // keys set above.
            if (!String.IsNullOrEmpty(_args.AdditionalParams))
                p += "&" + _args.AdditionalParams;

            return p;
        }

        #endregion
    }

    #region [ PrintArgs ]
    /// <summary>
    /// Carries all inputs for one print request; most fields default to -1, 0, an empty string or
    /// MinSystemDate, and ParamsForHandler sends them as they are.
    /// </summary>
    public class PrintArgs :EventArgs
    {
        /// <summary>
        /// The three-argument constructor sets this to null when no type is given; string
        /// concatenation then sends it as empty.
        /// </summary>
        public string AdditionalType { get; set; } = "";
        public long DocumentObjectId = -1;
        public int DocumentId = 0;
        public string DocumentTitle = "";
        public object Tag = null;
        public string Text1 = "";
        public string Text2 = "";
        public double Summ = 0; 
        public long ClientId = -1;

        public string AdditionalParams = "";
        public string PaymentCategories = ""; 

        public long OperationId = -1; // Для обработки проводок
        public long CalcOperationId = -1;  // Для обработки проводок
        public long CurrentUserId = -1;

        public long DocumentNumber = 0;
        public string ClientName = "";
        public DateTime Date = OBBELOR.Libs.DateTime2.MinSystemDate;
        public DateTime Date2 = OBBELOR.Libs.DateTime2.MinSystemDate;
        public DateTime OperationDate = OBBELOR.Libs.DateTime2.MinSystemDate;
        public long DogovorId = 0;
        public long DogovorSignUserId = 0;
        public int ClientLegalType = -1;
        public long LongAttribute_1 = -1;
        public long LongAttribute_2 = -1;
        public bool BoolAttribute_1 = false;
        public bool BoolAttribute_2 = false;
        public DateTime DateAttribute_1 = OBBELOR.Libs.DateTime2.MinSystemDate;
        public DateTime DateAttribute_2 = OBBELOR.Libs.DateTime2.MinSystemDate;

        public string DogovorStringNumber = "";
        public long FilialId = 0;
        public string FilialTitle = "";
        public long CompanyId = -1;
        public string CompanyName = "";
        public string CompanyShortName = "";
        public string StructTitle = "";
        public string CompanyOkpo = "";
        public string Director = "";
        public string Accountant = "";
        public string Kassir = "";

        public string OrderGroupName = "";

        public BaseObjectTypes BaseObjectType = BaseObjectTypes.None;
        public long BaseObjectId = -1;
        public string BaseObjectName = "";

        protected string _stringDocumentNumber = "";

        public bool IsNds = false;

        public PrintArgs(int docId)
        {
            this.DocumentId = docId;
        }

        public PrintArgs(int docId, string docTitle, string additionalType = null)
        {
            this.DocumentId = docId;
            this.DocumentTitle = docTitle;
            this.AdditionalType = additionalType;
        }

        /// <summary>
        /// With no string number set, the numeric DocumentNumber is used, so a fresh instance gives
        /// "0".
        /// </summary>
        public string StringDocumentNumber
        {
            set
            {
                _stringDocumentNumber = value;
            }
            get
            {
                if (string.IsNullOrEmpty(_stringDocumentNumber))
                    return DocumentNumber.ToString();
                return _stringDocumentNumber;
            }
        }
    }
    #endregion
}
