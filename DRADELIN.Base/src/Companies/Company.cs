/*
 * Holds one company's requisites, integration credentials and calculation settings, and stores
 * them as an XML string in the Description of an underlying item. Signers and allowed roles are
 * kept apart from that XML, in the item properties textValue1 and strValue1. The constructors fill
 * the fields through LoadXml, from an item, from an item looked up by id, or from raw XML. GetXml
 * writes the fields back, and Update stores that XML and the serialized signers before calling the
 * base update. Every tag written by GetXml has a matching case in LoadXml, so the two must always
 * change together. Equality and hashing compare the normalized XML, and IsValid reports whether
 * the last LoadXml read the whole document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Money;
using DRADELIN.Base.Utils;
using DRADELIN.Services.PaymentServices.Acquirinq;

namespace DRADELIN.Base.Companies
{
	/// <summary>
	/// Extends CoreValues and relies on inherited members (_item, ItemID, SetProperty,
	/// GetStringPropertyValue) that are not declared here. Most settings are plain auto-properties
	/// with empty-string, -1 or zero defaults. Only GetXml and LoadXml decide how they are
	/// persisted, so a new property is lost on save unless both methods are extended with the same
	/// tag name.
	/// </summary>
	public class Company : Common.CoreLink.CoreValues
    {
        #region Поля
        #region Настройки доступа к фин. сервисам
        /// <summary>
        /// -1 is kept until an orgid tag is loaded.
        /// </summary>
        public long OrganizationId { get; set; } = -1;

        /// <summary>
        /// признак платежного предмета для сервисов который подразумевают передачу признака предмета расчета
        /// </summary>
        public DRADELIN.Base.Money.PaymentObjectTypes PaymentObjectType { get; set; } = PaymentObjectTypes.service;

        /// <summary>
        /// отправлять ли подтведения выдачи займа на Телеграмм
        /// </summary>
        public bool TKS_Send_Confirmation { get; set; } = true;

        /// <summary>
        /// Логин бота
        /// </summary>
        public string TKS_Send_Confirmation_ToTelegram_BotName { get; set; } = "";

        /// <summary>
        /// Ключ бота
        /// </summary>
        public string TKS_Send_Confirmation_ToTelegram_BotKey { get; set; } = "";

        /// <summary>
        /// id чата (можно устройства или пользователя)
        /// </summary>
        public string TKS_Send_Confirmation_ToTelegram_ChatId { get; set; } = "";

        /// <summary>
        /// Идентификатор терминала, выдан банком. Чувствителен к регистру.
        /// </summary>
        public string TKS_E2C_TerminalKey { get; set; } = "";

        /// <summary>
        /// Пароль терминала, выдается банком вместе с TerminalKey.
        /// </summary>
        public string TKS_E2C_TerminalPass { get; set; } = "";

        /// <summary>
        /// Серийный номер сертификата TLS, который был приложен при регистрации юр. лица в банке.
        /// </summary>
        public string TKS_E2C_CertNumber { get; set; } = "";

        /// <summary>
        /// Пароль доступа к закрытому ключу полученному банком. Проверка ведется автоматически, результат возвращается в RejectCode в ответе Init.
        /// </summary>
        public string TKS_E2C_ContainerPass { get; set; } = "";

        /// <summary>
        /// Телефон. Используется в тестовом режиме.
        /// </summary>
        public string TKS_E2C_ConfirmPhone { get; set; } = "";

        /// <summary>
        /// RfmLogin and RfmPassword round-trip under tags of the same name. Both are written only
        /// in full mode, so a partial GetXml leaves them out.
        /// </summary>
        public string RfmLogin { get; set; } = "";

        public string RfmPassword { get; set; } = "";

        /// <summary>
        /// Идентификатор терминала, выдан банком. Чувствителен к регистру.
        /// </summary>
        public string TKS_ASP_TerminalKey { get; set; } = "";

        /// <summary>
        /// Пароль терминала, выдается банком вместе с TerminalKey. 
        /// </summary>
        public string TKS_ASP_TerminalPass { get; set; } = "";

        /// <summary>
        /// Email для получения уведомлений об оплате
        /// </summary>
		public string TKS_ASP_Email { get; set; } = "";

        /// <summary>
        /// The TKB_Terminal_* strings pair with the TKB_Terminal_Enabled flag declared further
        /// down. All four are saved under tags matching their names, in full mode only.
        /// </summary>
        public string TKB_Terminal_BaseUrl { get; set; } = "";

        public string TKB_Terminal_Login { get; set; } = "";

        public string TKB_Terminal_SignKey { get; set; } = "";

        /// <summary>
        /// The AlphaKvell_Terminal_* settings are split between these strings and the Enabled and
        /// SignByKey flags among the enable/disable properties. All of them are saved under tags
        /// matching their names, in full mode only.
        /// </summary>
        public string AlphaKvell_Terminal_ApiKey { get; set; } = "";

        public string AlphaKvell_Terminal_Secret { get; set; } = "";

		public string AlphaKvell_Terminal_CertSerial { get; set; } = "";

		public string AlphaKvell_Terminal_PayoutKey { get; set; } = "";

        public string AlphaKvell_Terminal_Email { get; set; } = "";

        /// <summary>
        /// UKassa_StoreId and UKassa_SecretKey use the tag spelling UKassa_, while the source code,
        /// email and commission tags use Ukassa_. Tag matching in LoadXml is case-sensitive, so
        /// each spelling must stay exactly as GetXml writes it.
        /// </summary>
        public string UKassa_StoreId { get; set; } = "";

        public string UKassa_SecretKey { get; set; } = "";

        /// <summary>
        /// Тип ставки НДС, на данный момент нужно указывать 1 (здесь не нужно менять значение по умолчанию, т.е. -1, т.к. это старый код)
        /// </summary>
        public long Ukassa_SourceCode { get; set; } = -1;

        /// <summary>
        /// Email по умолчанию для чеков. Можно будет указывать в исходящих платежах для конкретного клиента.
        /// </summary>
        public string Ukassa_Email { get; set; } = "";

        /// <summary>
        /// Each acquiring block from here through AlphaKvellAcquiring has the same layout: an id, a
        /// secret, a SourceCode, an Email, and then an Enable flag and a decimal Commission
        /// declared among the enable/disable properties. Every part is written in full mode only.
        /// </summary>
        public string CloudPayments_StoreId { get; set; } = "";

        public string CloudPayments_SecretKey { get; set; } = "";

        /// <summary>
        /// Тип ставки НДС, на данный момент нужно указывать 1
        /// </summary>
        public long CloudPayments_SourceCode { get; set; } = -1;

        /// <summary>
        /// Email по умолчанию для чеков. Можно будет указывать в исходящих платежах для конкретного клиента.
        /// </summary>
        public string CloudPayments_Email { get; set; } = "";

        public string Tinkof_StoreId { get; set; } = "";

        public string Tinkof_SecretKey { get; set; } = "";

        /// <summary>
        /// Тип ставки НДС, на данный момент нужно указывать 1
        /// </summary>
        public long Tinkof_SourceCode { get; set; } = -1;

        /// <summary>
        /// Email по умолчанию для чеков. Можно будет указывать в исходящих платежах для конкретного клиента.
        /// </summary>
        public string Tinkof_Email { get; set; } = "";

        /// <summary>
        /// Mandarin and Moneta use MerchantId and Secret instead of StoreId and SecretKey. Their
        /// tags still match the property names one to one.
        /// </summary>
        public string Mandarin_MerchantId { get; set; } = "";

		public string Mandarin_Secret { get; set; } = "";

        /// <summary>
        /// Тип ставки НДС, на данный момент нужно указывать 1
        /// </summary>
        public long Mandarin_SourceCode { get; set; } = -1;

        /// <summary>
        /// Email по умолчанию для чеков. Можно будет указывать в исходящих платежах для конкретного клиента.
        /// </summary>
        public string Mandarin_Email { get; set; } = "";

		public string Moneta_MerchantId { get; set; } = "";

		public string Moneta_Secret { get; set; } = "";

		/// <summary>
		/// Тип ставки НДС, на данный момент нужно указывать 1
		/// </summary>
		public long Moneta_SourceCode { get; set; } = -1;

		/// <summary>
		/// Email по умолчанию для чеков. Можно будет указывать в исходящих платежах для конкретного клиента.
		/// </summary>
		public string Moneta_Email { get; set; } = "";

        public string AlphaKvellAcquiring_MerchantId { get; set; } = "";

        public string AlphaKvellAcquiring_Secret { get; set; } = "";

        /// <summary>
        /// Тип ставки НДС, на данный момент нужно указывать 1
        /// </summary>
        public long AlphaKvellAcquiring_SourceCode { get; set; } = -1;

        /// <summary>
        /// Email по умолчанию для чеков. Можно будет указывать в исходящих платежах для конкретного клиента.
        /// </summary>
        public string AlphaKvellAcquiring_Email { get; set; } = "";

        /// <summary>
        /// This is the only orders block with a CertSerial, and unlike the acquiring blocks it has
        /// no Email or Commission. Its Enable flag is declared with the other flags.
        /// </summary>
        public string Orders_TBank_AccountId { get; set; } = "";

        public string Orders_TBank_Token { get; set; } = "";

        /// <summary>
        /// Серийный номер сертификата
        /// </summary>
        public string Orders_TBank_CertSerial { get; set; } = "";

        /// <summary>
        /// Тип ставки НДС, на данный момент нужно указывать 1
        /// </summary>
        public long Orders_TBank_SourceCode { get; set; } = -1;

        /// <summary>
        /// Mirrors the TBank orders block without the certificate serial, and is also written only
        /// in full mode.
        /// </summary>
        public string Orders_ModuleBank_AccountId { get; set; } = "";

        public string Orders_ModuleBank_Token { get; set; } = "";

        /// <summary>
        /// Тип ставки НДС, на данный момент нужно указывать 1
        /// </summary>
        public long Orders_ModuleBank_SourceCode { get; set; } = -1;
		#endregion

        #region Доп атрибуты

        /// <summary>
        /// AdditionalAttr1 to AdditionalAttr20 are written through the AdditionalAttrs array with
        /// the all flag, so unlike most settings they are kept even in partial XML.
        /// </summary>
        public string AdditionalAttr1 { get; set; } = "";

        public string AdditionalAttr2 { get; set; } = "";

        public string AdditionalAttr3 { get; set; } = "";

        public string AdditionalAttr4 { get; set; } = "";

        public string AdditionalAttr5 { get; set; } = "";

        public string AdditionalAttr6 { get; set; } = "";

        public string AdditionalAttr7 { get; set; } = "";

        public string AdditionalAttr8 { get; set; } = "";

        public string AdditionalAttr9 { get; set; } = "";

        public string AdditionalAttr10 { get; set; } = "";

        public string AdditionalAttr11 { get; set; } = "";

        public string AdditionalAttr12 { get; set; } = "";

        public string AdditionalAttr13 { get; set; } = "";

        public string AdditionalAttr14 { get; set; } = "";

        public string AdditionalAttr15 { get; set; } = "";

        public string AdditionalAttr16 { get; set; } = "";

        public string AdditionalAttr17 { get; set; } = "";

        public string AdditionalAttr18 { get; set; } = "";

        public string AdditionalAttr19 { get; set; } = "";

        public string AdditionalAttr20 { get; set; } = "";
        #endregion

        #region Сборка графика задолженности
        /// <summary>
        /// The PaymentGraph_* values are kept as raw strings, and nothing in this class parses or
        /// checks them, so any conversion happens wherever they are read. Each one is written in
        /// full mode only.
        /// </summary>
        public string PaymentGraph_DaylyPenyPercent { get; set; } = "";

		/// <summary>
		/// The _LG properties form a second, parallel set of the same settings, saved under the
		/// same tag names with the _LG suffix added.
		/// </summary>
		public string PaymentGraph_DaylyPenyPercent_LG { get; set; } = "";

		/// <summary>
		/// _Second and _Third add two more numbered variants of the percent and day-number pair in
		/// each set, and each variant is saved under its own tag.
		/// </summary>
		public string PaymentGraph_DaylyPenyPercent_Second { get; set; } = "";

		public string PaymentGraph_DaylyPenyPercent_Second_LG { get; set; } = "";

		public string PaymentGraph_DaylyPenyPercent_Third { get; set; } = "";

		public string PaymentGraph_DaylyPenyPercent_Third_LG { get; set; } = "";

        public string PaymentGraph_DayNumberPeny { get; set; } = "";

		public string PaymentGraph_DayNumberPeny_LG { get; set; } = "";

		public string PaymentGraph_DayNumberPeny_Second { get; set; } = "";

		public string PaymentGraph_DayNumberPeny_Second_LG { get; set; } = "";

		public string PaymentGraph_DayNumberPeny_Third { get; set; } = "";

		public string PaymentGraph_DayNumberPeny_Third_LG { get; set; } = "";

		public string PaymentGraph_PenySummType { get; set; } = "";

		public string PaymentGraph_PenySummType_LG { get; set; } = "";

		public string PaymentGraph_RoundResultPayment { get; set; } = "";

		public string PaymentGraph_CalculateWithKop { get; set; } = "";

		public string PaymentGraph_DaysRecalForTotalClose { get; set; } = "";

		public string PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd { get; set; } = "";

		public string PaymentGraph_PreferentialPenaltyRate { get; set; } = "";

		public string PaymentGraph_ChangePaymentDateToWorkingDay { get; set; } = "";

		public string PaymentGraph_CalcOverduePercent { get; set; } = "";

		public string PaymentGraph_PartPayment_Enable { get; set; } = "";
        #endregion

        #region Реквизиты и прочее
        /// <summary>
        /// Saved under the struct tag in every mode. When ViewName is empty, ToString shows it in
        /// parentheses after the short name.
        /// </summary>
        public string StructTitle { get; set; } = "";

        /// <summary>
        /// DirectorFIO and its From, Dative and Ablative variants are saved as dirfio, dirfiofrom,
        /// dirfiodative and dirfioablative, in every mode.
        /// </summary>
        public string DirectorFIO { get; set; } = "";

        public string DirectorFIOFrom { get; set; } = "";

        public string DirectorFIODative { get; set; } = "";

        public string DirectorFIOAblative { get; set; } = "";

        /// <summary>
        /// BuxFIO and BuxFIOFrom are saved as buxfio and buxfiofrom in full mode only, unlike the
        /// director names.
        /// </summary>
        public string BuxFIO { get; set; } = "";

        /// <summary>
        /// ОКВЭД (Общероссийский классификатор видов экономической деятельности)
        /// </summary>
        public string OKVED { get; set; } = "";

        /// <summary>
        /// Saved under the lowercase kassir tag, in full mode only.
        /// </summary>
        public string Kassir { get; set; } = "";

        /// <summary>
        /// The three link fields are saved under tags matching their names in full mode only.
        /// CompanyMail and CompanyPhone below are written in every mode.
        /// </summary>
        public string SealLink { get; set; } = "";

        public string SealAndSignLink { get; set; } = "";

        public string SignWithotSealLink { get; set; } = "";

        public string CompanyMail { get; set; } = "";

        public string CompanyPhone { get; set; } = "";

        /// <summary>
        /// The AtolOnline* credentials round-trip under tags of the same name, in full mode only.
        /// </summary>
        public string AtolOnlineLogin { get; set; } = "";

        public string AtolOnlinePassword { get; set; } = "";

        public string AtolOnlineCodeGroup { get; set; } = "";

        public string AtolOnlineHostName { get; set; } = "";

        /// <summary>
        /// The Nbki_* and Okb_* strings pair with the NbkiEnabled, OkbEnabled and SendRejectedToBKI
        /// flags declared near the end of the class, and all of them are written only in full mode.
        /// </summary>
        public string Nbki_MemberCode { get; set; } = "";

        public string Nbki_MemberName { get; set; } = "";

        public string Nbki_OrgUnit { get; set; } = "";

        public string Nbki_Login { get; set; } = "";

        public string Nbki_Password { get; set; } = "";

        public string Nbki_SendDataPassword { get; set; } = "";

        public string Nbki_SendDataLogin { get; set; } = "";

        public string Nbki_BaseUri { get; set; } = "";

        public string Nbki_QbchUri { get; set; } = "";

        public string Nbki_Cert_Serial { get; set; } = "";

        public string Okb_SubscriberCode { get; set; } = "";

        public string Okb_GroupID { get; set; } = "";

        public string Okb_UserID { get; set; } = "";

        public string Okb_UserPassword { get; set; } = "";

        public string Okb_EnquiryUrl { get; set; } = "";
        /// <summary>
		/// Идентификатор сводной рейстрации в Федресурсе (для эмитента - юр. лица)
		/// </summary>
        public string FedresursGuidCode { get; set; } = "";

        /// <summary>
        /// Конфиг для 1 С
        /// </summary>
        public string Acc_1C_Config { get; set; } = "";

        /// <summary>
        /// Acc_1C_Login, Acc_1C_Password and Acc_1C_Host, together with Acc_1C_Config and the
        /// Acc_1C_Enabled flag, are written only in full mode.
        /// </summary>
        public string Acc_1C_Login { get; set; } = "";

        public string Acc_1C_Password { get; set; } = "";

        public string Acc_1C_Host { get; set; } = "";

        /// <summary>
        /// PaymentPlace and SmsSender are saved under the tags paymentPlace and smsSender, in full
        /// mode only.
        /// </summary>
        public string PaymentPlace { get; set; } = "";

        public string SmsSender { get; set; } = "";

        /// <summary>
        /// OKPO and OGRN are saved as okpo and ogrn, in every mode.
        /// </summary>
        public string OKPO { get; set; } = "";

        public string BuxFIOFrom { get; set; } = "";

        public string OGRN { get; set; } = "";

        /// <summary>
        /// The three bank requisite sets share one naming pattern. The first has no suffix and the
        /// others end in 2 and 3, both in the properties and in the lowercase tags (bik, bik2, bik3
        /// and so on). All twelve values are written in every mode.
        /// </summary>
        public string Bik { get; set; } = "";

        public string Kaccount { get; set; } = "";

        public string Raccount { get; set; } = "";

        public string BankName { get; set; } = "";

        public string Bik2 { get; set; } = "";

        public string Kaccount2 { get; set; } = "";

        public string Raccount2 { get; set; } = "";

        public string BankName2 { get; set; } = "";

        public string Bik3 { get; set; } = "";

        public string Kaccount3 { get; set; } = "";

        public string Raccount3 { get; set; } = "";

        public string BankName3 { get; set; } = "";

        /// <summary>
        /// LegalAddress and FactAddress are saved as legaladdress and factaddress, in every mode.
        /// </summary>
        public string LegalAddress { get; set; } = "";

        public string FactAddress { get; set; } = "";

        /// <summary>
        /// Holds INN and KPP in one string separated by a slash, which the INN and KPP properties
        /// split on each read. Saved as innkpp in every mode.
        /// </summary>
        public string InnKPP { get; set; } = "";

        /// <summary>
        /// CompanyName is saved as companyname and CompanyShortName as shortname, both in every
        /// mode. ToString falls back on the short name when ViewName is empty.
        /// </summary>
        public string CompanyName { get; set; } = "";

        /// <summary>
        /// Written only in full mode, like viewname.
        /// </summary>
        public string Prefix { get; set; } = "";

        public string CompanyShortName { get; set; } = "";

        /// <summary>
        /// Backing field for ViewName, saved under the lowercase viewname tag. LoadXml assigns it
        /// directly rather than through the ViewName setter.
        /// </summary>
        protected string _viewName = "";

        /// <summary>
		/// Хост ЛК, чтобы заявки и контракты для компании генерились правильно
		/// </summary>
        public string LK_HostCompany { get; set; } = "";

        #endregion

        #endregion

        #region Конструкторы
        /// <summary>
        /// Reads no XML, so every field keeps its initializer default and IsValid stays false.
        /// </summary>
        public Company() { }
        /// <summary>
        /// The item is handed to the base constructor. LoadXml runs only when _item is then
        /// non-null with a non-empty Description; otherwise the fields keep their defaults and
        /// IsValid stays false.
        /// </summary>
        public Company(Item item) : base(item)
        {
            // The Description of the item holds the XML produced by GetXml.
            if (_item != null && !string.IsNullOrEmpty(_item.Description))
            {
                LoadXml(_item.Description);
            }
        }
        /// <summary>
        /// Принимает идентификатор компании
        /// </summary>
        /// <param name="id"></param>
        public Company(long id)
        {
            // For an id that is zero or negative, _item stays unset. When the item is found, its
            // fields are loaded from the Description XML.
            if (id > 0)
            {
                // The item is built from the configured default language, the fixed value 17 and
                // the id. The null check on Select below then serves as the existence test.
                var item = new Item(BaseInfo.ConfigSettings.DefaultLanguage, 17, id);

                // _item is kept only when Select returns a value, so an unknown id behaves like no
                // id.
                if (item.Select() != null)
                {
                    _item = item;
                    // A found item with an empty Description leaves the fields at their defaults
                    // and IsValid false, even though _item is set.
                    if (!string.IsNullOrEmpty(_item.Description))
                        LoadXml(_item.Description);
                }
            }
        }
        /// <summary>
        /// Принимает xml загруженного элемента
        /// </summary>
        /// <param name="value"></param>
        public Company(string value)
        {
            // A null or empty string leaves every field at its default, and IsValid stays false.
            if (!string.IsNullOrEmpty(value))
            {
                LoadXml(value);
            }
        }
        #endregion

        #region Методы

        /// <summary>
        /// With a positive ItemID but an empty ViewName and an empty short name, the result is an
        /// empty string, or " (Dept)" when only StructTitle is set.
        /// </summary>
        public override string ToString()
        {
            string result = "";

            // A company without a positive ItemID shows a prompt to choose a company instead of a
            // name.
            if (ItemID > 0)
            {
                // ViewName has priority. Otherwise the result is the short name with the structure
                // title in parentheses, for example "Short (Dept)".
                if (!string.IsNullOrEmpty(ViewName))
                    result = ViewName;
                else
                {
                    result = CompanyShortName;
                    if (!string.IsNullOrEmpty(StructTitle))
                    {
                        result += " (" + StructTitle + ")";
                    }
                }
            }
            else
            {
                result = "выберите компанию";
            }


            return result;
        }

        public override int GetHashCode()
        {
            // The hash is only the length of the normalized XML, built with the same lowercasing
            // and space removal as Equals, so equal companies always hash alike. Many different
            // companies share a length, so hash lookups fall back on the full Equals comparison.
            return GetXml().ToLower().Replace(" ", "").Length;
        }

        /// <summary>
        /// A null obj or one that is not a Company gives false. Each call builds the full XML of
        /// both companies, so one comparison costs two complete serializations.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj != null)
            {
                if (obj is Company)
                {
                    // Two companies are equal when their full XML matches after lowercasing and
                    // removing every space. ItemID, signers and roles are not part of that XML and
                    // do not affect equality, and values that differ only in case or spacing
                    // compare equal.
                    if ((obj as Company).GetXml().ToLower().Replace(" ", "") == GetXml().ToLower().Replace(" ", ""))
                        result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Принимает xml и заполняет все поля
        /// </summary>
        /// <param name="xml"></param>
        public void LoadXml(string xml)
        {
            // Any exception inside the try, whether from malformed XML or from a failing number
            // conversion, stops the load at that element. Fields are only assigned, never cleared,
            // so calling this on an existing instance keeps the current value of every field whose
            // tag is absent from the XML.
            try
            {
                var doc = new System.Xml.XmlDocument();
                // XmlDocument.LoadXml throws on empty or malformed text. That goes to the catch
                // and leaves IsValid false with no field changed.
                doc.LoadXml(xml);
                if (doc.DocumentElement != null)
                {
                    // Only direct children of the root are read, and attributes are ignored. When
                    // a tag appears twice, the later one wins, because each case just overwrites
                    // its field.
                    foreach (System.Xml.XmlNode element in doc.DocumentElement.ChildNodes)
                    {
                        // Tag names are matched case-sensitively and must match GetXml exactly.
                        // Unknown tags are ignored, so older XML with extra elements still loads.
                        switch (element.Name)
                        {
                            case "PublicBrandCompanyId":
                                PublicBrandCompanyId = element.InnerText.GetLong(0);
                                break;
                            case "SealLink":
                                // InnerText returns decoded text, so the &amp; and &lt; written by
                                // GetXmlNode come back as & and <.
                                SealLink = element.InnerText;
                                break;
                            case "SealAndSignLink":
                                SealAndSignLink = element.InnerText;
                                break;
                            case "SignWithotSealLink":
                                SignWithotSealLink = element.InnerText;
                                break;
                            case "CompanyMail":
                                CompanyMail = element.InnerText;
                                break;
                            case "CompanyPhone":
                                CompanyPhone = element.InnerText;
                                break;
                            case "SendRejectedToBKI":
                                // This flag and most others compare the untrimmed text with "1".
                                // GetXmlNode always writes a trimmed 1 or 0, but a hand-edited "
                                // 1" reads as false here.
                                SendRejectedToBKI = element.InnerText == "1";
                                break;
                            case "NbkiEnabled":
                                NbkiEnabled = element.InnerText == "1";
                                break;
                            case "Nbki_MemberCode":
                                Nbki_MemberCode = element.InnerText;
                                break;
                            case "Nbki_MemberName":
                                Nbki_MemberName = element.InnerText;
                                break;
                            case "Nbki_OrgUnit":
                                Nbki_OrgUnit = element.InnerText;
                                break;
                            case "Nbki_Login":
                                Nbki_Login = element.InnerText;
                                break;
                            case "Nbki_Password":
                                Nbki_Password = element.InnerText;
                                break;
                            case "Nbki_SendDataPassword":
                                Nbki_SendDataPassword = element.InnerText;
                                break;
                            case "Nbki_SendDataLogin":
                                Nbki_SendDataLogin = element.InnerText;
                                break;
                            case "Nbki_BaseUri":
                                Nbki_BaseUri = element.InnerText;
                                break;
                            case "Nbki_QbchUri":
                                Nbki_QbchUri = element.InnerText;
                                break;
                            case "OkbEnabled":
                                OkbEnabled = element.InnerText == "1";
                                break;
                            case "Okb_SubscriberCode":
                                Okb_SubscriberCode = element.InnerText;
                                break;
                            case "Okb_GroupID":
                                Okb_GroupID = element.InnerText;
                                break;
                            case "Okb_UserID":
                                Okb_UserID = element.InnerText;
                                break;
                            case "Okb_UserPassword":
                                Okb_UserPassword = element.InnerText;
                                break;
                            case "Okb_EnquiryUrl":
                                Okb_EnquiryUrl = element.InnerText;
                                break;
                            case "FedresursGuidCode":
                                FedresursGuidCode = element.InnerText;
                                break;
                            case "Acc_1C_Config":
                                Acc_1C_Config = element.InnerText;
                                break;
                            case "Acc_1C_Enabled":
                                Acc_1C_Enabled = element.InnerText == "1";
                                break;
                            case "Nbki_Cert_Serial":
                                Nbki_Cert_Serial = element.InnerText;
                                break;
                            case "Acc_1C_Login":
                                Acc_1C_Login = element.InnerText;
                                break;
                            case "Acc_1C_Password":
                                Acc_1C_Password = element.InnerText;
                                break;
                            case "Acc_1C_Host":
                                Acc_1C_Host = element.InnerText;
                                break;
                            case "AtolOnlineLogin":
                                AtolOnlineLogin = element.InnerText;
                                break;
                            case "AtolOnlinePassword":
                                AtolOnlinePassword = element.InnerText;
                                break;
                            case "AtolOnlineCodeGroup":
                                AtolOnlineCodeGroup = element.InnerText;
                                break;
                            case "AtolOnlineHostName":
                                AtolOnlineHostName = element.InnerText;
                                break;
                            case "viewname":
                                // Assigned straight to the backing field. ViewName then returns it
                                // unchanged, without trimming.
                                _viewName = element.InnerText;
                                break;
                            case "Prefix":
                                Prefix = element.InnerText;
                                break;
                            case "companyname":
                                CompanyName = element.InnerText;
                                break;
                            case "shortname":
                                CompanyShortName = element.InnerText;
                                break;
                            case "legaladdress":
                                LegalAddress = element.InnerText;
                                break;
                            case "factaddress":
                                FactAddress = element.InnerText;
                                break;
                            case "innkpp":
                                InnKPP = element.InnerText;
                                break;
                            case "bankname":
                                BankName = element.InnerText;
                                break;
                            case "raccount":
                                Raccount = element.InnerText;
                                break;
                            case "kaccount":
                                Kaccount = element.InnerText;
                                break;
                            case "bik":
                                Bik = element.InnerText;
                                break;
                            case "bankname2":
                                BankName2 = element.InnerText;
                                break;
                            case "raccount2":
                                Raccount2 = element.InnerText;
                                break;
                            case "kaccount2":
                                Kaccount2 = element.InnerText;
                                break;
                            case "bik2":
                                Bik2 = element.InnerText;
                                break;
                            case "bankname3":
                                BankName3 = element.InnerText;
                                break;
                            case "raccount3":
                                Raccount3 = element.InnerText;
                                break;
                            case "kaccount3":
                                Kaccount3 = element.InnerText;
                                break;
                            case "bik3":
                                Bik3 = element.InnerText;
                                break;
                            case "dirfio":
                                DirectorFIO = element.InnerText;
                                break;
                            case "dirfiofrom":
                                DirectorFIOFrom = element.InnerText;
                                break;
                            case "dirfiodative":
                                DirectorFIODative = element.InnerText;
                                break;
                            case "dirfioablative":
                                DirectorFIOAblative = element.InnerText;
                                break;
                            case "buxfio":
                                BuxFIO = element.InnerText;
                                break;
                            case "buxfiofrom":
                                BuxFIOFrom = element.InnerText;
                                break;
                            case "ogrn":
                                OGRN = element.InnerText;
                                break;
                            case "nds":
                                NDS = element.InnerText.GetInt(true);
                                break;
                            case "NdsCalcMethod":
                                NdsCalcMethod = element.InnerText.GetInt(true);
                                break;
                            case "NdsPrintInOrder":
                                // Trimmed before the comparison, so whitespace around the 1 is
                                // tolerated here, unlike most flag tags.
                                NdsPrintInOrder = element.InnerText.Trim() == "1";
                                break;
                            case "struct":
                                StructTitle = element.InnerText;
                                break;
                            case "okpo":
                                OKPO = element.InnerText;
                                break;
                            case "smsSender":
                                SmsSender = element.InnerText;
                                break;
                            case "paymentPlace":
                                PaymentPlace = element.InnerText;
                                break;
                            case "ods":
                                OnlyDirectorSign = element.InnerText.Trim() == "1";
                                break;
                            case "kassir":
                                Kassir = element.InnerText;
                                break;
                            case "okved":
                                OKVED = element.InnerText;
                                break;
                            case "hideInFilter":
                                // Only the exact text "1", after trimming, hides the company in
                                // filters.
                                if (element.InnerText.Trim() == "1")
                                    HideInFilters = true;
                                else
                                    HideInFilters = false;
                                break;
                            case "taxmodel":
                                // Casting an int to an enum does not check it against the defined
                                // members. An unknown number is stored as is and written back
                                // unchanged by GetXml.
                                TaxModel = (TaxModels) element.InnerText.GetInt(0);
                                break;
                            case "orgid":
                                OrganizationId = element.InnerText.GetLong(0);
                                break;
                            case "payObjType":
                                // Parsed as a long and then cast, so the same unchecked enum rule
                                // applies as for taxmodel.
                                PaymentObjectType = (PaymentObjectTypes) element.InnerText.GetLong(0);
                                break;
                            case "TKS_Send_Confirmation":
                                // A missing tag keeps the true initializer. Only an explicit 0, or
                                // any other text that is not "1", turns confirmations off.
                                TKS_Send_Confirmation = element.InnerText == "1";
                                break;
                            case "TKS_Source_Send_Confirmation":
                                TKS_Source_Send_Confirmation = element.InnerText.GetInt(-1);
                                break;
                            case "TKS_Send_Confirmation_ToTelegram_BotName":
                                TKS_Send_Confirmation_ToTelegram_BotName = element.InnerText;
                                break;
                            case "TKS_Send_Confirmation_ToTelegram_BotKey":
                                TKS_Send_Confirmation_ToTelegram_BotKey = element.InnerText;
                                break;
                            case "TKS_Send_Confirmation_ToTelegram_ChatId":
                                TKS_Send_Confirmation_ToTelegram_ChatId = element.InnerText;
                                break;
                            case "TKS_E2C_TerminalKey":
                                TKS_E2C_TerminalKey = element.InnerText;
                                break;
                            case "TKS_E2C_TerminalPass":
                                TKS_E2C_TerminalPass = element.InnerText;
                                break;
                            case "TKS_E2C_Enable":
                                TKS_E2C_Enable = element.InnerText == "1";
                                break;
                            case "TKS_E2C_CertNumber":
                                TKS_E2C_CertNumber = element.InnerText;
                                break;
                            case "TKS_E2C_ConfirmPhone":
                                TKS_E2C_ConfirmPhone = element.InnerText;
                                break;
                            case "TKS_E2C_ContainerPass":
                                TKS_E2C_ContainerPass = element.InnerText;
                                break;
                            case "TKS_E2C_EnableV2":
                                TKS_E2C_EnableV2 = element.InnerText == "1";
                                break;
                            case "TKS_ASP_Enable":
                                TKS_ASP_Enable = element.InnerText == "1";
                                break;
                            case "TKS_ASP_TerminalKey":
                                TKS_ASP_TerminalKey = element.InnerText;
                                break;
                            case "TKS_ASP_TerminalPass":
                                TKS_ASP_TerminalPass = element.InnerText;
                                break;
                            case "TKS_ASP_Email":
                                TKS_ASP_Email = element.InnerText;
                                break;
                            case "TKB_Terminal_Enabled":
                                TKB_Terminal_Enabled = element.InnerText == "1";
                                break;
                            case "TKB_Terminal_BaseUrl":
                                TKB_Terminal_BaseUrl = element.InnerText;
                                break;
                            case "TKB_Terminal_Login":
                                TKB_Terminal_Login = element.InnerText;
                                break;
                            case "TKB_Terminal_SignKey":
                                TKB_Terminal_SignKey = element.InnerText;
                                break;
                            case "AlphaKvell_Terminal_Enabled":
                                AlphaKvell_Terminal_Enabled = element.InnerText == "1";
                                break;
                            case "AlphaKvell_Terminal_ApiKey":
                                AlphaKvell_Terminal_ApiKey = element.InnerText;
                                break;
                            case "AlphaKvell_Terminal_Secret":
                                AlphaKvell_Terminal_Secret = element.InnerText;
                                break;
                            case "AlphaKvell_Terminal_CertSerial":
                                AlphaKvell_Terminal_CertSerial = element.InnerText;
                                break;
                            case "AlphaKvell_Terminal_SignByKey":
                                AlphaKvell_Terminal_SignByKey = element.InnerText == "1";
                                break;
                            case "AlphaKvell_Terminal_PayoutKey":
                                AlphaKvell_Terminal_PayoutKey = element.InnerText;
                                break;
                            case "AlphaKvell_Terminal_Email":
                                AlphaKvell_Terminal_Email = element.InnerText;
                                break;
                            case "ActivitiType":
                                // An empty tag maps to Unspecified rather than to the numeric
                                // default.
                                if (!string.IsNullOrEmpty(element.InnerText))
                                    ActivitiType = (ActivitiesTypes) element.InnerText.GetInt(0);
                                else
                                    ActivitiType = ActivitiesTypes.Unspecified;
                                break;
							case "RfmPassword":
								RfmPassword = element.InnerText;
								break;
							case "RfmLogin":
								RfmLogin = element.InnerText;
								break;
							case "SubDivisions":
								// Only the raw comma-separated ids are stored here. The companies
								// are resolved later by the SubDivisions getter.
								_subDivisionsString = element.InnerText;
								break;
                            case "UKassa_Enable":
                                UKassa_Enable = element.InnerText == "1";
                                break;
                            case "UKassa_StoreId":
                                UKassa_StoreId = element.InnerText;
                                break;
                            case "UKassa_SecretKey":
                                UKassa_SecretKey = element.InnerText;
                                break;
                            case "Ukassa_SourceCode":
                                // Convert.ToInt64 throws on an empty tag. That aborts the rest of
                                // the load and marks the company invalid, and it applies to every
                                // SourceCode tag below.
                                Ukassa_SourceCode = Convert.ToInt64(element.InnerText);
                                break;
                            case "Ukassa_Email":
                                Ukassa_Email = element.InnerText;
                                break;
                            case "Ukassa_Commission":
                                // Convert.ToDecimal parses with the current culture, and GetXml
                                // writes with decimal.ToString in the current culture. A
                                // commission such as 1.5 reloads correctly only if both run under
                                // the same culture.
                                Ukassa_Commission = Convert.ToDecimal(element.InnerText);
                                break;
                            case "CloudPayments_Enable":
                                CloudPayments_Enable = element.InnerText == "1";
                                break;
                            case "CloudPayments_StoreId":
                                CloudPayments_StoreId = element.InnerText;
                                break;
                            case "CloudPayments_SecretKey":
                                CloudPayments_SecretKey = element.InnerText;
                                break;
                            case "CloudPayments_SourceCode":
                                CloudPayments_SourceCode = Convert.ToInt64(element.InnerText);
                                break;
                            case "CloudPayments_Email":
                                CloudPayments_Email = element.InnerText;
                                break;
                            case "CloudPayments_Commission":
                                CloudPayments_Commission = Convert.ToDecimal(element.InnerText);
                                break;
                            case "Tinkof_Enable":
                                Tinkof_Enable = element.InnerText == "1";
                                break;
                            case "Tinkof_StoreId":
                                Tinkof_StoreId = element.InnerText;
                                break;
                            case "Tinkof_SecretKey":
                                Tinkof_SecretKey = element.InnerText;
                                break;
                            case "Tinkof_SourceCode":
                                Tinkof_SourceCode = Convert.ToInt64(element.InnerText);
                                break;
                            case "Tinkof_Email":
                                Tinkof_Email = element.InnerText;
                                break;
                            case "Tinkof_Commission":
                                Tinkof_Commission = Convert.ToDecimal(element.InnerText);
                                break;
                            case "Mandarin_Enable":
                                Mandarin_Enable = element.InnerText == "1";
                                break;
                            case "Mandarin_MerchantId":
                                Mandarin_MerchantId = element.InnerText;
                                break;
                            case "Mandarin_Secret":
                                Mandarin_Secret = element.InnerText;
                                break;
                            case "Mandarin_SourceCode":
                                Mandarin_SourceCode = Convert.ToInt64(element.InnerText);
                                break;
                            case "Mandarin_Email":
                                Mandarin_Email = element.InnerText;
                                break;
                            case "Mandarin_Commission":
                                Mandarin_Commission = Convert.ToDecimal(element.InnerText);
                                break;
                            case "Moneta_Enable":
								Moneta_Enable = element.InnerText == "1";
								break;
							case "Moneta_MerchantId":
								Moneta_MerchantId = element.InnerText;
								break;
							case "Moneta_Secret":
								Moneta_Secret = element.InnerText;
								break;
							case "Moneta_SourceCode":
								Moneta_SourceCode = Convert.ToInt64(element.InnerText);
								break;
							case "Moneta_Email":
								Moneta_Email = element.InnerText;
								break;
							case "Moneta_Commission":
								Moneta_Commission = Convert.ToDecimal(element.InnerText);
								break;
							case "AlphaKvellAcquiring_Enable":
                                AlphaKvellAcquiring_Enable = element.InnerText == "1";
                                break;
                            case "AlphaKvellAcquiring_MerchantId":
                                AlphaKvellAcquiring_MerchantId = element.InnerText;
                                break;
                            case "AlphaKvellAcquiring_Secret":
                                AlphaKvellAcquiring_Secret = element.InnerText;
                                break;
                            case "AlphaKvellAcquiring_SourceCode":
                                AlphaKvellAcquiring_SourceCode = Convert.ToInt64(element.InnerText);
                                break;
                            case "AlphaKvellAcquiring_Email":
                                AlphaKvellAcquiring_Email = element.InnerText;
                                break;
                            case "AlphaKvellAcquiring_Commission":
                                AlphaKvellAcquiring_Commission = Convert.ToDecimal(element.InnerText);
                                break;
                            case "Orders_TBank_Enable":
                                Orders_TBank_Enable = element.InnerText == "1";
                                break;
                            case "Orders_TBank_AccountId":
                                Orders_TBank_AccountId = element.InnerText;
                                break;
							case "Orders_TBank_Token":
								Orders_TBank_Token = element.InnerText;
								break;
							case "Orders_TBank_CertSerial":
                                Orders_TBank_CertSerial = element.InnerText;
                                break;
                            case "Orders_TBank_SourceCode":
                                Orders_TBank_SourceCode = Convert.ToInt64(element.InnerText);
                                break;
                            case "Orders_ModuleBank_Enable":
                                Orders_ModuleBank_Enable = element.InnerText == "1";
                                break;
                            case "Orders_ModuleBank_AccountId":
                                Orders_ModuleBank_AccountId = element.InnerText;
                                break;
                            case "Orders_ModuleBank_Token":
                                Orders_ModuleBank_Token = element.InnerText;
                                break;
                            case "Orders_ModuleBank_SourceCode":
                                Orders_ModuleBank_SourceCode = Convert.ToInt64(element.InnerText);
                                break;
                            case "AdditionalAttr1":
								// These tags are matched one by one here, while GetXml builds them
								// in a loop. Both sides must keep the same 1-based numbering.
								AdditionalAttr1 = element.InnerText;
								break;
							case "AdditionalAttr2":
								AdditionalAttr2 = element.InnerText;
								break;
							case "AdditionalAttr3":
								AdditionalAttr3 = element.InnerText;
								break;
							case "AdditionalAttr4":
								AdditionalAttr4 = element.InnerText;
								break;
							case "AdditionalAttr5":
								AdditionalAttr5 = element.InnerText;
								break;
							case "AdditionalAttr6":
								AdditionalAttr6 = element.InnerText;
								break;
							case "AdditionalAttr7":
								AdditionalAttr7 = element.InnerText;
								break;
							case "AdditionalAttr8":
								AdditionalAttr8 = element.InnerText;
								break;
							case "AdditionalAttr9":
								AdditionalAttr9 = element.InnerText;
								break;
							case "AdditionalAttr10":
								AdditionalAttr10 = element.InnerText;
								break;
							case "AdditionalAttr11":
								AdditionalAttr11 = element.InnerText;
								break;
							case "AdditionalAttr12":
								AdditionalAttr12 = element.InnerText;
								break;
							case "AdditionalAttr13":
								AdditionalAttr13 = element.InnerText;
								break;
							case "AdditionalAttr14":
								AdditionalAttr14 = element.InnerText;
								break;
							case "AdditionalAttr15":
								AdditionalAttr15 = element.InnerText;
								break;
							case "AdditionalAttr16":
								AdditionalAttr16 = element.InnerText;
								break;
							case "AdditionalAttr17":
								AdditionalAttr17 = element.InnerText;
								break;
							case "AdditionalAttr18":
								AdditionalAttr18 = element.InnerText;
								break;
							case "AdditionalAttr19":
								AdditionalAttr19 = element.InnerText;
								break;
							case "AdditionalAttr20":
								AdditionalAttr20 = element.InnerText;
								break;
							case "PaymentGraph_DaylyPenyPercent":
								// PaymentGraph_* values are copied as text with no parsing, so a
								// malformed number in them never makes LoadXml fail.
								PaymentGraph_DaylyPenyPercent = element.InnerText;
								break;
							case "PaymentGraph_DayNumberPeny":
								PaymentGraph_DayNumberPeny = element.InnerText;
								break;
							case "PaymentGraph_DaylyPenyPercent_Second":
								PaymentGraph_DaylyPenyPercent_Second = element.InnerText;
								break;
							case "PaymentGraph_DayNumberPeny_Second":
								PaymentGraph_DayNumberPeny_Second = element.InnerText;
								break;
							case "PaymentGraph_DaylyPenyPercent_Third":
								PaymentGraph_DaylyPenyPercent_Third = element.InnerText;
								break;
							case "PaymentGraph_DayNumberPeny_Third":
								PaymentGraph_DayNumberPeny_Third = element.InnerText;
								break;
							case "PaymentGraph_DaylyPenyPercent_LG":
								PaymentGraph_DaylyPenyPercent_LG = element.InnerText;
								break;
							case "PaymentGraph_DayNumberPeny_LG":
								PaymentGraph_DayNumberPeny_LG = element.InnerText;
								break;
							case "PaymentGraph_DaylyPenyPercent_Second_LG":
								PaymentGraph_DaylyPenyPercent_Second_LG = element.InnerText;
								break;
							case "PaymentGraph_DayNumberPeny_Second_LG":
								PaymentGraph_DayNumberPeny_Second_LG = element.InnerText;
								break;
							case "PaymentGraph_DaylyPenyPercent_Third_LG":
								PaymentGraph_DaylyPenyPercent_Third_LG = element.InnerText;
								break;
							case "PaymentGraph_DayNumberPeny_Third_LG":
								PaymentGraph_DayNumberPeny_Third_LG = element.InnerText;
								break;
							case "PaymentGraph_PenySummType":
								PaymentGraph_PenySummType = element.InnerText;
								break;
							case "PaymentGraph_PenySummType_LG":
								PaymentGraph_PenySummType_LG = element.InnerText;
								break;
							case "PaymentGraph_RoundResultPayment":
								PaymentGraph_RoundResultPayment = element.InnerText;
								break;
							case "PaymentGraph_CalculateWithKop":
								PaymentGraph_CalculateWithKop = element.InnerText;
								break;
							case "PaymentGraph_DaysRecalForTotalClose":
								PaymentGraph_DaysRecalForTotalClose = element.InnerText;
								break;
							case "PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd":
								PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd = element.InnerText;
								break;
							case "PaymentGraph_PreferentialPenaltyRate":
								PaymentGraph_PreferentialPenaltyRate = element.InnerText;
								break;
							case "PaymentGraph_ChangePaymentDateToWorkingDay":
								PaymentGraph_ChangePaymentDateToWorkingDay = element.InnerText;
								break;
							case "PaymentGraph_CalcOverduePercent":
								PaymentGraph_CalcOverduePercent = element.InnerText;
								break;
							case "PaymentGraph_PartPayment_Enable":
								PaymentGraph_PartPayment_Enable = element.InnerText;
								break;
							case "LK_HostCompany":
								LK_HostCompany = element.InnerText;
								break;
							case "LK_CheckedAgreements":
								// Empty text produces a list holding one empty string, not an
								// empty list.
								LK_CheckedAgreements = element.InnerText.Split('|').ToList();
								break;
							case "LK_AcquiringProvider":
                                // Convert.ToInt64 throws on empty or non-numeric text. The catch
                                // below then stops the whole loop, so elements after this one are
                                // not loaded. Zero and negative values both map to provider 0.
                                var value = Convert.ToInt64(element.InnerText);
								LK_AcquiringProvider = (AcquiringType)(value > 0 ? value : 0);
								break;
							case "LK_HideTotalCloseSum":
								LK_HideTotalCloseSum = element.InnerText == "1";
								break;
                        }
                    }

                    // Reaching this point means every child element was read. Any exception thrown
                    // earlier leaves _isValid false, but the fields assigned before the failure
                    // keep their new values.
                    _isValid = true;
                }
                else
                {
                    _isValid = false;
                }
            }
            catch (Exception ex)
            {
                // The exception is discarded. Callers learn of a failed parse only through
                // IsValid.
                ex.ToString();
                _isValid = false;
            }
        }

        /// <summary>
        /// Обновление компании
        /// </summary>
        /// <returns></returns>
        public override bool Update(System.Data.IDbTransaction tran = null, StringBuilder operationLog = null)
        {
            // The result is true only when base.Update returns true. Any exception, including one
            // from GetXml or from a null _item, is turned into false.
            bool result = false;
            try
            {
                // The Description is always rebuilt with the full XML, so a save never drops the
                // fields that are written only in full mode.
                _item.Description = GetXml();

                // Signers are saved in textValue1, outside the Description XML, so they must be
                // set before base.Update writes the item.
                var signersJson = Signers.Serialize();
                // If Signers was never read, the getter first fills it from the current
                // textValue1. The value written back is then that parsed list serialized again, or
                // an empty list when textValue1 is null.
                SetProperty("textValue1", signersJson);

                // Description and textValue1 are already set in memory before this call, so when
                // the base update returns false the in-memory item still carries the new values.
                result = base.Update(tran);
            }
            catch (Exception ex)
            {
                result = false;
                // The exception is discarded, and callers see only a false result.
                ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Удаление из БД с проверкой обязательности транзакции
        /// </summary>
        /// <returns></returns>
        public bool Delete(System.Data.SqlClient.SqlTransaction tran)
        {
            // Returns true only when both Delete and Erase on the underlying item return true. An
            // exception from either step, such as one from a null _item, gives false.
            bool result = false;
            try
            {
                if (tran != null)
                {
                    // Erase runs only after Delete succeeds. Both steps use the same transaction
                    // when one is given.
                    result = _item.Delete(tran);
                    if (result)
                        result = _item.Erase(tran);
                }
                else
                {
                    // Without a transaction the two steps commit separately, so a failure in Erase
                    // leaves the item deleted but not erased.
                    result = _item.Delete();
                    if (result)
                        result = _item.Erase();
                }
            }
            catch (Exception ex)
            {
                result = false;
                ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Формирование xml выгрузки для свойста Description
        /// </summary>
        public string GetXml(bool isFull = true)
        {
            // Tags are joined as plain strings rather than built with an XML writer, so all
            // escaping depends on GetXmlNode. With isFull false, the output keeps only the names,
            // addresses, InnKPP, the three bank sets, director names, ogrn, struct, okpo, okved,
            // nds, PublicBrandCompanyId, CompanyMail, CompanyPhone, FedresursGuidCode and the
            // twenty additional attributes.
            StringBuilder result = new StringBuilder("");

            // all is always true, so every tag passed all is written even when isFull is false.
            // Only the tags passed fullUpdate depend on the argument.
            bool all = true;
			var fullUpdate = isFull;
			// viewname and Prefix are written only in full mode. A partial XML omits them, and a
			// company reloaded from it has an empty ViewName.
			result.Append(GetXmlNode("viewname", _viewName, fullUpdate));
			result.Append(GetXmlNode("Prefix", Prefix, fullUpdate));
			result.Append(GetXmlNode("companyname", CompanyName, all));
            result.Append(GetXmlNode("shortname", CompanyShortName, all));
            result.Append(GetXmlNode("legaladdress", LegalAddress, all));
            result.Append(GetXmlNode("factaddress", FactAddress, all));
            result.Append(GetXmlNode("innkpp", InnKPP, all));
            result.Append(GetXmlNode("bankname", BankName, all));
            result.Append(GetXmlNode("raccount", Raccount, all));
            result.Append(GetXmlNode("kaccount", Kaccount, all));
            result.Append(GetXmlNode("bik", Bik, all));
            result.Append(GetXmlNode("bankname2", BankName2, all));
            result.Append(GetXmlNode("raccount2", Raccount2, all));
            result.Append(GetXmlNode("kaccount2", Kaccount2, all));
            result.Append(GetXmlNode("bik2", Bik2, all));
            result.Append(GetXmlNode("bankname3", BankName3, all));
            result.Append(GetXmlNode("raccount3", Raccount3, all));
            result.Append(GetXmlNode("kaccount3", Kaccount3, all));
            result.Append(GetXmlNode("bik3", Bik3, all));
            result.Append(GetXmlNode("dirfio", DirectorFIO, all));
            result.Append(GetXmlNode("dirfiofrom", DirectorFIOFrom, all));
            result.Append(GetXmlNode("dirfiodative", DirectorFIODative, all));
            result.Append(GetXmlNode("dirfioablative", DirectorFIOAblative, all));
            // buxfio and buxfiofrom are written in full mode only, although the director names
            // around them are written in every mode.
            result.Append(GetXmlNode("buxfio", BuxFIO, fullUpdate));
            result.Append(GetXmlNode("buxfiofrom", BuxFIOFrom, fullUpdate));
            result.Append(GetXmlNode("ogrn", OGRN, all));
            result.Append(GetXmlNode("struct", StructTitle, all));
            result.Append(GetXmlNode("okpo", OKPO, all));
            result.Append(GetXmlNode("okved", OKVED, all));
            // NDS is an int and goes through the long overload, which C# prefers over the decimal
            // one. NdsCalcMethod and TKS_Source_Send_Confirmation take the same path.
            result.Append(GetXmlNode("nds", NDS, all));
            result.Append(GetXmlNode("NdsCalcMethod", NdsCalcMethod, fullUpdate));
            result.Append(GetXmlNode("NdsPrintInOrder", NdsPrintInOrder, fullUpdate));
            result.Append(GetXmlNode("kassir", Kassir, fullUpdate));
            result.Append(GetXmlNode("paymentPlace", PaymentPlace, fullUpdate));
            result.Append(GetXmlNode("ods", OnlyDirectorSign, fullUpdate));
            result.Append(GetXmlNode("smsSender", SmsSender, fullUpdate));
            result.Append(GetXmlNode("hideInFilter", HideInFilters, fullUpdate));
            // Enums are cast to long to reach the numeric overload. No overload takes an enum, and
            // enums have no implicit conversion to long.
            result.Append(GetXmlNode("taxmodel", (long) TaxModel, fullUpdate));
            // Written in full mode only, so a new Company built from partial XML gets the -1
            // OrganizationId again.
            result.Append(GetXmlNode("orgid", OrganizationId, fullUpdate));
            result.Append(GetXmlNode("payObjType", (long)PaymentObjectType, fullUpdate));
            // PublicBrandCompanyId is written even in partial mode, like the requisites above.
            result.Append(GetXmlNode("PublicBrandCompanyId", PublicBrandCompanyId, all));
            result.Append(GetXmlNode("SealLink", SealLink, fullUpdate));
			result.Append(GetXmlNode("SealAndSignLink", SealAndSignLink, fullUpdate));
			result.Append(GetXmlNode("SignWithotSealLink", SignWithotSealLink, fullUpdate));
			result.Append(GetXmlNode("CompanyMail", CompanyMail, all));
            result.Append(GetXmlNode("CompanyPhone", CompanyPhone, all));
            result.Append(GetXmlNode("AtolOnlineLogin", AtolOnlineLogin, fullUpdate));
            result.Append(GetXmlNode("AtolOnlinePassword", AtolOnlinePassword, fullUpdate));
            result.Append(GetXmlNode("AtolOnlineCodeGroup", AtolOnlineCodeGroup, fullUpdate));
            result.Append(GetXmlNode("AtolOnlineHostName", AtolOnlineHostName, fullUpdate));
            // TKS_Send_Confirmation defaults to true. Because partial mode omits it, a new Company
            // built from that XML has confirmations switched on.
            result.Append(GetXmlNode("TKS_Send_Confirmation", TKS_Send_Confirmation, fullUpdate));
            result.Append(GetXmlNode("TKS_Source_Send_Confirmation", TKS_Source_Send_Confirmation, fullUpdate));
            result.Append(GetXmlNode("TKS_Send_Confirmation_ToTelegram_BotName", TKS_Send_Confirmation_ToTelegram_BotName, fullUpdate));
            result.Append(GetXmlNode("TKS_Send_Confirmation_ToTelegram_BotKey", TKS_Send_Confirmation_ToTelegram_BotKey, fullUpdate));
            result.Append(GetXmlNode("TKS_Send_Confirmation_ToTelegram_ChatId", TKS_Send_Confirmation_ToTelegram_ChatId, fullUpdate));
            result.Append(GetXmlNode("TKS_E2C_TerminalKey", TKS_E2C_TerminalKey, fullUpdate));
            result.Append(GetXmlNode("TKS_E2C_TerminalPass", TKS_E2C_TerminalPass, fullUpdate));
            result.Append(GetXmlNode("TKS_E2C_Enable", TKS_E2C_Enable, fullUpdate));
            result.Append(GetXmlNode("TKS_E2C_CertNumber", TKS_E2C_CertNumber, fullUpdate));
            result.Append(GetXmlNode("TKS_E2C_ContainerPass", TKS_E2C_ContainerPass, fullUpdate));
            result.Append(GetXmlNode("TKS_E2C_ConfirmPhone", TKS_E2C_ConfirmPhone, fullUpdate));
            result.Append(GetXmlNode("TKS_E2C_EnableV2", TKS_E2C_EnableV2, fullUpdate));
            result.Append(GetXmlNode("TKS_ASP_Enable", TKS_ASP_Enable, fullUpdate));
            result.Append(GetXmlNode("TKS_ASP_TerminalKey", TKS_ASP_TerminalKey, fullUpdate));
            result.Append(GetXmlNode("TKS_ASP_TerminalPass", TKS_ASP_TerminalPass, fullUpdate));
            result.Append(GetXmlNode("TKS_ASP_Email", TKS_ASP_Email, fullUpdate));
            result.Append(GetXmlNode("ActivitiType", (long) ActivitiType, fullUpdate));
            result.Append(GetXmlNode("TKB_Terminal_Enabled", TKB_Terminal_Enabled, fullUpdate));
            result.Append(GetXmlNode("TKB_Terminal_BaseUrl", TKB_Terminal_BaseUrl, fullUpdate));
            result.Append(GetXmlNode("TKB_Terminal_Login", TKB_Terminal_Login, fullUpdate));
            result.Append(GetXmlNode("TKB_Terminal_SignKey", TKB_Terminal_SignKey, fullUpdate));
            result.Append(GetXmlNode("AlphaKvell_Terminal_Enabled", AlphaKvell_Terminal_Enabled, fullUpdate));
            result.Append(GetXmlNode("AlphaKvell_Terminal_ApiKey", AlphaKvell_Terminal_ApiKey, fullUpdate));
            result.Append(GetXmlNode("AlphaKvell_Terminal_Secret", AlphaKvell_Terminal_Secret, fullUpdate));
            result.Append(GetXmlNode("AlphaKvell_Terminal_CertSerial", AlphaKvell_Terminal_CertSerial, fullUpdate));
            result.Append(GetXmlNode("AlphaKvell_Terminal_SignByKey", AlphaKvell_Terminal_SignByKey, fullUpdate));
            result.Append(GetXmlNode("AlphaKvell_Terminal_PayoutKey", AlphaKvell_Terminal_PayoutKey, fullUpdate));
            result.Append(GetXmlNode("AlphaKvell_Terminal_Email", AlphaKvell_Terminal_Email, fullUpdate));
            result.Append(GetXmlNode("RfmLogin", RfmLogin, fullUpdate));
			result.Append(GetXmlNode("RfmPassword", RfmPassword, fullUpdate));
			// The raw id string is written, not the cached list. Assignments to SubDivisions
			// update that string through the setter, so they are included here.
			result.Append(GetXmlNode("SubDivisions", _subDivisionsString, fullUpdate));
            result.Append(GetXmlNode("Acc_1C_Config", Acc_1C_Config, fullUpdate));
            result.Append(GetXmlNode("Acc_1C_Enabled", Acc_1C_Enabled, fullUpdate));
            result.Append(GetXmlNode("Acc_1C_Login", Acc_1C_Login, fullUpdate));
            result.Append(GetXmlNode("Acc_1C_Password", Acc_1C_Password, fullUpdate));
            result.Append(GetXmlNode("Acc_1C_Host", Acc_1C_Host, fullUpdate));
            result.Append(GetXmlNode("SendRejectedToBKI", SendRejectedToBKI, fullUpdate));
            result.Append(GetXmlNode("NbkiEnabled", NbkiEnabled, fullUpdate));
            result.Append(GetXmlNode("Nbki_MemberCode", Nbki_MemberCode, fullUpdate));
            result.Append(GetXmlNode("Nbki_MemberName", Nbki_MemberName, fullUpdate));
            result.Append(GetXmlNode("Nbki_OrgUnit", Nbki_OrgUnit, fullUpdate));
            result.Append(GetXmlNode("Nbki_Login", Nbki_Login, fullUpdate));
            result.Append(GetXmlNode("Nbki_Password", Nbki_Password, fullUpdate));
            result.Append(GetXmlNode("Nbki_SendDataPassword", Nbki_SendDataPassword, fullUpdate));
            result.Append(GetXmlNode("Nbki_SendDataLogin", Nbki_SendDataLogin, fullUpdate));
            result.Append(GetXmlNode("Nbki_BaseUri", Nbki_BaseUri, fullUpdate));
            result.Append(GetXmlNode("Nbki_QbchUri", Nbki_QbchUri, fullUpdate));
            result.Append(GetXmlNode("Nbki_Cert_Serial", Nbki_Cert_Serial, fullUpdate));
            result.Append(GetXmlNode("OkbEnabled", OkbEnabled, fullUpdate));
            result.Append(GetXmlNode("Okb_SubscriberCode", Okb_SubscriberCode, fullUpdate));
            result.Append(GetXmlNode("Okb_GroupID", Okb_GroupID, fullUpdate));
            result.Append(GetXmlNode("Okb_UserID", Okb_UserID, fullUpdate));
            result.Append(GetXmlNode("Okb_UserPassword", Okb_UserPassword, fullUpdate));
            result.Append(GetXmlNode("Okb_EnquiryUrl", Okb_EnquiryUrl, fullUpdate));
            // Written in every mode, unlike the Nbki_ and Okb_ settings around it.
            result.Append(GetXmlNode("FedresursGuidCode", FedresursGuidCode, all));
            result.Append(GetXmlNode("UKassa_Enable", UKassa_Enable, fullUpdate));
            result.Append(GetXmlNode("UKassa_StoreId", UKassa_StoreId, fullUpdate));
            result.Append(GetXmlNode("UKassa_SecretKey", UKassa_SecretKey, fullUpdate));
            // SourceCode values are longs written as plain numbers. The -1 default is written too,
            // and the Convert.ToInt64 cases in LoadXml read it back without failing.
            result.Append(GetXmlNode("Ukassa_SourceCode", Ukassa_SourceCode, fullUpdate));
            result.Append(GetXmlNode("Ukassa_Email", Ukassa_Email, fullUpdate));
            result.Append(GetXmlNode("Ukassa_Commission", Ukassa_Commission, fullUpdate));
            result.Append(GetXmlNode("CloudPayments_Enable", CloudPayments_Enable, fullUpdate));
            result.Append(GetXmlNode("CloudPayments_StoreId", CloudPayments_StoreId, fullUpdate));
            result.Append(GetXmlNode("CloudPayments_SecretKey", CloudPayments_SecretKey, fullUpdate));
            result.Append(GetXmlNode("CloudPayments_SourceCode", CloudPayments_SourceCode, fullUpdate));
            result.Append(GetXmlNode("CloudPayments_Email", CloudPayments_Email, fullUpdate));
            result.Append(GetXmlNode("CloudPayments_Commission", CloudPayments_Commission, fullUpdate));
            result.Append(GetXmlNode("Tinkof_Enable", Tinkof_Enable, fullUpdate));
            result.Append(GetXmlNode("Tinkof_StoreId", Tinkof_StoreId, fullUpdate));
            result.Append(GetXmlNode("Tinkof_SecretKey", Tinkof_SecretKey, fullUpdate));
            result.Append(GetXmlNode("Tinkof_SourceCode", Tinkof_SourceCode, fullUpdate));
            result.Append(GetXmlNode("Tinkof_Email", Tinkof_Email, fullUpdate));
            result.Append(GetXmlNode("Tinkof_Commission", Tinkof_Commission, fullUpdate));
            result.Append(GetXmlNode("Mandarin_Enable", Mandarin_Enable, fullUpdate));
            result.Append(GetXmlNode("Mandarin_MerchantId", Mandarin_MerchantId, fullUpdate));
            result.Append(GetXmlNode("Mandarin_Secret", Mandarin_Secret, fullUpdate));
            result.Append(GetXmlNode("Mandarin_SourceCode", Mandarin_SourceCode, fullUpdate));
            result.Append(GetXmlNode("Mandarin_Email", Mandarin_Email, fullUpdate));
            result.Append(GetXmlNode("Mandarin_Commission", Mandarin_Commission, fullUpdate));
            result.Append(GetXmlNode("Moneta_Enable", Moneta_Enable, fullUpdate));
			result.Append(GetXmlNode("Moneta_MerchantId", Moneta_MerchantId, fullUpdate));
			result.Append(GetXmlNode("Moneta_Secret", Moneta_Secret, fullUpdate));
			result.Append(GetXmlNode("Moneta_SourceCode", Moneta_SourceCode, fullUpdate));
			result.Append(GetXmlNode("Moneta_Email", Moneta_Email, fullUpdate));
			result.Append(GetXmlNode("Moneta_Commission", Moneta_Commission, fullUpdate));
			result.Append(GetXmlNode("AlphaKvellAcquiring_Enable", AlphaKvellAcquiring_Enable, fullUpdate));
            result.Append(GetXmlNode("AlphaKvellAcquiring_MerchantId", AlphaKvellAcquiring_MerchantId, fullUpdate));
            result.Append(GetXmlNode("AlphaKvellAcquiring_Secret", AlphaKvellAcquiring_Secret, fullUpdate));
            result.Append(GetXmlNode("AlphaKvellAcquiring_SourceCode", AlphaKvellAcquiring_SourceCode, fullUpdate));
            result.Append(GetXmlNode("AlphaKvellAcquiring_Email", AlphaKvellAcquiring_Email, fullUpdate));
            result.Append(GetXmlNode("AlphaKvellAcquiring_Commission", AlphaKvellAcquiring_Commission, fullUpdate));
            result.Append(GetXmlNode("Orders_TBank_Enable", Orders_TBank_Enable, fullUpdate));
            result.Append(GetXmlNode("Orders_TBank_AccountId", Orders_TBank_AccountId, fullUpdate));
			result.Append(GetXmlNode("Orders_TBank_Token", Orders_TBank_Token, fullUpdate));
			result.Append(GetXmlNode("Orders_TBank_CertSerial", Orders_TBank_CertSerial, fullUpdate));
            result.Append(GetXmlNode("Orders_TBank_SourceCode", Orders_TBank_SourceCode, fullUpdate));
            result.Append(GetXmlNode("Orders_ModuleBank_Enable", Orders_ModuleBank_Enable, fullUpdate));
            result.Append(GetXmlNode("Orders_ModuleBank_AccountId", Orders_ModuleBank_AccountId, fullUpdate));
            result.Append(GetXmlNode("Orders_ModuleBank_Token", Orders_ModuleBank_Token, fullUpdate));
            result.Append(GetXmlNode("Orders_ModuleBank_SourceCode", Orders_ModuleBank_SourceCode, fullUpdate));
            for (int attrIndex = 0, attrCount = AdditionalAttrs.Length; attrIndex < attrCount; attrIndex++)
            {
	            // Tag numbers follow the array order in AdditionalAttrs, so index 0 becomes
	            // AdditionalAttr1. Reordering that array would swap the values on the next save.
	            result.Append(GetXmlNode($"AdditionalAttr{attrIndex + 1}", AdditionalAttrs[attrIndex], all));
            }
			// The PaymentGraph tags are grouped as the base set, then the _LG set, then the shared
			// settings. The grouping does not affect loading, because LoadXml matches tags by name
			// in any order.
			result.Append(GetXmlNode("PaymentGraph_DaylyPenyPercent", PaymentGraph_DaylyPenyPercent, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DayNumberPeny", PaymentGraph_DayNumberPeny, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DaylyPenyPercent_Second", PaymentGraph_DaylyPenyPercent_Second, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DayNumberPeny_Second", PaymentGraph_DayNumberPeny_Second, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DaylyPenyPercent_Third", PaymentGraph_DaylyPenyPercent_Third, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DayNumberPeny_Third", PaymentGraph_DayNumberPeny_Third, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_PenySummType", PaymentGraph_PenySummType, fullUpdate));

			result.Append(GetXmlNode("PaymentGraph_DaylyPenyPercent_LG", PaymentGraph_DaylyPenyPercent_LG, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DayNumberPeny_LG", PaymentGraph_DayNumberPeny_LG, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DaylyPenyPercent_Second_LG", PaymentGraph_DaylyPenyPercent_Second_LG, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DayNumberPeny_Second_LG", PaymentGraph_DayNumberPeny_Second_LG, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DaylyPenyPercent_Third_LG", PaymentGraph_DaylyPenyPercent_Third_LG, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DayNumberPeny_Third_LG", PaymentGraph_DayNumberPeny_Third_LG, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_PenySummType_LG", PaymentGraph_PenySummType_LG, fullUpdate));

			result.Append(GetXmlNode("PaymentGraph_RoundResultPayment", PaymentGraph_RoundResultPayment, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_CalculateWithKop", PaymentGraph_CalculateWithKop, fullUpdate));

			result.Append(GetXmlNode("PaymentGraph_DaysRecalForTotalClose", PaymentGraph_DaysRecalForTotalClose, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd", PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_PreferentialPenaltyRate", PaymentGraph_PreferentialPenaltyRate, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_ChangePaymentDateToWorkingDay", PaymentGraph_ChangePaymentDateToWorkingDay, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_CalcOverduePercent", PaymentGraph_CalcOverduePercent, fullUpdate));
			result.Append(GetXmlNode("PaymentGraph_PartPayment_Enable", PaymentGraph_PartPayment_Enable, fullUpdate));

			result.Append(GetXmlNode("LK_HostCompany", LK_HostCompany, fullUpdate));
			// The '|' separator must match the Split in LoadXml. An agreement name containing '|'
			// would come back as two entries.
			result.Append(GetXmlNode("LK_CheckedAgreements", LK_CheckedAgreements.JoinSeparator("|", false), fullUpdate));
			result.Append(GetXmlNode("LK_AcquiringProvider", (long)LK_AcquiringProvider, fullUpdate));
			result.Append(GetXmlNode("LK_HideTotalCloseSum", LK_HideTotalCloseSum, fullUpdate));

			// The single root element is required because LoadXml reads only the children of
			// DocumentElement. A tag name changed here must be changed in the LoadXml switch too,
			// or that value is silently dropped on reload.
			return $"<root>{result}</root>";
        }

        /// <summary>
        /// Создание конкретного узла в xml
        /// </summary>

        private string GetXmlNode(string tagName, string propertyValue, bool setProp)
        {
            // When setProp is false the tag is left out entirely, not written empty. LoadXml then
            // never sees it, and that field keeps its initializer default.
            if (!setProp) return "";
            // '&' and '<' are escaped, with leading and trailing whitespace trimmed. After a save
            // and reload, surrounding spaces in any string field are lost.
            return "<" + tagName + ">" + propertyValue.Trim().Replace("&", "&amp;").Replace("<", "&lt;") + "</" + tagName + ">";
        }

		/// <summary>
		/// Uses long.ToString, so -1 is written as "-1", which the Convert.ToInt64 cases in LoadXml
		/// accept.
		/// </summary>
		private string GetXmlNode(string tagName, long propertyValue, bool setProp)
		{
			return GetXmlNode(tagName, propertyValue.ToString(), setProp);
		}

        private string GetXmlNode(string tagName, decimal propertyValue, bool setProp)
        {
            // The output uses the current culture's decimal separator, so 1.5 can be written as
            // "1,5". The matching Convert.ToDecimal calls in LoadXml rely on the same culture.
            return GetXmlNode(tagName, propertyValue.ToString(), setProp);
        }

		private string GetXmlNode(string tagName, bool propertyValue, bool setProp)
		{
			// Booleans are stored as 1 or 0, which is what the == "1" checks in LoadXml expect.
			// Any other text, including "true", reads back as false.
			return GetXmlNode(tagName, propertyValue ? 1 : 0, setProp);
		}
		#endregion

		#region Свойства

		/// <summary>
		/// Cache of the resolved sub-division companies. It is left out of JSON because it can be
		/// rebuilt from _subDivisionsString.
		/// </summary>
		[JsonIgnore]
		protected List<Company> _subDivisions;

		/// <summary>
		/// JsonProperty makes Newtonsoft.Json include this protected field. A company restored from
		/// JSON therefore carries the id list and resolves the companies on the first read of
		/// SubDivisions.
		/// </summary>
		[JsonProperty]
		protected string _subDivisionsString = "";

		[JsonIgnore]
		public List<Company> SubDivisions
		{
			get
			{
				// The list is built once from _subDivisionsString and then cached. If LoadXml
				// later changes the string, this getter still returns the old list until the
				// setter is used.
				if (_subDivisions == null)
				{
					_subDivisions = new List<Company>();
					if (!string.IsNullOrEmpty(_subDivisionsString))
					{
						// Entries that are not positive numbers are skipped.
						foreach (var divisionId in _subDivisionsString.Split(',')
							.Select(x => CommonTools.GetLong(x, false))
							.Where(x => x > 0))
						{
							// IDs that are not in Config.CompaniesBuffer are dropped without
							// notice, so the result depends on that buffer being filled before the
							// first read.
							if (Config.CompaniesBuffer.ContainsKey(divisionId))
								_subDivisions.Add(Config.CompaniesBuffer[divisionId]);
						}
					}
				}
				return _subDivisions;
			}
			set
			{
				// For example, companies with ItemID 3 and 7 give "3,7". An empty list gives an
				// empty string, which the getter reads as no sub-divisions.
				_subDivisions = value;
				// Assigning null clears the stored string. The next read then builds a new empty
				// list.
				if (_subDivisions == null)
					_subDivisionsString = "";
				else
					_subDivisionsString = string.Join(",", _subDivisions.Select(x => x.ItemID));
			}
		}

		/// <summary>
		/// Подписанты
		/// </summary>
		[JsonIgnore]
		public List<CompanySigner> Signers
		{
			get
			{
				// Signers are loaded from textValue1 on the first read and then cached. A null
				// property value, or a null result from deserialization, gives an empty list.
				if (_signers == null)
					_signers = GetStringPropertyValue("textValue1")?.Deserialize<List<CompanySigner>>() ?? new List<CompanySigner>();
				return _signers;
			}
			// Assigning only replaces the cached list; textValue1 changes only when Update runs.
			// Assigning null makes the next read load textValue1 again.
			set { _signers = value; }
		}

		[JsonIgnore]
		private List<CompanySigner> _signers;


		/// <summary>
		/// Выдает подписанта, который помечен подписантом по умолчанию
		/// </summary>
		/// <returns></returns>
		public CompanySigner GetCurrentDefaultSigner()
		{
			// The first signer marked as default is returned. If none is marked, the result is
			// null.
			return Signers.FirstOrDefault(x => x.IsDefaultSigner);
		}

		/// <summary>
		/// Has no initializer, so it starts at the enum's zero value. It is saved under the
		/// taxmodel tag in full mode only.
		/// </summary>
		public TaxModels TaxModel { get; set; }
        /// <summary>
        /// Defaults to 0 and, unlike most settings, is written in every mode.
        /// </summary>
        public long PublicBrandCompanyId { get; set; }

        /// <summary>
        /// Starts at 0 on a new instance and is saved in full mode only.
        /// </summary>
        public int TKS_Source_Send_Confirmation { get; set; }

        #region enable/disable Methods

        /// <summary>
        /// TKS_E2C_Enable and TKS_E2C_EnableV2 are independent flags. Each one is saved as 1 or 0
        /// under its own tag, in full mode only.
        /// </summary>
        public bool TKS_E2C_Enable { get; set; }

        public bool TKS_E2C_EnableV2 { get; set; }

        public bool TKS_ASP_Enable { get; set; }

        public bool TKB_Terminal_Enabled { get; set; }

        public bool AlphaKvell_Terminal_Enabled { get; set; }

        public bool AlphaKvell_Terminal_SignByKey { get; set; }

        /// <summary>
        /// When restrictions exist, a null roles list throws at the foreach. When EnabledForRoles
        /// is empty, roles is never touched. For example, strValue1 "admin,manager" with roles
        /// ["manager"] gives true, and with ["Manager"] gives false.
        /// </summary>
        public bool IsRoleEnable(List<string> roles)
        {
            // An empty role list means there is no restriction, so the company is visible to every
            // user.
            if (EnabledForRoles.Count > 0)
            {
                // Kept in a local because every read of EnabledForRoles splits strValue1 again.
                var allowedRules = EnabledForRoles;
                foreach (var role in roles)
                {
                    // A single matching role is enough. The comparison is exact and
                    // case-sensitive.
                    if (allowedRules.Contains(role))
                        return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Какие пользователи с какими грулями могут видеть компанию в списках. Если нет ограничения, то доступна для всех. т.е. List с нулевым количеством элементов. Раньше было поле TextValueExt1 но это оказалось слишком маленьким по размеру
        /// </summary>
        [JsonIgnore]
        public List<string> EnabledForRoles
        {
            // Parsing does not trim. A stored "admin, manager" yields " manager" with a leading
            // space, which never matches "manager" in IsRoleEnable.
            get
            {
                // Roles are stored in strValue1 as a comma-separated string. Each read returns a
                // new list, so adding to that list does not save anything; the whole list must be
                // assigned.
                var value = GetStringPropertyValue("strValue1");
                if (!string.IsNullOrEmpty(value))
                    return value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                return new List<string>();
            }
            set
            {
                // Null and an empty list both store an empty string, which reads back as no
                // restriction.
                if (value == null)
                    SetProperty("strValue1", "");
                else
                {
                    if (value.Count == 0)
                    {
                        SetProperty("strValue1", "");
                    }
                    else
                    {
                        // A role name that itself contains a comma comes back as two roles on the
                        // next read.
                        SetProperty("strValue1", string.Join(",", value));
                    }
                }
            }
        }

        /// <summary>
        /// Each Enable flag below is saved as 1 or 0 under a tag of the same name, in full mode
        /// only. UKassa_Enable keeps the UKassa_ spelling, while its commission tag uses Ukassa_.
        /// </summary>
        public bool UKassa_Enable { get; set; }

        /// <summary>
        /// Commissions have no initializer and start at 0. They are read with Convert.ToDecimal,
        /// which throws on an empty tag and so ends the load with IsValid false.
        /// </summary>
        public decimal Ukassa_Commission { get; set; }

        public bool CloudPayments_Enable { get; set; }

        public decimal CloudPayments_Commission { get; set; }

        public bool Tinkof_Enable { get; set; }

        public decimal Tinkof_Commission { get; set; }

        public bool Mandarin_Enable { get; set; }

        public decimal Mandarin_Commission { get; set; }

        public bool Moneta_Enable { get; set; }

        public decimal Moneta_Commission { get; set; }


		public bool AlphaKvellAcquiring_Enable { get; set; }

        public decimal AlphaKvellAcquiring_Commission { get; set; }

		public bool Orders_TBank_Enable { get; set; }

        public bool Orders_ModuleBank_Enable { get; set; }

        /// <summary>
        /// A new array is built on every read, so writing into it does not change the properties.
        /// </summary>
        public string[] AdditionalAttrs
        {
            get
            {
                return new string[]
                {
                    AdditionalAttr1,
                    AdditionalAttr2,
                    AdditionalAttr3,
                    AdditionalAttr4,
                    AdditionalAttr5,
                    AdditionalAttr6,
                    AdditionalAttr7,
                    AdditionalAttr8,
                    AdditionalAttr9,
                    AdditionalAttr10,
                    AdditionalAttr11,
                    AdditionalAttr12,
                    AdditionalAttr13,
                    AdditionalAttr14,
                    AdditionalAttr15,
                    AdditionalAttr16,
                    AdditionalAttr17,
                    AdditionalAttr18,
                    AdditionalAttr19,
                    AdditionalAttr20
                };
            }
        }
        #endregion

        /// <summary>
        /// Starts at the enum's zero value. An ActivitiType tag that is present but empty sets
        /// Unspecified instead of keeping the current value.
        /// </summary>
        public ActivitiesTypes ActivitiType { get; set; }

        //Флаг проставляющийся если для документов необходит только подпись руководителя
        public bool OnlyDirectorSign { get; set; }

        #region Признаки для проверки наличия выгрузки по бюро
        /// <summary>
        /// Признак того что для компании необходимо формировать отклоненные заявки для бюро
        /// </summary>
        public bool SendRejectedToBKI { get; set; }

        /// <summary>
        /// Признак того что для компании необходимо формировать выгрузку для НБКИ
        /// </summary>
        public bool NbkiEnabled { get; set; }

        /// <summary>
        /// Признак того что для компании необходимо формировать выгрузку для ОКБ
        /// </summary>
        public bool OkbEnabled { get; set; }
        #endregion

        public bool Acc_1C_Enabled { get; set; }

        /// <summary>
        /// NDS is written in every mode, while NdsCalcMethod and NdsPrintInOrder below are written
        /// in full mode only.
        /// </summary>
        public int NDS { get; set; }

        public int NdsCalcMethod { get; set; }

        public bool NdsPrintInOrder { get; set; }

        /// <summary>
        /// Round-trips through the hideInFilter tag (singular), in full mode only.
        /// </summary>
        public bool HideInFilters { get; set; }

        public string INN
        {
            get
            {
                string result = "";
                string s = this.InnKPP;
                // INN and KPP are split at the first '/'. For example, "1234/5678" gives INN
                // "1234" and KPP "5678". Without a slash both come back empty.
                int i = s.IndexOf("/");
                // Surrounding spaces are trimmed on both sides, so " 1234 / 5678 " gives INN
                // "1234" and KPP "5678".
                if (i > -1)
                {
                    result = s.Substring(0, i).Trim();
                }
                return result;
            }
        }

        public string KPP
        {
            get
            {
                string result = "";
                string s = this.InnKPP;
                int i = s.IndexOf("/");
                if (i > -1)
                {
                    // Everything after the first slash, trimmed, becomes the KPP, including any
                    // later slashes.
                    result = s.Substring(i + 1, s.Length - (i + 1)).Trim();
                }
                return result;
            }
        }
        /// <summary>
        /// Название компании для отображения на форме
        /// </summary>
        public string ViewName
        {
            get
            {
                // Returns the stored value as is. Only KeyForViewName and GetXml trim it.
                return _viewName;
            }
            set
            {
                // Any value is accepted here. ToString treats null and empty alike and then falls
                // back on the short name.
                _viewName = value;
            }
        }

        public string KeyForViewName
        {
            get
            {
                if (_viewName == null) return "";

                // The key ignores case and all spaces, so "My Co " gives "myco".
                return _viewName.ToLower().Trim().Replace(" ", "");
            }
        }

        /// <summary>
        /// Reports the outcome of the latest LoadXml call. A company built with the parameterless
        /// constructor, or from an item whose Description is empty, reports false.
        /// </summary>
        public bool IsValid => _isValid;

        private bool _isValid;


		/// <summary>
		/// Has no initializer, so a new instance holds null until the LK_CheckedAgreements tag is
		/// loaded or the list is assigned. Loaded values come from splitting the tag text on '|'.
		/// </summary>
		public List<string> LK_CheckedAgreements { get; set; }

		/// <summary>
		/// Starts at the enum's zero value, which is also what LoadXml stores for zero or negative
		/// numbers.
		/// </summary>
		public AcquiringType LK_AcquiringProvider { get; set; }

		/// <summary>
		/// Скрывать ли сумму досрочного погашения
		/// </summary>
		public bool LK_HideTotalCloseSum { get; set; }

		#endregion
	}
}
