/*
 * Fills an export template for one contract. A template is either looked up by the contract's
 * company and format or passed in; its text and format, the contract and the calling user are then
 * stored in instance properties that every later step reads. Rendering first evaluates and removes
 * a <UserTags> block, then collects common tags and the tags of the chosen format, and finally
 * replaces each tag by plain string substitution. Only tags that occur in the text get values,
 * mostly escaped with XmlText, while several expand to whole XML fragments describing the client,
 * company or signer. These properties hold per-render state, so two renders sharing one instance
 * at the same time would overwrite each other's data.
 */
using static RennoLio.Dogovor;
using OBBELOR.Libs.Text;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Security;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.ExportTemplate;
using DRADELIN.Base.Collaterals.Vehicle;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Chbs;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Common.Core;

namespace DRADELIN.Common
{
    /// <summary>
    /// Хэндлер для рендеринга шаблонов выгрузок
    /// </summary>
    public partial class ExportTemplateHandler
    {

        /// <summary>
        /// Текст шаблона для выгрузки
        /// </summary>
        private string TemplateText { get; set; }

        /// <summary>
        /// Формат выгрузки
        /// </summary>
        private ChbTypes TemplateFormat { get; set; }

        /// <summary>
        /// Договор
        /// </summary>
        private DogovorInfo Contract { get; set; }

        /// <summary>
        /// Пользователь (автор выгрузки)
        /// </summary>
        private User User { get; set; }

        /// <summary>
        /// Сгенерировать выгрузку по договору и формату по компании, указанной в договоре.
        /// </summary>
        /// <param name="contract">Договор</param>
        /// <param name="format">Формат выгрузки</param>
        /// <param name="user">Пользователь, который вызвал выгрузку. Может быть null.</param>
        /// <returns>Сгенерированная строка выгрузки по шаблону.</returns>
        public string RenderContract(BaseDogovor contract, ChbTypes format, User user = null)
        {
            // Validation happens before Render writes any instance property, so a rejected call
            // leaves the handler's stored contract, template text, format and user unchanged.
            if (contract == null)
                throw new ArgumentNullException("contract");
            // Only negative ids are rejected; a CompanyId of 0 passes this check and goes on to
            // the template lookup.
            if (contract.CompanyId < 0)
                throw new ArgumentOutOfRangeException("CompanyId", "В переданном договоре не указан код компании");

            // The template is chosen by the contract's company and the requested format. A null
            // result means no template matches that pair, and it becomes an error naming the
            // format, the company and its id.
            var item = new ExportTemplateItemFactory().GetTemplate(contract.CompanyId, format);
            if (item == null)
                throw new Exception(string.Format("Не найден подходящий шаблон выгрузки.\nФормат: {0}\nЮр.лицо: {1}, ID:{2}", format.ToBaseViewRepresentation(), contract.Company, contract.CompanyId));

            // From here RenderContract and RenderTemplate share one path; they differ only in
            // where the template comes from.
            return Render(contract, item, user);
        }

        /// <summary>
        /// Сгенерировать выгрузку по договору и шаблону
        /// </summary>
        /// <param name="contract">Договор</param>
        /// <param name="template">Шаблон выгрузки</param>
        /// <param name="user">Пользователь, который вызвал выгрузку. Может быть null.</param>
        /// <returns>Сгенерированная строка выгрузки по шаблону.</returns>
        public string RenderTemplate(BaseDogovor contract, ExportTemplateItem template, User user = null)
        {
            // Here the caller supplies the template, so its own text and format are used as given.
            // The contract's CompanyId is still checked, although no lookup by it happens on this
            // path.
            if (contract == null)
                throw new ArgumentNullException("contract");
            if (template == null)
                throw new ArgumentNullException("template");
            if (contract.CompanyId < 0)
                throw new ArgumentOutOfRangeException("CompanyId", "В переданном договоре не указан код компании");

            return Render(contract, template, user);
        }

        /// <summary>
        /// Сгенерировать выгрузку по договору и формату по компании, указанной в договоре.
        /// </summary>
        /// <param name="contract">Договор</param>
        /// <param name="template">Шаблон выгрузки</param>
        /// <param name="user">Пользователь, который вызвал выгрузку. Может быть null.</param>
        /// <returns>Сгенерированная строка выгрузки по шаблону.</returns>
        private string Render(BaseDogovor contract, ExportTemplateItem template, User user = null)
        {
            // Every tag builder below reads these properties instead of taking parameters, so they
            // must be set before any of them runs. The contract is rewrapped from its DBItem as a
            // DogovorInfo, the type all builders query.
            Contract = new DogovorInfo(contract.DBItem);
            TemplateText = template.TemplateText;
            TemplateFormat = template.TemplateFormat;
            User = user;

            // User tags are resolved first: this removes the <UserTags> block from TemplateText
            // and substitutes its values. The FindTagsInText calls that follow scan this modified
            // text, so a built-in tag written inside a user-tag value is still expanded.
            ReplaceCustomUserTags();
            var commonTags = GetCommonTags(); // Общие табы, для всех форматов
            var specificTags = GetSpecificTags(); // Специализированные табы, только для данного формата выгрузки
            // ToDictionary throws on a key present in both sets, so a tag string must be listed
            // either as common or as format-specific, never both.
            var allTags = commonTags.Concat(specificTags).ToDictionary(x => x.Key, x => x.Value);
            return ReplaceTags(TemplateText, allTags);
        }

        /// <summary>
        /// Заменить табы на их значения в указанном тексте
        /// </summary>
        /// <param name="text">Текст, где нужно заменить табы .</param>
        /// <param name="tags">Словарь: Таг-Значение</param>
        /// <returns></returns>
        private string ReplaceTags(string text, Dictionary<string, string> tags)
        {
            // Replacement is sequential string.Replace, so every occurrence of a tag is swapped,
            // and a value that itself contains a tag handled later in the loop would be expanded
            // too. The percent delimiters keep a short tag such as %договор.клиент% from matching
            // inside %договор.клиент.имя%.
            foreach (var tag in tags)
                text = text.Replace(tag.Key, tag.Value);
            return text;
        }

        /// <summary>
        /// Значение для подстановки в текст XML-элемента
        /// </summary>
        private static string XmlText(object value)
        {
            // Convert.ToString turns null into an empty string, and SecurityElement.Escape
            // replaces <, >, &, quote and apostrophe with XML entities, so "A & B" becomes "A
            // &amp; B". The ?? covers a null result from Escape.
            return SecurityElement.Escape(Convert.ToString(value)) ?? "";
        }

        /// <summary>
        /// Найти таги, которые есть в TemplateText
        /// </summary>
        /// <param name="possibleTags">Таги, которые необходимо проверить</param>
        /// <returns></returns>
        private Dictionary<string, string> FindTagsInText(IEnumerable<string> possibleTags)
        {
            // Each possible tag that occurs anywhere in TemplateText gets an empty placeholder,
            // and callers fill in only keys that are present, so values are computed just for tags
            // the template uses. The search always runs on TemplateText, and a duplicate entry in
            // possibleTags would make Add throw.
            if (possibleTags == null)
                throw new ArgumentNullException("possibleTags");
            var tags = new Dictionary<string, string>();
            foreach (var possibleTag in possibleTags)
                if (TemplateText.IndexOf(possibleTag) > -1)
                    tags.Add(possibleTag, "");
            return tags;

        }

