/*
 * Imports bank statements delivered by email and posts the payments they contain. Run reads unseen
 * IMAP messages. For each message from the configured sender with the statement subject, the HTML
 * body is searched for the download link; the archive is saved to a fresh folder and unpacked, and
 * its first txt file is parsed by ImportDocument. The statement's account number selects the
 * import settings that supply filial, company and source, the configured default category is
 * added, payments are loaded, and only then is the message flagged as seen. Download or unpack
 * errors are logged and give an empty path, which skips the message.
 */
namespace DRADELIN.Base.Money.Tasks
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Mail;
    using System.Text;

    using Ionic.Zip;

    using global::DRADELIN.Base.Common.Utils.Exceptions;
    using Imap;
    using S22.Imap;
    using ImportPayments;
    using UserLogs;
    using Sources;

    using HtmlAgilityPack;

    using OBBELOR.Libs.SimpleHttp;


    /// <summary>
    /// Обработчик выполняющий загрузку выписки из банка (на данный момент только Сбербанк) и автоматического проведения по созданным документам.
    /// В качестве источника данных берется входящие сообщения из почтового ящика, указанного в конфигурации.
    /// Автоматически выбирается тот единственный файл, который обнаружен по указанному в константе EMAIL_SENDER отправителю и с темой письма EMAIL_SUBJECT.
    /// Из письма выбирается ссылка с текстом LINK_TEXT, по ней скачивается архив, из которого берется первый txt-файл.
    /// После скачивания файла выполняется загрузка выписки, по которой выполняется проведение документов в соответствии с настройками.
    /// В случае успешной обработки - помечается письмо как прочитанное.
    /// </summary>
    public class ImportPaymentsProcessor
    {
        /// <summary>
        /// Email отправителя выписки
        /// </summary>
        private const string EMAIL_SENDER = "SberBusiness@sberbank.ru";

        /// <summary>
        /// Тема письма, по которому обнаруживаем необходимое нам письмо
        /// </summary>
        private const string EMAIL_SUBJECT = "Выписка по счету";

        /// <summary>
        /// Наименование ссылки для обнаружения ссылки на выгрузку выписки, а не выполнения какой-либо другой операции
        /// </summary>
        private const string LINK_TEXT = "Скачать выписку";

        /// <summary>
        /// Получить путь до скачанного файла из письма от банка
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <returns></returns>
        protected static string GetFilePathForFile(MailMessage message)
        {
            // An empty result means the message is not a statement; callers test for an empty
            // string, not null.
            var result = "";
            // The sender must match exactly, ignoring case, while the subject only has to contain
            // the expected text anywhere, ignoring case.
            if (message.From.Address.ToUpper() == EMAIL_SENDER.ToUpper() &&
                message.Subject.IndexOf(EMAIL_SUBJECT, StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                result = GetFilePathForFile_Sber(message);
            }

            return result;
        }

        /// <summary>
        /// Получить путь до скачанного файла из письма от Сбербанка
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="defaultReturnValue">Значение по-умолчанию</param>
        /// <returns></returns>
        protected static string GetFilePathForFile_Sber(MailMessage message, string defaultReturnValue = "")
        {
            /* путь до файла выгрузки с сервера */
            var urlForLoad = "";
            var htmlDocument = new HtmlDocument();
            // Plain-text bodies are not searched, so a statement sent without HTML yields the
            // default value.
            if (message.IsBodyHtml)
            {
                htmlDocument.LoadHtml(message.Body);
                if (htmlDocument.DocumentNode != null)
                {
                    /* ссылка на скачивание */
                    var globalSberLink = htmlDocument.DocumentNode.SelectNodes("//a")
                        ?.FirstOrDefault(x => !string.IsNullOrEmpty(x.Attributes["href"]?.Value) && (x.InnerText?.Trim()?.ToUpper() == LINK_TEXT.ToUpper()))
                        ?.Attributes["href"]
                        ?.Value;

                    // SelectNodes gives null when the page has no links, and the null-conditional
                    // chain turns that into null here. Only the first anchor with a non-empty href
                    // whose trimmed text equals LINK_TEXT, ignoring case, is taken.
                    if (!string.IsNullOrEmpty(globalSberLink))
                    {
                        urlForLoad = globalSberLink;
                    }
                }
            }

            // The download is attempted only when a link was found; otherwise the caller's default
            // is returned without any network call.
            return !string.IsNullOrEmpty(urlForLoad) ? GetExportTxtFile(urlForLoad) : defaultReturnValue;
        }

        /// <summary>
        /// Получить файл выгрузки из html страницы
        /// </summary>
        /// <param name="url">Адрес с данными</param>
        /// <returns></returns>
        private static string GetExportTxtFile(string url)
        {
            var request = new SimpleRequest(url);

            /* просто guid и папка */
            var guid = Guid.NewGuid().ToString();
            // Each call gets its own folder under LocalBufferFolder, named by a new GUID. Repeated
            // downloads land in separate folders, and the later search for a txt file sees only
            // this archive's contents.
            var exportFolderPath = Path.Combine(global::DRADELIN.Base.Config.LocalBufferFolder, guid);
            Directory.CreateDirectory(exportFolderPath);
            var zipFullFileName = Path.Combine(exportFolderPath, guid + ".zip");

            var result = "";
            // DownloadFile reports success as a bool; code page 1251 is passed as the encoding for
            // the request.
            if (request.DownloadFile(zipFullFileName, Encoding.GetEncoding(1251)))
            {
                Exception exception;
                // Unpacking errors, including the missing-txt exception, are caught here and
                // logged, leaving result empty so Run skips the message.
                ExceptionsEater.TryCallDefault(
                    () =>
                        {
                            result = UnzipAndGetTxtFile(zipFullFileName, exportFolderPath);
                        },
                    out exception);

                if (exception != null)
                {
                    UserLogManager.Instance.AddErrorLog("ошибка обработки выписки", exception);
                }
            }
            else
            {
                // The url is logged with the error to show which link failed.
                UserLogManager.Instance.AddErrorLog("ошибка загрузки файла выписки", request.OriginalError, "url: " + url);
            }

            return result;
        }

        /// <summary>
        /// Распаковать архив и вернуть путь к полученному файлу
        /// </summary>
        /// <param name="zipName">Путь к zip-архиву</param>
        /// <param name="outputFolder">Путь для распаковки</param>
        /// <returns></returns>
        private static string UnzipAndGetTxtFile(string zipName, string outputFolder)
        {
            using (var zipFile = ZipFile.Read(zipName))
            {
                foreach (var entry in zipFile)
                {
                    // All entries are extracted, overwriting silently, though only one txt file is
                    // used afterwards.
                    entry.Extract(outputFolder, ExtractExistingFileAction.OverwriteSilently);
                }
            }

            /* получаем искомый файл*/
            var d = new DirectoryInfo(outputFolder);
            // GetFiles searches only the top level of the folder, so a txt entry stored in a
            // subfolder of the archive is not found; the zip itself never matches the pattern.
            // When several txt files exist, FirstOrDefault takes whichever GetFiles lists first.
            var txtFileFound = d.GetFiles("*.txt").FirstOrDefault();

#pragma warning disable ERP022 // Unobserved exception in generic exception handler
            return txtFileFound == null ? throw new Exception(@"файл выгрузки не обнаружен в скачанном архиве") : txtFileFound.FullName;
#pragma warning restore ERP022 // Unobserved exception in generic exception handler
        }

        /// <summary>
        /// Запуск
        /// </summary>
        public static void Run()
        {
            var imapClient = Imap.ImapFactory.GetImapClient(global::DRADELIN.Base.Money.Config.ImportPaymentsMailService, global::DRADELIN.Base.Money.Config.ImportPaymentsLogin, global::DRADELIN.Base.Money.Config.ImportPaymentsPassword);
            if (imapClient == null)
            {
                throw new Exception("не удалось создать client Imap");
            }
            // Only unseen messages are read; a message flagged as seen after success is not picked
            // up again.
            var uidUnseenMessages = imapClient.Search(SearchCondition.Unseen());
            var uidUnseenMessagesArray = uidUnseenMessages.ToArray();
            // More than 100 unseen messages aborts the whole run before anything is fetched.
            if (uidUnseenMessagesArray.Length > 100)
            {
                throw new Exception("Превышен допустимый лимит непрочитанных сообщений в ящике: " + uidUnseenMessagesArray.Length + ", очистите ящик от лишних писем");
            }
            var messages = imapClient.GetMessages(uidUnseenMessages);
            var i = 0;
            foreach (var mc in messages)
            {
                // Messages are paired with uids by position in the searched list, so the flag at
                // the end goes to the uid at the same index.
                var uid = uidUnseenMessagesArray[i++];

                /* путь к файлу */
                var fileName = GetFilePathForFile(mc);
                if (!string.IsNullOrEmpty(fileName))
                {
                    /* читаем файл выписки */
                    var allLines = File.ReadLines(fileName, Encoding.GetEncoding(1251)).ToList();
                    /* выполняем обработку */
                    var doc = new ImportDocument();
                    doc.ProcessFile(allLines);
                    /* получаем настройки для счета */
                    var accountSettings = global::DRADELIN.Base.Money.Config.ImportPaymentsAccounts.FirstOrDefault(x => x.AccountNumber == doc.AccountNumber);
                    if (accountSettings != null)
                    {
                        /* филиал по умолчанию */
                        if (!global::DRADELIN.Base.Filials.Config.FilialsBuffer.TryGetValue(accountSettings.FilialId, out var filial))
                        {
                            // A missing filial, company, source or default category throws, which
                            // ends Run and leaves the remaining messages unprocessed in this run.
                            throw new Exception($@"Филиал с кодом: {accountSettings.FilialId} не обнаружен");
                        }

                        /* компания по умолчанию */
                        if (!global::DRADELIN.Base.Companies.Config.CompaniesBuffer.TryGetValue(accountSettings.CompanyId, out var company))
                        {
                            throw new Exception($@"Компания с кодом: {accountSettings.CompanyId} не найдена");
                        }

                        /* источник по умолчанию */
                        var source = SourcesManager.GetSourceByCode(accountSettings.SourceCode);
                        if (source == null)
                        {
                            throw new Exception($@"Источник в кодом: {accountSettings.SourceCode} не обнаружен");
                        }

                        /* статья по умолчанию */
                        var category = global::DRADELIN.Base.PaymentCategories.CategoriesFactory.GetCategoryByIdFromBuffer(Utils.CommonTools.GetInt(global::DRADELIN.Base.Money.Config.ImportPaymentsDefaultPaymentCategoryId, 0));
                        if (category == null)
                        {
                            throw new Exception($@"Не задана категория по умолчанию");
                        }

                        // A statement with no payments to process loads nothing, yet its message
                        // is still flagged as seen below.
                        if (doc.ToProcessPayment != null && doc.ToProcessPayment.Count > 0)
                        {
                            doc.LoadPayments(filial, company, source, false, category);
                        }

                        /* отмечаем письмо как прочитанное */
                        imapClient.SetMessageFlags(uid, "INBOX", MessageFlag.Seen);
                    }
                }
            }
        }
    }
}
