namespace DRADELIN.Services.Nbki.View.Html.Template
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Чтение шаблонов
    /// </summary>
    public static class TemplateReader
    {
        /// <summary>
        /// Чтение шаблона
        /// </summary>
        /// <param name="templateName">Наименование шаблона</param>
        /// <returns>Шаблон</returns>
        public static string ReadTemplate(string templateName)
        {
            // An empty name is rejected with ArgumentNullException as well, not only null.
            if (string.IsNullOrEmpty(templateName))
                throw new ArgumentNullException(nameof(templateName));

            // GetExecutingAssembly is the library holding this class, so the HTML files must be
            // embedded resources here, not in the calling project.
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The manifest resource name is this namespace plus the file name, extension included,
            // so templateName must be given as "AccountData.html", not "AccountData". The lookup
            // is case-sensitive, and the file must stay in this folder; moving it changes the
            // name.
            string fullname = $"DRADELIN.Services.Nbki.View.Html.Template.{templateName}";

            // получаем html-шаблон
            using (Stream stream = assembly.GetManifestResourceStream(fullname))
            {
                // GetManifestResourceStream returns null when no resource has that name. A
                // misspelled name, or a file not marked as an embedded resource, surfaces here as
                // ArgumentException, not at build time.
                if (stream == null)
                    throw new ArgumentException("resource not found");
                // The reader is disposed first, which also closes the stream; the outer using then
                // disposes it again, which has no further effect.
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Чтение шаблона
        /// </summary>
        /// <param name="templateName">Наименование шаблона</param>
        /// <returns>Шаблон</returns>
        public static async Task<string> ReadTemplateAsync(string templateName)
        {
            // This check runs before the first await, but since the method is async the exception
            // is stored in the returned Task and only thrown when it is awaited.
            if (string.IsNullOrEmpty(templateName))
                throw new ArgumentNullException(nameof(templateName));

            Assembly assembly = Assembly.GetExecutingAssembly();
            // This must build the same name as ReadTemplate, so a change to the prefix has to be
            // made in both places.
            string fullname = $"DRADELIN.Services.Nbki.View.Html.Template.{templateName}";

            // получаем html-шаблон
            using (Stream stream = assembly.GetManifestResourceStream(fullname))
            {
                if (stream == null)
                    throw new ArgumentException("resource not found");

                // The await sits inside both using blocks, so the stream stays open until the
                // whole template has been read.
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Чтение шаблона данных учетной записи
        /// </summary>
        /// <returns>Шаблон</returns>
        public static string ReadAccountDataTemplate()
        {
            // Each helper passes a fixed file name. Whether it exists is only checked when the
            // helper is called, so a template missing from the build fails at render time.
            return ReadTemplate("AccountData.html");
        }

        /// <summary>
        /// Чтение шаблона данных учетной записи
        /// </summary>
        /// <returns>Шаблон</returns>
        public static async Task<string> ReadAccountDataTemplateAsync()
        {
            // This is the async counterpart of ReadAccountDataTemplate and must use the same file
            // name.
            return await ReadTemplateAsync("AccountData.html");
        }

        /// <summary>
        /// Чтение шаблона данных адреса
        /// </summary>
        /// <returns>Шаблон</returns>
        public static string ReadAddressDataTemplate()
        {
            return ReadTemplate("AddressData.html");
        }

        /// <summary>
        /// Чтение шаблона данных адреса
        /// </summary>
        /// <returns>Шаблон</returns>
        public static async Task<string> ReadAddressDataTemplateAsync()
        {
            return await ReadTemplateAsync("AddressData.html");
        }

        /// <summary>
        /// Чтение шаблона данных адресов
        /// </summary>
        /// <returns>Шаблон</returns>
        public static string ReadAddressDatasTemplate()
        {
            return ReadTemplate("AddressDatas.html");
        }

        /// <summary>
        /// Чтение шаблона данных адресов
        /// </summary>
        /// <returns>Шаблон</returns>
        public static async Task<string> ReadAddressDatasTemplateAsync()
        {
            return await ReadTemplateAsync("AddressDatas.html");
        }

        /// <summary>
        /// Чтение шаблона данных отчета по кредитной истории
        /// </summary>
        /// <returns>Шаблон</returns>
        public static string ReadAggregationDataTemplate()
        {
            return ReadTemplate("AggregationData.html");
        }

        /// <summary>
        /// Чтение шаблона данных отчета по кредитной истории
        /// </summary>
        /// <returns>Шаблон</returns>
        public static async Task<string> ReadAggregationDataTemplateAsync()
        {
            return await ReadTemplateAsync("AggregationData.html");
        }

        /// <summary>
        /// Чтение шаблона данных кредитной истории
        /// </summary>
        public static string ReadCreditHistoryTemplate()
        {
            return ReadTemplate("CreditHistory.html");
        }

        /// <summary>
        /// Чтение шаблона данных кредитной истории
        /// </summary>
        public static async Task<string> ReadCreditHistoryTemplateAsync()
        {
            return await ReadTemplateAsync("CreditHistory.html");
        }

        /// <summary>
        /// Чтение шаблона данных платежей скоринговой карты
        /// </summary>
        public static string ReadQBCHPaymentData()
        {
            // The QBCH helpers (payment data, template, person data, restrictions) have only
            // synchronous versions.
            return ReadTemplate("QBCHPaymentData.html");
        }

        /// <summary>
        /// Чтение шаблона данных скоринговой карты
        /// </summary>
        public static string ReadQBCHTemplate()
        {
            // This file is named "QBCHTemplate.html", unlike the other templates, which carry no
            // "Template" suffix.
            return ReadTemplate("QBCHTemplate.html");
        }

        /// <summary>
        /// Чтение шаблона данных идентификатора
        /// </summary>
        public static string ReadIdDataTemplate()
        {
            return ReadTemplate("IdData.html");
        }
        /// <summary>
        /// Чтение шаблона данных идентификатора
        /// </summary>
        public static async Task<string> ReadIdDataTemplateAsync()
        {
            return await ReadTemplateAsync("IdData.html");
        }

        /// <summary>
        /// Чтение шаблона данных запроса
        /// </summary>
        public static string ReadInquiryDataTemplate()
        {
            return ReadTemplate("InquiryData.html");
        }

        /// <summary>
        /// Чтение шаблона данных запроса
        /// </summary>
        public static async Task<string> ReadInquiryDataTemplateAsync()
        {
            return await ReadTemplateAsync("InquiryData.html");
        }

        /// <summary>
        /// Чтение шаблона данных основного персонального лица
        /// </summary>
        public static string ReadMainPersonDataTemplate()
        {
            return ReadTemplate("MainPersonData.html");
        }

        /// <summary>
        /// Чтение шаблона данных основного персонального лица
        /// </summary>
        public static async Task<string> ReadMainPersonDataTemplateAsync()
        {
            return await ReadTemplateAsync("MainPersonData.html");
        }

        /// <summary>
        /// Чтение шаблона данных платежей
        /// </summary>
        public static string ReadPaymentTemplate()
        {
            return ReadTemplate("Payment.html");
        }

        /// <summary>
        /// Чтение шаблона данных платежей
        /// </summary>
        public static async Task<string> ReadPaymentTemplateAsync()
        {
            return await ReadTemplateAsync("Payment.html");
        }

        /// <summary>
        /// Чтение шаблона данных персонального лица
        /// </summary>
        public static string ReadPersonDataTemplate()
        {
            return ReadTemplate("PersonData.html");
        }

        /// <summary>
        /// Чтение шаблона данных персонального лица
        /// </summary>
        public static async Task<string> ReadPersonDataTemplateAsync()
        {
            return await ReadTemplateAsync("PersonData.html");
        }

        /// <summary>
        /// Чтение шаблона данных персонального лица скоринговой карты
        /// </summary>
        public static string ReadQBCHPersonDataTemplate()
        {
            return ReadTemplate("QBCHPersonData.html");
        }

        /// <summary>
        /// Чтение шаблона данных ограничения скоринговой карты
        /// </summary>
        public static string ReadQBCHPersonRestrictionsTemplate()
        {
            // The resource is "QBCHRestrictionsData.html" even though the method says
            // PersonRestrictions; renaming either the file or this string alone breaks the lookup.
            return ReadTemplate("QBCHRestrictionsData.html");
        }

        /// <summary>
        /// Чтение шаблона данных запроса
        /// </summary>
        public static string ReadRequestDataTemplate()
        {
            return ReadTemplate("RequestData.html");
        }

        /// <summary>
        /// Чтение шаблона данных запроса
        /// </summary>
        public static async Task<string> ReadRequestDataTemplateAsync()
        {
            return await ReadTemplateAsync("RequestData.html");
        }

        /// <summary>
        /// Чтение шаблона данных ответа запроса
        /// </summary>
        public static string ReadRequestResponseDataTemplate()
        {
            return ReadTemplate("RequestResponseData.html");
        }

        /// <summary>
        /// Чтение шаблона данных ответа запроса
        /// </summary>
        public static async Task<string> ReadRequestResponseDataTemplateAsync()
        {
            return await ReadTemplateAsync("RequestResponseData.html");
        }

        /// <summary>
        /// Чтение шаблона данных бизнеса
        /// </summary>
        public static string ReadBusinessDataTemplate()
        {
            return ReadTemplate("BusinessData.html");
        }

        /// <summary>
        /// Чтение шаблона данных бизнеса
        /// </summary>
        public static async Task<string> ReadBusinessDataTemplateAsync()
        {
            return await ReadTemplateAsync("BusinessData.html");
        }

        /// <summary>
        /// Чтение шаблона таблицы данных идентификатора
        /// </summary>
        public static string ReadIdDataTableHeadTemplate()
        {
            // "IdDataTableHead.html" is the table head for ID data; the rows come from
            // "IdData.html" through ReadIdDataTemplate.
            return ReadTemplate("IdDataTableHead.html");
        }

        /// <summary>
        /// Чтение шаблона таблицы данных идентификатора
        /// </summary>
        public static async Task<string> ReadIdDataTableHeadTemplateAsync()
        {
            return await ReadTemplateAsync("IdDataTableHead.html");
        }

        /// <summary>
        /// Чтение шаблона таблицы юридической информации
        /// </summary>
        public static string ReadIdDataCompanyTableHeadTemplate()
        {
            // The company variant has its own head and row templates
            // ("IdDataCompanyTableHead.html" and "IdDataCompany.html"), separate from the person
            // ID templates.
            return ReadTemplate("IdDataCompanyTableHead.html");
        }

        /// <summary>
        /// Чтение шаблона таблицы юридической информации
        /// </summary>
        public static async Task<string> ReadIdDataCompanyTableHeadTemplateAsync()
        {
            return await ReadTemplateAsync("IdDataCompanyTableHead.html");
        }

        /// <summary>
        /// Чтение шаблона таблицы данных идентификатора
        /// </summary>
        public static string ReadIdDataCompanyTemplate()
        {
            return ReadTemplate("IdDataCompany.html");
        }

        /// <summary>
        /// Чтение шаблона таблицы данных идентификатора
        /// </summary>
        public static async Task<string> ReadIdDataCompanyTemplateAsync()
        {
            return await ReadTemplateAsync("IdDataCompany.html");
        }
    }
}