        /// <summary>
        /// Получить таги, общие для всех выгрузок
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetCommonTags()
        {
            // Tags in this list are offered for every format, because Render merges this result
            // with the format-specific one.
            var possibleTags = new[]
            {
                "%сегодня.дд.мм.гггг%",
                "%сегодня.дд/мм/гггг%",
                "%сегодня.гггг-мм-дд%",
                "%GUID%",
                "%текущий_год%",
                "%договор.дата_создания.дд.мм.гггг%",
                "%договор.дата_создания.дд/мм/гггг%",
                "%договор.дата_создания.гггг-мм-дд%",
                "%договор.дата_закрытия.дд.мм.гггг%",
                "%договор.дата_закрытия.дд/мм/гггг%",
                "%договор.дата_закрытия.гггг-мм-дд%",
                "%договор.номер%",
                "%договор.залог.поле1%",
                "%договор.залог.поле2%",
                "%договор.залог.авто.VIN%",
                "%договор.залог.авто.марка-модель%",
                "%договор.залог.авто.цвет_кузова%",
                "%договор.тариф%",
                "%договор.клиент_полное_фио%",
                "%договор.клиент.фио.кратко%"
            };

            var tags = FindTagsInText(possibleTags);

            // Dates use the local DateTime.Today. In the slash formats the slash is quoted, so it
            // stays a literal slash whatever date separator the current culture has.
            if (tags.ContainsKey("%сегодня.дд.мм.гггг%"))
                tags["%сегодня.дд.мм.гггг%"] = DateTime.Today.ToString("dd.MM.yyyy");
            if (tags.ContainsKey("%сегодня.дд/мм/гггг%"))
                tags["%сегодня.дд/мм/гггг%"] = DateTime.Today.ToString(@"dd'/'MM'/'yyyy");
            if (tags.ContainsKey("%сегодня.гггг-мм-дд%"))
                tags["%сегодня.гггг-мм-дд%"] = DateTime.Today.ToString("yyyy-MM-dd");
            // One GUID is generated per render. Because the tag is replaced by a single
            // string.Replace, every %GUID% in the template gets the same value.
            if (tags.ContainsKey("%GUID%"))
                tags["%GUID%"] = Guid.NewGuid().ToString();
            if (tags.ContainsKey("%текущий_год%"))
                tags["%текущий_год%"] = DateTime.Today.Year.ToString();

            // Date tags skip XmlText, since the fixed formats yield only digits and separators.
            if (tags.ContainsKey("%договор.дата_создания.дд.мм.гггг%"))
                tags["%договор.дата_создания.дд.мм.гггг%"] = Contract.CreationDate.ToString("dd.MM.yyyy");
            if (tags.ContainsKey("%договор.дата_создания.дд/мм/гггг%"))
                tags["%договор.дата_создания.дд/мм/гггг%"] = Contract.CreationDate.ToString(@"dd'/'MM'/'yyyy");
            if (tags.ContainsKey("%договор.дата_создания.гггг-мм-дд%"))
                tags["%договор.дата_создания.гггг-мм-дд%"] = Contract.CreationDate.ToString("yyyy-MM-dd");

            if (tags.ContainsKey("%договор.дата_закрытия.дд.мм.гггг%"))
                tags["%договор.дата_закрытия.дд.мм.гггг%"] = Contract.ClosedDate.ToString("dd.MM.yyyy");
            if (tags.ContainsKey("%договор.дата_закрытия.дд/мм/гггг%"))
                tags["%договор.дата_закрытия.дд/мм/гггг%"] = Contract.ClosedDate.ToString(@"dd'/'MM'/'yyyy");
            if (tags.ContainsKey("%договор.дата_закрытия.гггг-мм-дд%"))
                tags["%договор.дата_закрытия.гггг-мм-дд%"] = Contract.ClosedDate.ToString("yyyy-MM-dd");

            // Text values go through XmlText, so characters such as & or < in contract data cannot
            // break the XML around the tag.
            if (tags.ContainsKey("%договор.номер%"))
                tags["%договор.номер%"] = XmlText(Contract.StringNumber);
            if (tags.ContainsKey("%договор.залог.поле1%"))
                tags["%договор.залог.поле1%"] = XmlText(Contract.CollateralField1);
            if (tags.ContainsKey("%договор.залог.поле2%"))
                tags["%договор.залог.поле2%"] = XmlText(Contract.CollateralField2);
            // The VIN and make-model tags read the same two collateral fields as
            // %договор.залог.поле1% and %договор.залог.поле2%, so each pair renders identical
            // text.
            if (tags.ContainsKey("%договор.залог.авто.VIN%"))
                tags["%договор.залог.авто.VIN%"] = XmlText(Contract.CollateralField1);
            if (tags.ContainsKey("%договор.залог.авто.марка-модель%"))
                tags["%договор.залог.авто.марка-модель%"] = XmlText(Contract.CollateralField2);
            if (tags.ContainsKey("%договор.залог.авто.цвет_кузова%"))
            {
                var color = "";
                // Only an auto collateral carries a body color. Any other collateral type, a
                // missing concrete data record or a missing color leaves the tag empty instead of
                // failing.
                var collateralItem = Contract.GetMainCollateral();
                var auto = collateralItem as CollateralAuto;
                if (auto != null)
                {
                    color = auto.ConcreteData?.ModInfo?.Color ?? "";
                }
                tags["%договор.залог.авто.цвет_кузова%"] = XmlText(color);
            }

            if (tags.ContainsKey("%договор.тариф%"))
                tags["%договор.тариф%"] = XmlText(Contract.Tarif.PeriodString);
            if (tags.ContainsKey("%договор.клиент_полное_фио%"))
                tags["%договор.клиент_полное_фио%"] = XmlText(Contract.ClientFIO);
            if (tags.ContainsKey("%договор.клиент.фио.кратко%"))
                tags["%договор.клиент.фио.кратко%"] = XmlText(Contract.Client.DisplayShortName);

            return tags;
        }

        /// <summary>
        /// Получить таги, специализированные для соответствующих форматов.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetSpecificTags()
        {
            // Each supported format has its own builder. A format without a case throws here,
            // after user tags were already applied to TemplateText but before any output is
            // returned.
            switch (TemplateFormat)
            {
                case ChbTypes.FedResurs:
                    return FedResurs();
                case ChbTypes.FedResursStop:
                    return FedresursStop();
                case ChbTypes.FedResursChange:
                    return FedresursChange();
                case ChbTypes.FinMonitoring_1_1:
                    return FinMonitoring_1_1();
                case ChbTypes.FinMonitoring_1_2:
                    return FinMonitoring_1_2();
                case ChbTypes.FinMonitoring_1_4:
                    return FinMonitoring_1_4();
                case ChbTypes.FinMonitoring_2_0:
                    return FinMonitoring_2_0();
                case ChbTypes.ReestrZalogovReg:
                    return ReestrZalogovReg();
                case ChbTypes.ReestrZalogovUnReg:
                    return ReestrZalogovUnReg();
                default:
                    throw new Exception($"Данный формат не поддерживается: {TemplateFormat}");
            }
        }

        #region Файл выгрузки Федресурса

        /// <summary>
        /// Файл выгрузки Федресурса
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> FedResurs()
        {
            var possibleTags = new[]
            {
                "%договор.клиент.имя%",
                "%договор.клиент.ИНН%",
                "%договор.клиент.GUID%",
                "%договор.компания.краткое_название%",
                "%договор.компания.ИНН%",
                "%договор.компания.ОГРН%",
                "%договор.компания.GUID%",
                "%договор.компания.юридический_адрес%",

                "%договор.клиент%",

                "%договор.начальная_компания_публикатор%",
                "%договор.начальная_компания_лизингодатель%",
            };

            // This format combines plain field tags with tags that expand to whole XML fragments
            // for the lessee, the publisher and the lessor.
            var tags = this.FindTagsInText(possibleTags);

            if (tags.ContainsKey("%договор.клиент.имя%"))
                tags["%договор.клиент.имя%"] = XmlText(Contract.Client.DisplayName);
            if (tags.ContainsKey("%договор.клиент.ИНН%"))
                tags["%договор.клиент.ИНН%"] = XmlText(Contract.Client.INN);
            if (tags.ContainsKey("%договор.клиент.GUID%"))
                tags["%договор.клиент.GUID%"] = Contract.Client.UniqueId.ToString();

            if (tags.ContainsKey("%договор.компания.краткое_название%"))
                tags["%договор.компания.краткое_название%"] = XmlText(Contract.Company.CompanyShortName);
            if (tags.ContainsKey("%договор.компания.ИНН%"))
                tags["%договор.компания.ИНН%"] = XmlText(Contract.Company.INN);
            if (tags.ContainsKey("%договор.компания.ОГРН%"))
                tags["%договор.компания.ОГРН%"] = XmlText(Contract.Company.OGRN);
            // This tag writes FedresursGuidCode as stored, which is empty if unset. The lessor
            // fragment from Fedresurs_CompanyData_MessageParticipant instead falls back to a fresh
            // GUID.
            if (tags.ContainsKey("%договор.компания.GUID%"))
                tags["%договор.компания.GUID%"] = XmlText(Contract.Company.FedresursGuidCode);
            if (tags.ContainsKey("%договор.компания.юридический_адрес%"))
                tags["%договор.компания.юридический_адрес%"] = XmlText(Contract.Company.LegalAddress);

            // %договор.клиент% expands to a <Lessees> fragment whose shape depends on the client's
            // legal status.
            if (tags.ContainsKey("%договор.клиент%"))
                tags["%договор.клиент%"] = this.ClientToFedresurs();

            if (tags.ContainsKey("%договор.начальная_компания_публикатор%"))
                tags["%договор.начальная_компания_публикатор%"] = this.Fedresurs_CompanyData_PublisherInfo();
            if (tags.ContainsKey("%договор.начальная_компания_лизингодатель%"))
                tags["%договор.начальная_компания_лизингодатель%"] = this.Fedresurs_CompanyData_MessageParticipant();

            return tags;
        }

        /// <summary>
        /// Файл выгрузки Федресурса (Прекращение)
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> FedresursStop()
        {
            // The external id check runs before any tag is looked at. The stop export therefore
            // fails for a contract without that id even when the template does not use
            // %договор.номер_в_федресурсе%.
            if (string.IsNullOrEmpty(Contract.FedresursExternalId))
                throw new Exception("Код записи федресурса, полученный при регистрации договора не указан в договоре XLombard. Укажите значение на вкладке 'Дополнительно' карточки договора");

            var possibleTags = new[]
            {
                "%договор.клиент%",

                "%договор.начальная_компания_публикатор%",
                "%договор.начальная_компания_лизингодатель%",

                "%договор.номер_в_федресурсе%",
                "%договор.причина_прекращения%",
                "%договор.дата_прекращения%",
            };

            var tags = this.FindTagsInText(possibleTags);


            if (tags.ContainsKey("%договор.клиент%"))
                tags["%договор.клиент%"] = this.ClientToFedresurs();

            if (tags.ContainsKey("%договор.начальная_компания_публикатор%"))
                tags["%договор.начальная_компания_публикатор%"] = this.Fedresurs_CompanyData_PublisherInfo();
            if (tags.ContainsKey("%договор.начальная_компания_лизингодатель%"))
                tags["%договор.начальная_компания_лизингодатель%"] = this.Fedresurs_CompanyData_MessageParticipant();

            if (tags.ContainsKey("%договор.номер_в_федресурсе%"))
                tags["%договор.номер_в_федресурсе%"] = XmlText(Contract.FedresursExternalId);

            if (tags.ContainsKey("%договор.причина_прекращения%"))
            {
                // The states Terminated and Defolt both give the unilateral termination wording;
                // any other state is reported as full payment. The text is a fixed literal, so it
                // is not escaped.
                var reason = (Contract.State == DogovorState.Terminated || Contract.State == DogovorState.Defolt) ? "Прекращение договора в одностороннем порядке, за неисполнение обязательств по договору" : "Полная оплата по договору";
                tags["%договор.причина_прекращения%"] = reason;
            }
            if (tags.ContainsKey("%договор.дата_прекращения%"))
            {
                // Only Terminated uses the factual closing date; Defolt and every other state use
                // ClosedDate. A defaulted contract therefore gets the termination reason together
                // with ClosedDate.
                var date = (Contract.State == DogovorState.Terminated ? Contract.FactClosedDate : Contract.ClosedDate).ToString("yyyy-MM-dd");
                tags["%договор.дата_прекращения%"] = date;
            }

            return tags;
        }

        /// <summary>
        /// Файл выгрузки Федресурса (Изменение)
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> FedresursChange()
        {
            var possibleTags = new[]
            {
                "%договор.клиент%",
                "%договор.начальная_компания_публикатор%",
                "%договор.начальная_компания_лизингодатель%",

                "%договор.номер_в_федресурсе%"
            };

            var tags = this.FindTagsInText(possibleTags);


            if (tags.ContainsKey("%договор.клиент%"))
                tags["%договор.клиент%"] = this.ClientToFedresurs();

            if (tags.ContainsKey("%договор.начальная_компания_публикатор%"))
                tags["%договор.начальная_компания_публикатор%"] = this.Fedresurs_CompanyData_PublisherInfo();
            // In the change export the lessor fragment is written inline. It always uses the
            // company form with CompanyShortName, never the individual-entrepreneur form, and
            // takes a new GUID on each render instead of FedresursGuidCode.
            if (tags.ContainsKey("%договор.начальная_компания_лизингодатель%"))
                tags["%договор.начальная_компания_лизингодатель%"] = $@"      
                    <MessageCompanyWithGuid>
                        <Type>Company</Type>
                        <FullName>{XmlText(Contract.Company.CompanyShortName)}</FullName>
                        <Inn>{XmlText(Contract.Company.INN)}</Inn>
                        <Ogrn>{XmlText(Contract.Company.OGRN)}</Ogrn>
                        <Guid>{Guid.NewGuid()}</Guid>
                    </MessageCompanyWithGuid>
                    ";

            if (tags.ContainsKey("%договор.номер_в_федресурсе%"))
                tags["%договор.номер_в_федресурсе%"] = XmlText(Contract.FedresursExternalId);

            return tags;
        }

        /// <summary>
        /// The publisher type is chosen from CompanyName. A name starting with 'ИП ' (space
        /// included, case as written) gives the individual-entrepreneur form, and any other name
        /// the company form. Replace then drops every 'ИП ' in the name, not only the leading one,
        /// and Trim strips the surrounding spaces.
        /// </summary>
        private string Fedresurs_CompanyData_PublisherInfo()
        {
            if (Contract.Company.CompanyName.StartsWith("ИП "))
            {
                return $@"
                    <PublisherInfo xsi:type=""PublisherInfoIndividualEntrepreneur"">
	                    <Fio>{XmlText(Contract.Company.CompanyName.Replace("ИП ", "").Trim())}</Fio>
	                    <INN>{XmlText(Contract.Company.INN)}</INN>
	                    <Ogrnip>{XmlText(Contract.Company.OGRN)}</Ogrnip>
                    </PublisherInfo>
                ";
            }else
            {
                // The company form uses CompanyShortName rather than CompanyName and is the only
                // publisher variant carrying the legal address.
                return $@"
                    <PublisherInfo xsi:type=""PublisherInfoCompany"">
	                    <FullName>{XmlText(Contract.Company.CompanyShortName)}</FullName>
	                    <INN>{XmlText(Contract.Company.INN)}</INN>
	                    <Ogrn>{XmlText(Contract.Company.OGRN)}</Ogrn>
	                    <EgrulAddress>{XmlText(Contract.Company.LegalAddress)}</EgrulAddress>
                    </PublisherInfo>
                ";
            }
        }

        private string Fedresurs_CompanyData_MessageParticipant()
        {
            // When the company has no stored FedresursGuidCode, each call makes a new GUID, so
            // repeated exports of such a company carry different GUIDs.
            var guid = string.IsNullOrEmpty(Contract.Company.FedresursGuidCode) ? Guid.NewGuid().ToString() : Contract.Company.FedresursGuidCode;

            // This is the same 'ИП ' test as the publisher block, so both fragments agree on
            // whether the company is an individual entrepreneur.
            if (Contract.Company.CompanyName.StartsWith("ИП "))
            {
                return $@"      
	                <MessageParticipant xsi:type=""MessageIndividualEntrepreneurWithGuid"">
		                <Type>IndividualEntrepreneur</Type>
		                <Fio>{XmlText(Contract.Company.CompanyName.Replace("ИП ", "").Trim())}</Fio>
		                <Ogrnip>{XmlText(Contract.Company.OGRN)}</Ogrnip>
		                <Inn>{XmlText(Contract.Company.INN)}</Inn>
		                <Guid>{XmlText(guid)}</Guid>
	                </MessageParticipant>
                ";
            }
            else
            {
                return $@"
	                <MessageParticipant xsi:type=""MessageCompanyWithGuid"">
		                <Type>Company</Type>
		                <FullName>{XmlText(Contract.Company.CompanyShortName)}</FullName>
		                <Inn>{XmlText(Contract.Company.INN)}</Inn>
		                <Ogrn>{XmlText(Contract.Company.OGRN)}</Ogrn>
		                <Guid>{XmlText(guid)}</Guid>
	                </MessageParticipant>
                ";
            }
        }

        #endregion

        #region Файл выгрузки ФинМониторинга

        /// <summary>
        /// Файл выгрузки ФинМониторинга 1.1
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> FinMonitoring_1_1()
        {
            var possibleTags = new[]
            {
                "%договор.сумма_займа%",
                "%договор.клиент%",
            };

            var tags = FindTagsInText(possibleTags);

            // The loan sum is formatted by FormatSumm and then stripped of spaces, so any
            // group-separator spaces the formatter adds do not reach the XML.
            if (tags.ContainsKey("%договор.сумма_займа%"))
                tags["%договор.сумма_займа%"] = Contract.OriginalContractSumSt.FormatSumm().Replace(" ", "");

            // The 1.1 client block requires a person client; a person without a full passport
            // yields an empty block (see ClientToFinmonitoring_1_1).
            if (tags.ContainsKey("%договор.клиент%"))
                tags["%договор.клиент%"] = this.ClientToFinmonitoring_1_1();

            return tags;
        }

        /// <summary>
        /// Файл выгрузки ФинМониторинга 1.2
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> FinMonitoring_1_2()
        {
            var possibleTags = new[]
            {
                "%договор.сумма_займа%",
                "%договор.клиент%",
            };

            var tags = this.FindTagsInText(possibleTags);

            if (tags.ContainsKey("%договор.сумма_займа%"))
                tags["%договор.сумма_займа%"] = Contract.OriginalContractSumSt.FormatSumm().Replace(" ", "");

            // With renderHeader false only the client's own details come back: no
            // <ИдентификацияФЛ> line, no <УчастникОп> wrapper and, for a company client, no signer
            // participant block.
            if (tags.ContainsKey("%договор.клиент%"))
                tags["%договор.клиент%"] = this.ClientToFinmonitoring_1_2(renderHeader: false);

            return tags;
        }

        /// <summary>
        /// Файл выгрузки ФинМониторинга 1.4
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> FinMonitoring_1_4()
        {
            var possibleTags = new[]
            {
                "%договор.сумма_займа%",
                "%договор.клиент%",
            };

            var tags = this.FindTagsInText(possibleTags);

            if (tags.ContainsKey("%договор.сумма_займа%"))
                tags["%договор.сумма_займа%"] = Contract.OriginalContractSumSt.FormatSumm().Replace(" ", "");

            if (tags.ContainsKey("%договор.клиент%"))
                tags["%договор.клиент%"] = this.ClientToFinmonitoring_1_4();

            return tags;
        }

        /// <summary>
        /// Файл выгрузки ФинМониторинга 2.0
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> FinMonitoring_2_0()
        {
            var possibleTags = new[]
            {
                "%договор.сумма_займа%",
                "%договор.код_операции_от_суммы%",
                "%договор.клиент.формат_1%",
                "%договор.клиент.формат_2%",
                "%договор.клиент.формат_3%"
            };

            var tags = this.FindTagsInText(possibleTags);

            // Format 2.0 appends a fixed ".00" to the space-stripped sum.
            if (tags.ContainsKey("%договор.сумма_займа%"))
                tags["%договор.сумма_займа%"] = Contract.OriginalContractSumSt.FormatSumm().Replace(" ", "") + ".00";
            // The operation code depends only on the original sum: exactly 1000000 gives 6201, and
            // any larger amount gives 5009.
            if (tags.ContainsKey("%договор.код_операции_от_суммы%"))
                tags["%договор.код_операции_от_суммы%"] = (Contract.OriginalContractSumSt > 1000000) ? "5009" : "6201";

            // The three client variants differ in what they drop. Format 1 is complete, format 2
            // leaves out the birthplace block, and format 3 also leaves out the phone and the
            // postal index of the registration address.
            if (tags.ContainsKey("%договор.клиент.формат_1%"))
                tags["%договор.клиент.формат_1%"] = this.ClientToFinmonitoring_1_2();
            if (tags.ContainsKey("%договор.клиент.формат_2%"))
                tags["%договор.клиент.формат_2%"] = this.ClientToFinmonitoring_1_2(skipBirthPlace: true);
            if (tags.ContainsKey("%договор.клиент.формат_3%"))
                tags["%договор.клиент.формат_3%"] = this.ClientToFinmonitoring_1_2(skipBirthPlace: true, skipPhone: true, skipIndexInAddress: true);


            // User tags are merged only here and in the two pledge-registry formats. In every
            // other format %пользователь...% tags stay in the output as written.
            var user = UserTags();
            tags = tags.Concat(user).ToDictionary(x => x.Key, x => x.Value);
            return tags;

        }

        #endregion

        #region Файл выгрузки Реестра Залогов

        /// <summary>
        /// Файл выгрузки Реестра Залогов
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> ReestrZalogovReg()
        {
            var possibleTags = new[]
            {
                "%договор.залог.авто.птс.номер_кузова_или_шасси%",
                "%договор.клиент%",
            };

            var tags = this.FindTagsInText(possibleTags);

            if (tags.ContainsKey("%договор.залог.авто.птс.номер_кузова_или_шасси%"))
            {
                // The identifier prefers the PTS body number and falls back to the chassis number
                // when that is null or empty. A non-auto collateral or a missing PTS gives an
                // empty value.
                string vin = "";
                var collateralItem = Contract.GetMainCollateral();
                var auto = collateralItem as CollateralAuto;
                if (auto != null) {
                    vin = auto.ConcreteData?.Pts?.BodyNumber ?? "";

                    if (string.IsNullOrEmpty(vin))
                        vin = auto.ConcreteData?.Pts?.ChassisNumber ?? "";
                }
                tags["%договор.залог.авто.птс.номер_кузова_или_шасси%"] = XmlText(vin);
            }

            // The pledgor block describes the owner returned by GetOwner, or the contract client
            // when there is none.
            if (tags.ContainsKey("%договор.клиент%"))
                tags["%договор.клиент%"] = ClientToReestZalogov();

            var user = UserTags();
            tags = tags.Concat(user).ToDictionary(x => x.Key, x => x.Value);
            return tags;
        }

        /// <summary>
        /// Файл выгрузки Реестра Залогов
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> ReestrZalogovUnReg()
        {
            var possibleTags = new[]
            {
                "%договор.номер_имущества_в_реестре_залогов%"
            };

            var tags = this.FindTagsInText(possibleTags);

            // The deregistration export needs only the pledge-registry id stored on the contract,
            // plus the user tags.
            if (tags.ContainsKey("%договор.номер_имущества_в_реестре_залогов%"))
                tags["%договор.номер_имущества_в_реестре_залогов%"] = XmlText(Contract.ReestZalogovExternalId);

            var user = UserTags();
            tags = tags.Concat(user).ToDictionary(x => x.Key, x => x.Value);
            return tags;
        }

        #endregion

        #region Клиенты

        private string ClientToFedresurs()
        {
            {
                // Only Person and Company statuses produce a <Lessees> fragment. Any other status
                // returns an empty string, so the tag disappears from the output. Names and INN
                // are escaped; UniqueId is inserted as is.
                switch (Contract.Client.ClientLegalStatus)
                {
                    case ClientLegalStatusTypes.Person:
                        return $@"
                        <Lessees>
                            <MessageParticipant xsi:type=""MessagePersonWithGuid"" >
                                <Type>Person</Type>
                                <Fio>{XmlText(Contract.Client.DisplayName)}</Fio>
                                <Inn>{XmlText(Contract.Client.INN)}</Inn>
                                <Guid>{Contract.Client.UniqueId.ToString()}</Guid>
                            </MessageParticipant>
                        </Lessees>
                        ";
                    case ClientLegalStatusTypes.Company:
                        // The company form adds the client's OGRN and writes the display name as
                        // FullName.
                        return $@"
                        <Lessees>
                            <MessageParticipant xsi:type=""MessageCompanyWithGuid"" >
                                <Type>Company</Type>
                                <FullName>{XmlText(Contract.Client.DisplayName)}</FullName>
                                <Inn>{XmlText(Contract.Client.INN)}</Inn>
                                <Ogrn>{XmlText(Contract.Client.CompanyOgrn)}</Ogrn>
                                <Guid>{Contract.Client.UniqueId.ToString()}</Guid>
                            </MessageParticipant>
                        </Lessees>
                        ";
                    default:
                        break;
                }

                return "";
            }
        }

        private string ClientToReestZalogov()
        {
            {
                // GetOwner takes precedence, so the pledgor can differ from the borrower; a null
                // owner falls back to the contract client.
                var owner = Contract.GetOwner() ?? Contract.Client;
                string clientBlock = "";

                // Only a person owner produces a pledgor block; for other statuses the method
                // returns an empty string.
                if (owner.ClientLegalStatus == ClientLegalStatusTypes.Person || owner.ClientLegalStatus == ClientLegalStatusTypes.Person)
                {
                    string passportBlock = "";
                    // The passport element is added only for PassportType.Rf, with series and
                    // number joined by one space. Other document types omit it, but the rest of
                    // the block is still built.
                    if (owner.PassportType == PassportType.Rf)
                    {
                        passportBlock = $@"
                        <PersonDocument>
                            <Code>21</Code>
                            <Name>Паспорт гражданина Российской Федерации</Name>
                            <SeriesNumber>{XmlText(owner.Passpost.Series)} {XmlText(owner.Passpost.Number)}</SeriesNumber>
                        </PersonDocument>
						";
                    }

                    // Name parts, birth date, registration address from MainPassport and e-mail
                    // are all written unconditionally, so empty values give empty elements rather
                    // than missing ones.
                    clientBlock = $@"
                    <Pledgors>
	                    <Pledgor>
		                    <PrivatePerson>
			                    <Name>
				                    <Last>{XmlText(owner.FIO.LastName)}</Last>
				                    <First>{XmlText(owner.FIO.FirstName)}</First>
				                    <Middle>{XmlText(owner.FIO.MiddleName)}</Middle>
			                    </Name>
			                    <BirthDate>{owner.Birthday.ToString("yyyy-MM-dd")}</BirthDate>
                                {passportBlock}
			                    <PersonAddress>
				                    <AddressRF registration=""true"">
					                    <RegionCode>{XmlText(owner.MainPassport.RegisterAddress.RegionId)}</RegionCode>
					                    <Region>{XmlText(owner.MainPassport.RegisterAddress.region)}</Region>
					                    <City>{XmlText(owner.MainPassport.RegisterAddress.City)}</City>
					                    <Street>{XmlText(owner.MainPassport.RegisterAddress.street)}</Street>
					                    <House>{XmlText(owner.MainPassport.RegisterAddress.house)}</House>
					                    <Apartment>{XmlText(owner.MainPassport.RegisterAddress.flat)}</Apartment>
				                    </AddressRF>
			                    </PersonAddress>
                                <Email>{XmlText(owner.Email)}</Email>
		                    </PrivatePerson>
	                    </Pledgor>
                    </Pledgors>
					";
                }

                return clientBlock;
            }
        }

        /// <param name="signer">Подписант клиента-компании, выводимый вместо клиента договора</param>
        private string ClientToFinmonitoring_1_2(bool skipBirthPlace = false, bool renderHeader = true, bool skipPhone = false, bool skipIndexInAddress = false, ClientInfo signer = null)
        {
            // The method has two roles. For the contract client it builds the participant entry;
            // called recursively with signer, it builds the signer's person details.
            // dogovorClientBlock gathers the client's data, companyBlock an extra participant for
            // a company's signer, and uchType the participant type in the header.
            string companyBlock = "";
            string dogovorClientBlock = "";
            string uchType = "";
            // When signer is given, every person field below is read from it rather than from the
            // contract client.
            var client = signer ?? Contract.Client;

            if (client.LegalClientType == ClientLegalStatusTypes.Person)
            {
                // A person gets participant type "2" and a company "1"; any other status leaves
                // the type empty in the header.
                uchType = "2";

                // Without a main passport the person branch adds nothing, and the header, if
                // rendered, wraps an empty client body.
                if (client.MainPassport != null)
                {
                    var pass = client.MainPassport;
                    // A missing RegionId in the registration address aborts the whole export
                    // instead of producing an incomplete address.
                    if (string.IsNullOrEmpty(pass.RegisterAddress?.RegionId)) throw new Exception("адрес регистрации физического лица распознан некорректно");

                    var birthPlace = "";
                    // The birthplace text is optional and ends up only inside the full-passport
                    // birthplace block.
                    if (!string.IsNullOrEmpty(pass.Birthplace))
                        birthPlace = $@"<Пункт>{XmlText(pass.Birthplace)}</Пункт>";

                    string birthPlaceBlock = "";
                    string documentBlock = "";
                    // The document class sets the document code. A full passport gives 21 with
                    // series, issuing code and the birthplace block; a residence document gives 33
                    // with its single series and number; a foreign passport gives 31 with number
                    // only. Other document types produce no document element.
                    if (client.MainPassport is PassportFull passport)
                    {
                        birthPlaceBlock = $@"
                            <МестоРожд>
                                <КодОКСМ>{XmlText(passport.BirthplaceOKCMCode)}</КодОКСМ>
                                <КодСубъектаПоОКАТО>{XmlText(passport.BirthplaceOKATOCode)}</КодСубъектаПоОКАТО>
                                <Район />
                                {birthPlace}
                                <МестоРождТекст />
                            </МестоРожд>
						";
                        documentBlock = $@"
                            <СведДокУдЛичн>
                                <ВидДокКод>21</ВидДокКод>
                                <СерияДок>{XmlText(passport.Series)}</СерияДок>
                                <НомДок>{XmlText(passport.Number)}</НомДок>
                                <ДатВыдачиДок>{passport.IssuedDate.ToString(@"dd'/'MM'/'yyyy")}</ДатВыдачиДок>
                                <КемВыданДок>{XmlText(passport.IssuedPlace)}</КемВыданДок>
                                <КодПодр>{XmlText(passport.IssuedPlaceNo)}</КодПодр>
                            </СведДокУдЛичн>
						    ";
                    }
                    else if (client.MainPassport is PassportResidence)
                    {
                        var residence = (PassportResidence)client.MainPassport;
                        documentBlock = $@"
                            <СведДокУдЛичн>
                                <ВидДокКод>33</ВидДокКод>
                                <СерияДок>{XmlText(residence.SingleSeries)}</СерияДок>
                                <НомДок>{XmlText(residence.SingleNumber)}</НомДок>
                                <ДатВыдачиДок>{residence.RegistryDate.ToString(@"dd'/'MM'/'yyyy")}</ДатВыдачиДок>
                                <КемВыданДок>{XmlText(residence.IssuedPlace)}</КемВыданДок>
                            </СведДокУдЛичн>
                            ";
                    }
                    else if (client.MainPassport is PassportForegin)
                    {
                        var foregin = (PassportForegin)client.MainPassport;
                        documentBlock = $@"
                            <СведДокУдЛичн>
                                <ВидДокКод>31</ВидДокКод>
                                <НомДок>{XmlText(foregin.Number)}</НомДок>
                                <ДатВыдачиДок>{foregin.RegistryDate.ToString(@"dd'/'MM'/'yyyy")}</ДатВыдачиДок>
                                <КемВыданДок>{XmlText(foregin.IssuedPlace)}</КемВыданДок>
                            </СведДокУдЛичн>
                            ";
                    }

                    // skipBirthPlace is applied after the blocks are built, so it removes only the
                    // birthplace block; the document element stays.
                    if (skipBirthPlace) birthPlaceBlock = "";

                    // Address parts are written only when non-empty, so an absent district,
                    // locality, street, house, building or flat leaves its element out instead of
                    // emitting it empty.
                    string area = "";
                    if (!string.IsNullOrEmpty(pass.RegisterAddress.AreaWithType)) area = $@"<Район>{XmlText(pass.RegisterAddress.AreaWithType)}</Район>";
                    string city = "";
                    if (!string.IsNullOrEmpty(pass.RegisterAddress.CityWithType)) city = $@"<Пункт>{XmlText(pass.RegisterAddress.CityWithType)}</Пункт>";
                    string street = "";
                    if (!string.IsNullOrEmpty(pass.RegisterAddress.StreetWithType)) street = $@"<Улица>{XmlText(pass.RegisterAddress.StreetWithType)}</Улица>";
                    string house = "";
                    if (!string.IsNullOrEmpty(pass.RegisterAddress.house)) house = $@"<Дом>{XmlText(pass.RegisterAddress.house)}</Дом>";
                    string block = "";
                    if (!string.IsNullOrEmpty(pass.RegisterAddress.block)) block = $@"<Корп>{XmlText(pass.RegisterAddress.block)}</Корп>";
                    string flat = "";
                    if (!string.IsNullOrEmpty(pass.RegisterAddress.flat)) flat = $@"<Оф>{XmlText(pass.RegisterAddress.flat)}</Оф>";

                    var middleNameBlock = "";
                    if (!string.IsNullOrEmpty(client.FIO?.MiddleName))
                        middleNameBlock = $@"<Отч>{XmlText(client.FIO?.MiddleName)}</Отч>";

                    var innBlock = "";
                    if (!string.IsNullOrEmpty(client.INN))
                        innBlock = $@"<ИННФЛИП>{XmlText(client.INN)}</ИННФЛИП>";

                    // Unlike the other optional parts, the phone element is emitted even when no
                    // phone is known, holding an empty value, unless skipPhone removes it. The
                    // value is the first phone's ClearingPhone.
                    var phoneBlock = $@"<ТелефонНомер>{XmlText(client.Phones?.FirstPhone?.ClearingPhone)}</ТелефонНомер>";
                    if (skipPhone)
                        phoneBlock = "";

                    var indexInAdressBlock = $@"<Индекс>{XmlText(pass.RegisterAddress.postal_code)}</Индекс>";
                    if (skipIndexInAddress)
                        indexInAdressBlock = "";

                    // In header mode the identification flag comes first, and the += below appends
                    // the person details after it.
                    if (renderHeader)
                        dogovorClientBlock = "<ИдентификацияФЛ>1</ИдентификацияФЛ>";

                    dogovorClientBlock += $@"
                    <СведФЛИП>
                        <ФИОФЛИП>
                            <Фам>{XmlText(client.FIO?.LastName)}</Фам>
                            <Имя>{XmlText(client.FIO?.FirstName)}</Имя>
                            {middleNameBlock}
                        </ФИОФЛИП>
                        {innBlock}
                        {phoneBlock}
                        <ДокУдЛичн>1</ДокУдЛичн>
                        {documentBlock}
                        <ДатаРождения>{client.Birthday.ToString(@"dd'/'MM'/'yyyy")}</ДатаРождения>
                        {birthPlaceBlock}
                        <КодОКСМ>643</КодОКСМ>
                        <ПризнакПубЛицо>0</ПризнакПубЛицо>
                        <АдрРег>
                            {indexInAdressBlock}
                            <КодОКСМ>643</КодОКСМ>
                            <КодСубъектаПоОКАТО>{XmlText(pass.RegisterAddress.OKATOCode)}</КодСубъектаПоОКАТО>
                            {area}
                            {city}
                            {street}
                            {house}
                            {block}
                            {flat}
                        </АдрРег>
                    </СведФЛИП>
					";
                }
            }
            else if (client.LegalClientType == ClientLegalStatusTypes.Company)
            {
                uchType = "1";
                // The company block reads the contract client directly, not client, so the signer
                // argument has no effect here.
                dogovorClientBlock = $@"
                    <СведЮЛ>
                        <НаимЮЛ>{XmlText(Contract.Client.DisplayName)}</НаимЮЛ>
                        <ПризнакФлЮЛ>0</ПризнакФлЮЛ>
                        <ИННЮЛ>{XmlText(Contract.Client.INN)}</ИННЮЛ>
                        <КППЮЛ>{XmlText(Contract.Client.CompanyKpp)}</КППЮЛ>
                        <ОГРНЮЛ>{XmlText(Contract.Client.CompanyOgrn)}</ОГРНЮЛ>
                    </СведЮЛ>
                    <ПризнакИдентификацияЮЛ>0</ПризнакИдентификацияЮЛ>
                    ";

                // A signer is looked up only when the client has sign info. The first entry whose
                // lower-cased position contains "директор" wins, otherwise the first entry.
                var signers = Contract.Client.GetSignInfoValues();
                if (signers != null && signers.Count > 0)
                {
                    ContractSignInfo signInfo = null;
                    signInfo = signers.FirstOrDefault(x => x.SignerPosition.ToLower().Contains("директор"));
                    if (signInfo == null)
                        signInfo = signers[0];

                    var clientId = signInfo.ClientId;
                    // If that signer has no positive ClientId, the first contact person with a
                    // positive ClientCode whose type contains "директор" is used. If none
                    // qualifies, no signer block is added.
                    if (clientId <= 0)
                    {
                        var contactPerson =
                            Contract.Client.ContactPersons?.List?.FirstOrDefault(
                                x => x.ClientCode > 0 && x.Type.ToLower().Contains("директор"));
                        if (contactPerson != null)
                            clientId = contactPerson.ClientCode;
                    }

                    if (clientId > 0)
                    {
                        // The signer is loaded by id and rendered only if it is a person, by
                        // recursing with signer set and renderHeader false. The recursive call
                        // takes only the person branch, so it goes one level deep.
                        var signerClient = new ClientItemsFactory().GetById(clientId);
                        if (signerClient != null)
                        {
                            if (signerClient.LegalClientType == ClientLegalStatusTypes.Person)
                            {
                                string signerBlock = this.ClientToFinmonitoring_1_2(skipBirthPlace: true, renderHeader: false, signer: signerClient);
                                // The signer becomes a second participant, placed after the
                                // client's participant element in header mode.
                                companyBlock = $@"
                                <УчастникОп>
                                    <СтатусУчастника>4</СтатусУчастника>
                                    <КодУчастника>63</КодУчастника>
                                    <ТипУчастника>2</ТипУчастника>
                                    <ПризнУчастника>1</ПризнУчастника>
                                    <ПризнКлиент>0</ПризнКлиент>
                                    {signerBlock}
                                </УчастникОп>
                                ";
                            }
                        }
                    }
                }
            }
            else if (Contract.Client.LegalClientType == ClientLegalStatusTypes.Person)
            {
                throw new Exception("формирование для индивидуального предпринимателя временно не поддерживается");
            }

            // In header mode the client data is wrapped in a participant element with fixed status
            // 2, code 15 and the computed type, followed by the signer block. Without the header,
            // companyBlock is discarded.
            if (renderHeader)
            {
                dogovorClientBlock = $@"
                    <УчастникОп>
                        <СтатусУчастника>2</СтатусУчастника>
                        <КодУчастника>15</КодУчастника>
                        <ТипУчастника>{uchType}</ТипУчастника>
                        <ПризнУчастника>1</ПризнУчастника>
                        <ПризнКлиент>1</ПризнКлиент>
                        {dogovorClientBlock}
                    </УчастникОп>
                    {companyBlock}
                    ";
            }

            return dogovorClientBlock;
        }

        private string ClientToFinmonitoring_1_1()
        {
            string dogovorClientBlock = "";

            // Version 1.1 rejects non-person clients outright. A person without a main passport,
            // or with one that is not a full passport, gets an empty string rather than an error.
            if (Contract.Client.LegalClientType != ClientLegalStatusTypes.Person)
                throw new Exception("выгрузка возможна только для физического лица");

            if (Contract.Client.MainPassport != null)
            {
                if (Contract.Client.MainPassport is PassportFull passport)
                {
                    if (string.IsNullOrEmpty(passport.RegisterAddress?.RegionId)) throw new Exception("адрес регистрации физического лица распознан некорректно");

                    // Every element is emitted even when empty, and the INN element is always
                    // blank. The stay address reads LeavingPlaceValue through null-conditionals,
                    // so a missing stay address gives empty fields rather than an exception.
                    dogovorClientBlock = $@"
                    <СведФЛИП>
	                    <ФИОФЛИП>
		                    <Фам>{XmlText(Contract.Client.FIO?.LastName)}</Фам>
		                    <Имя>{XmlText(Contract.Client.FIO?.FirstName)}</Имя>
		                    <Отч>{XmlText(Contract.Client.FIO?.MiddleName)}</Отч>
	                    </ФИОФЛИП>
	                    <ИННФЛИП></ИННФЛИП>
	                    <СведДокУдЛичн>
		                    <ВидДокКод>21</ВидДокКод>
		                    <СерияДок>{XmlText(passport.Series)}</СерияДок>
		                    <НомДок>{XmlText(passport.Number)}</НомДок>
		                    <ДатВыдачиДок>{passport.IssuedDate.ToString(@"dd'/'MM'/'yyyy")}</ДатВыдачиДок>
		                    <КемВыданДок>{XmlText(passport.IssuedPlace)}</КемВыданДок>
		                    <КодПодр>{XmlText(passport.IssuedPlaceNo)}</КодПодр>
	                    </СведДокУдЛичн>
	                    <ДатаРождения>{Contract.Client.Birthday.ToString(@"dd'/'MM'/'yyyy")}</ДатаРождения>
	                    <МестоРожд>
		                    <КодОКСМ>{XmlText(passport.BirthplaceOKCMCode)}</КодОКСМ>
		                    <КодСубъектаПоОКАТО>{XmlText(passport.BirthplaceOKATOCode)}</КодСубъектаПоОКАТО>
		                    <Район></Район>
		                    <Пункт>{XmlText(passport.Birthplace)}</Пункт>
	                    </МестоРожд>
	                    <КодОКСМ>643</КодОКСМ>
	                    <ПризнакПубЛицо>0</ПризнакПубЛицо>
	                    <АдрРег>
		                    <КодОКСМ>643</КодОКСМ>
		                    <КодСубъектаПоОКАТО>{XmlText(passport.RegisterAddress.OKATOCode)}</КодСубъектаПоОКАТО>
		                    <Район>{XmlText(passport.RegisterAddress.AreaWithType)}</Район>
		                    <Пункт>{XmlText(passport.RegisterAddress.CityWithType)}</Пункт>
		                    <Улица>{XmlText(passport.RegisterAddress.StreetWithType)}</Улица>
		                    <Дом>{(!string.IsNullOrEmpty(passport.RegisterAddress.house) ? XmlText(passport.RegisterAddress.house) : "")}</Дом>
		                    <Корп>{(!string.IsNullOrEmpty(passport.RegisterAddress.block) ? XmlText(passport.RegisterAddress.block) : "")}</Корп>
		                    <Оф>{(!string.IsNullOrEmpty(passport.RegisterAddress.flat) ? XmlText(passport.RegisterAddress.flat) : "")}</Оф>
	                    </АдрРег>
	                    <АдрПреб>
		                    <КодОКСМ>643</КодОКСМ>
		                    <КодСубъектаПоОКАТО>{XmlText(Contract.Client.LeavingPlaceValue?.OKATOCode)}</КодСубъектаПоОКАТО>
		                    <Район>{XmlText(Contract.Client.LeavingPlaceValue?.AreaWithType)}</Район>
		                    <Пункт>{XmlText(Contract.Client.LeavingPlaceValue?.CityWithType)}</Пункт>
		                    <Улица>{XmlText(Contract.Client.LeavingPlaceValue?.StreetWithType)}</Улица>
		                    <Дом>{(!string.IsNullOrEmpty(Contract.Client.LeavingPlaceValue?.house) ? XmlText(Contract.Client.LeavingPlaceValue?.house) : "")}</Дом>
		                    <Корп>{(!string.IsNullOrEmpty(Contract.Client.LeavingPlaceValue?.block) ? XmlText(Contract.Client.LeavingPlaceValue?.block) : "")}</Корп>
		                    <Оф>{(!string.IsNullOrEmpty(Contract.Client.LeavingPlaceValue?.flat) ? XmlText(Contract.Client.LeavingPlaceValue?.flat) : "")}</Оф>
	                    </АдрПреб>
                    </СведФЛИП>
					";
                }
            }

            return dogovorClientBlock;
        }

        private string ClientToFinmonitoring_1_4()
        {
            string dogovorClientBlock = "";

            // Version 1.4 also requires a person, but additionally throws when the main passport
            // is missing or is not a full passport.
            if (Contract.Client.LegalClientType != ClientLegalStatusTypes.Person)
                throw new Exception("выгрузка возможна только для физического лица");

            if (Contract.Client.MainPassport != null)
            {
                if (Contract.Client.MainPassport is PassportFull passport)
                {
                    if (string.IsNullOrEmpty(passport.RegisterAddress?.RegionId)) throw new Exception("адрес регистрации физического лица распознан некорректно");

                    // Compared with 1.1, this block adds the document name, country names and the
                    // postal index, leaves the birthplace codes empty and has no stay address.
                    dogovorClientBlock = $@"
                    <СведФЛИП>
	                    <ФИОФЛИП>
		                    <Фам>{XmlText(Contract.Client.FIO?.LastName)}</Фам>
		                    <Имя>{XmlText(Contract.Client.FIO?.FirstName)}</Имя>
		                    <Отч>{XmlText(Contract.Client.FIO?.MiddleName)}</Отч>
	                    </ФИОФЛИП>
	                    <ИННФЛИП/>
	                    <ДокУдЛичн>1</ДокУдЛичн>
	                    <СведДокУдЛичн>
		                    <ВидДокКод>21</ВидДокКод>
		                    <ВидДокНаименование>ПАСПОРТ ГРАЖДАНИНА РОССИЙСКОЙ ФЕДЕРАЦИИ</ВидДокНаименование>
		                    <СерияДок>{XmlText(passport.Series)}</СерияДок>
		                    <НомДок>{XmlText(passport.Number)}</НомДок>
		                    <ДатВыдачиДок>{passport.IssuedDate.ToString(@"dd'/'MM'/'yyyy")}</ДатВыдачиДок>
		                    <КемВыданДок>{XmlText(passport.IssuedPlace)}</КемВыданДок>
		                    <КодПодр>{XmlText(passport.IssuedPlaceNo)}</КодПодр>
	                    </СведДокУдЛичн>
	                    <ДатаРождения>{Contract.Client.Birthday.ToString(@"dd'/'MM'/'yyyy")}</ДатаРождения>
	                    <МестоРожд>
		                    <КодОКСМ></КодОКСМ>
		                    <СтранаНаименование>РОССИЙСКАЯ ФЕДЕРАЦИЯ</СтранаНаименование>
		                    <КодСубъектаПоОКАТО></КодСубъектаПоОКАТО>
		                    <Район/>
		                    <Пункт>{XmlText(passport.Birthplace)}</Пункт>
	                    </МестоРожд>
	                    <КодОКСМ>643</КодОКСМ>
	                    <СтранаНаименование>РОССИЙСКАЯ ФЕДЕРАЦИЯ</СтранаНаименование>
	                    <ПризнакПубЛицо>0</ПризнакПубЛицо>
	                    <АдрРег>
		                    <Индекс>{XmlText(passport.RegisterAddress.postal_code)}</Индекс>
		                    <КодОКСМ>643</КодОКСМ>
		                    <СтранаНаименование>РОССИЙСКАЯ ФЕДЕРАЦИЯ</СтранаНаименование>
		                    <КодСубъектаПоОКАТО>{XmlText(passport.RegisterAddress.OKATOCode)}</КодСубъектаПоОКАТО>
		                    <Район>{XmlText(passport.RegisterAddress.AreaWithType)}</Район>
		                    <Пункт>{XmlText(passport.RegisterAddress.CityWithType)}</Пункт>
		                    <Улица>{XmlText(passport.RegisterAddress.StreetWithType)}</Улица>
		                    <Дом>{(!string.IsNullOrEmpty(passport.RegisterAddress.house) ? XmlText(passport.RegisterAddress.house) : "")}</Дом>
		                    <Корп>{(!string.IsNullOrEmpty(passport.RegisterAddress.block) ? XmlText(passport.RegisterAddress.block) : "")}</Корп>
		                    <Оф>{(!string.IsNullOrEmpty(passport.RegisterAddress.flat) ? XmlText(passport.RegisterAddress.flat) : "")}</Оф>
	                    </АдрРег>
                    </СведФЛИП>
					";
                }
                else
                {
                    throw new Exception("выгрузка возможна только для типа документа: Пасспорт РФ");
                }
            }
            else
            {
                throw new Exception("выгрузка возможна только для типа документа: Пасспорт РФ");
            }

            return dogovorClientBlock;
        }

        /// <summary>
        /// This public helper is not tied to any template tag: it takes any client and returns a
        /// complete XML document with a &lt;Persons&gt; root. A non-person client yields the
        /// declaration and an empty &lt;Persons&gt; element.
        /// </summary>
        public string ClientToFedresursPersonBlock(ClientInfo client)
        {
            string fedResursPersonBlock = "";
            if (client.ClientLegalStatus == ClientLegalStatusTypes.Person)
            {
                // Spaces and dashes are removed from SNILS. If the result is empty or there is no
                // SNILS, the element is left out altogether.
                var snils = client.Snils?.Replace(" ", "").Replace("-", "");
                snils = string.IsNullOrEmpty(snils) ? "" : $@"<Snils>{XmlText(snils)}</Snils>";
                // Citizenship is always written as true. The Latin name transliterates
                // DisplayName, the region code comes from AddressValue and the birthplace from
                // MainPassport.
                fedResursPersonBlock = $@"
                    <Person>
                        <IsRfCitizen>true</IsRfCitizen>
                        <FirstName>{XmlText(client.FIO.FirstName)}</FirstName>
                        <LastName>{XmlText(client.FIO.LastName)}</LastName>
                        <MiddleName>{XmlText(client.FIO.MiddleName)}</MiddleName>
                        <LatinName>{XmlText(Morfology.Translit(client.DisplayName))}</LatinName>
                        <DateOfBirth>{client.Birthday.ToString("yyyy-MM-dd")}</DateOfBirth>
                        <RegionCode>{XmlText(client.AddressValue.RegionId)}</RegionCode>
                        <Inn>{XmlText(client.INN)}</Inn>
                        {snils}
                        <PlaceOfBirth>{XmlText(client.MainPassport.Birthplace)}</PlaceOfBirth>
                    </Person>
					";
            }

            fedResursPersonBlock = $@"<?xml version=""1.0"" encoding=""utf-8"" ?>
                <Persons>
                    {fedResursPersonBlock}
                </Persons>
                ";

            return fedResursPersonBlock;
        }

        #endregion

        #region Пользовательские табы

        /// <summary>
        /// Табы пользователя, который делает выгрузку (пустые, если пользователь не передан)
        /// </summary>
        private Dictionary<string, string> UserTags()
        {
            var possibleTags = new[]
            {
                "%пользователь.фамилия%",
                "%пользователь.имя%",
                "%пользователь.логин%"
            };

            // Values come from the User set by Render. With no user, XmlText(null) gives empty
            // strings, so the tags are still replaced, just with nothing.
            var tags = FindTagsInText(possibleTags);

            if (tags.ContainsKey("%пользователь.фамилия%"))
                tags["%пользователь.фамилия%"] = XmlText(User?.LastName);
            if (tags.ContainsKey("%пользователь.имя%"))
                tags["%пользователь.имя%"] = XmlText(User?.FistName);
            if (tags.ContainsKey("%пользователь.логин%"))
                tags["%пользователь.логин%"] = XmlText(User?.Login);

            return tags;
        }

        /// <summary>
        /// Пользовательские табы
        /// </summary>
        private void ReplaceCustomUserTags()
        {
            // Находим наш блок
            var startIndx = TemplateText.IndexOf("<UserTags>");
            // A missing opening or closing tag means there are no user tags, and TemplateText is
            // left as is. Only the first <UserTags> block is processed.
            if (startIndx == -1) return;
            var endIndx = TemplateText.IndexOf("</UserTags>", startIndx);
            if (endIndx == -1) return;
            // blockValue spans from the opening tag through the end of the closing tag. With the
            // opening at index 10 and the closing at 50, the length is 50 + 11 - 10 = 51, 11 being
            // the length of </UserTags>.
            var blockValue = TemplateText.Substring(startIndx, endIndx + "</UserTags>".Length - startIndx);
            // The block is cut out of TemplateText before parsing, so its markup never reaches the
            // output; the second Substring keeps everything after the closing tag.
            TemplateText = TemplateText.Substring(0, startIndx) + TemplateText.Substring(endIndx + "</UserTags>".Length, TemplateText.Length - (endIndx + "</UserTags>".Length));

            var doc = new XmlDocument();
            // The block must be well-formed XML on its own; otherwise LoadXml throws and the
            // export fails.
            doc.LoadXml(blockValue);
            // Each UserTag node becomes an entry, and entries with the same Name are grouped,
            // keeping document order within each group.
            var usertags = doc.SelectNodes("/UserTags/UserTag")
                .Cast<XmlNode>()
                .Select(UserTag.Create)
                .GroupBy(x => x.Name)
                .ToList();

            var tags = new Dictionary<string, string>();

            foreach (var fields in usertags)
            {
                string value = null;
                // Only groups whose first entry has a Sum take part. For a group without one,
                // value stays null and no %Name% entry is added, so that text remains in the
                // template.
                if (fields.FirstOrDefault().Sum != null)
                {
                    value = "";
                    foreach (var userTag in fields)
                    {
                        // Entries are tried in document order, and the first whose sum is not -1
                        // and is at least the contract's original sum wins. With entries at 50000
                        // and 200000 and a sum of 120000, the second entry's text is used. If none
                        // fits, the tag is replaced with an empty string.
                        var sum = userTag.Sum.GetDecimal();
                        if (sum != -1 && Contract.OriginalContractSumSt <= sum)
                        {
                            value = userTag.Text;
                            break;
                        }
                    }
                }

                if (value != null)
                {
                    // The key wraps the group name in percent signs to match the built-in tag
                    // syntax. Group names are distinct after GroupBy, so Add does not collide.
                    tags.Add("%" + fields.Key + "%", value);
                }
            }

            // This method does not pass the values through XmlText; each entry's Text goes into
            // the template as it comes from UserTag.
            TemplateText = ReplaceTags(TemplateText, tags);
        }

        #endregion

    }
}
