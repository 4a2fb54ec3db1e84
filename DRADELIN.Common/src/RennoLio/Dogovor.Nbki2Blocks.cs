/*
 * Builds the field maps of credit-history report blocks. Each static generator returns a
 * dictionary keyed by a readable section title with the group counter appended. The value of each
 * entry pairs a block code, such as C1_NAME or C18_TRADE, with that block's map from field name to
 * string value. The two personal-data methods read prepared per-section dictionaries from
 * valResult and emit several blocks at once. The other generators take plain arguments, fill
 * mostly constant or empty fields and return one entry each. The class also exposes the contract's
 * extra fields as a stored JSON string and as an object that is deserialized on first read and
 * cached in _contractOtherFields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DRADELIN.Base;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Utils;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using DRADELIN.Common.Contracts.NbkiExport2;

namespace RennoLio
{
    public partial class Dogovor
    {
        /// <summary> Договор </summary>
        public partial class DogovorInfo : BaseDogovor
        {
            /// <summary>
            /// Builds the seven client blocks C1 to C7 from valResult, which must hold a "Клиент"
            /// and a "Документ" section. Sections and fields are read by indexer, so a missing
            /// section or field key throws KeyNotFoundException, while a null field value mostly
            /// becomes "". Every title ends with counterGroupHeader, so all blocks of one subject
            /// share a number. nbki2Contract supplies the INN and the registration number.
            /// contractCompany is consulted only when the INN is empty.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_ForClient_PersonalData(Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> valResult,
                                                                                                            int counterGroupHeader,
                                                                                                            ModelNbki2Contract nbki2Contract,
                                                                                                            Company contractCompany)
            {
                // A null valResult still returns this empty dictionary, not null, so callers can
                // iterate or merge the result without a check.
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                if (valResult == null)
                    return resultData;
                // .Value takes the field map out of each pair; the pair's own key is not read
                // here.
                Dictionary<string, string> man = valResult["Клиент"].Value;
                Dictionary<string, string> document = valResult["Документ"].Value;

                #region Информация о составной части информационного отчета о фамилии, об имени, отчестве (при наличии) субъекта 1 из кредитной истории

                // Some source keys, such as "Фамилия  (Surname)", contain two spaces before the
                // parenthesis, and indexer lookups must match them exactly.
                Dictionary<string, string> resultC1 = new Dictionary<string, string>()
                {
                    {"Фамилия", man["Фамилия  (Surname)"]?.Trim() ?? ""},
                    {"Имя", man["Имя (First Name)"]?.Trim() ?? ""},
                    {"Отчество", man["Отчество (Patronymic Name)"]?.Trim() ?? ""}
                };
                // The map returned by ToUpper replaces resultC1, so the instance stored in
                // resultData is the returned one, not the literal built above.
                resultC1 = resultC1.ToUpper();

                // Dictionary.Add throws ArgumentException on a duplicate key. Each title in this
                // method differs, and the counter suffix keeps blocks of different groups apart.
                resultData.Add($"Имя {counterGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>("C1_NAME", resultC1));

                #endregion

                #region Информация о составной части информационного отчета Предыдущее имя субъекта 1 из кредитной истории

                Dictionary<string, string> resultC2 = new Dictionary<string, string>();
                // The flag looks only at the old surname and old first name. IsNullOrEmpty treats
                // a whitespace-only value as present, so "  " sets the flag to "1" while the
                // trimmed previous surname comes out "". Example: old surname set and old first
                // name null gives flag "1", the trimmed surname and "" as previous first name.
                bool resultHasPrevName = !String.IsNullOrEmpty(man["Фамилия до изменения (Old Surname)"]) ||
                                         !String.IsNullOrEmpty(man["Имя до изменения (Old First Name)"]);
                resultC2.Add("Признак наличия предыдущего имени", resultHasPrevName ? "1" : "0");
                resultC2.Add("Фамилия предыдущая", resultHasPrevName ? man["Фамилия до изменения (Old Surname)"]?.Trim() ?? "" : "");
                resultC2.Add("Имя предыдущее", resultHasPrevName ? man["Имя до изменения (Old First Name)"]?.Trim() ?? "" : "");
                // The previous patronymic and the date of the document with the changed name are
                // always written empty, whatever the flag.
                resultC2.Add("Отчество предыдущее", "");
                resultC2.Add("Дата выдачи документа с измененным именем", "");

                resultData.Add($"Предыдущее имя {counterGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>("C2_PREVNAME", resultC2));

                #endregion

                #region Информация о составной части информационного отчета Дата, месяц, год и место рождения субъекта 1 из кредитной истории

                // GetDate is called with the "yyyyMMdd" format and false. Any result not later
                // than DateTime2.MinSystemDate is written as "", so the field is left blank
                // instead of printing that boundary date.
                DateTime resultBirthDate = CommonTools.GetDate(man["Дата рождения (Date of Birth)"], false, "yyyyMMdd");

                Dictionary<string, string> resultC3 = new Dictionary<string, string>()
                {
                    {"Дата рождения", resultBirthDate > DateTime2.MinSystemDate ? resultBirthDate.ToShortDateString() : ""},
                    {"Код страны по ОКСМ", man["Код страны по ОКСМ"]?.Trim() ?? ""},
                    {"Место рождения", man["Место рождения (Place of Birth)"]?.Trim() ?? ""}
                };
                // Only the place-of-birth key is passed to ToUpperByKey, and the returned map
                // replaces resultC3.
                resultC3 = resultC3.ToUpperByKey("Место рождения");

                resultData.Add($"Дата и место рождения {counterGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>("C3_BIRTH", resultC3));

                #endregion

                #region Информация о составной части информационного отчета Документ, удостоверяющий личность субъекта 1 из кредитной истории

                // Both document dates follow the birth-date rule: they are read with "yyyyMMdd"
                // and written as "" when not later than MinSystemDate.
                DateTime resultIssueDate = CommonTools.GetDate(document["Когда выдан (Issue Date)"], false, "yyyyMMdd");
                DateTime resultRemoveDate = CommonTools.GetDate(document["Дата окончания срока действия документа"], false, "yyyyMMdd");

                // All values come from the "Документ" section except the other-country name, which
                // is always empty. The source key for the document number also carries two spaces.
                Dictionary<string, string> resultC4 = new Dictionary<string, string>()
                {
                    {"Код страны гражданства по ОКСМ", document["Код страны гражданства по ОКСМ"]?.Trim() ?? ""},
                    {"Наименование иной страны", ""},
                    {"Код документа", document["Тип ID (ID Type)"]?.Trim() ?? ""},
                    {"Наименование иного документа", document["Наименование иного документа"]?.Trim() ?? ""},
                    {"Серия документа", document["Номер серии (Series Number)"]?.Trim() ?? ""},
                    {"Номер документа", document["Номер документа  (ID Number)"]?.Trim() ?? ""},
                    {"Дата выдачи документа", resultIssueDate > DateTime2.MinSystemDate ? resultIssueDate.ToShortDateString() : ""},
                    {"Кем выдан документ", ClearAndReplace.ReSpace(document["Кем выдан (Issue Authority)"]?.Trim() ?? "")},
                    {"Код подразделения", document["Код подразделения (Series Number)"]?.Trim() ?? ""},
                    {"Дата окончания срока действия документа", resultRemoveDate > DateTime2.MinSystemDate ? resultRemoveDate.ToShortDateString() : ""},
                };

                resultData.Add($"Документ, удостоверяющий личность {counterGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>("C4_ID", resultC4));

                #endregion

                #region Информация о составной части информационного отчета Документ ранее удостоверявший личность субъекта 1 из кредитной истории

                // The previous identity document block is a constant: flag "0" and every other
                // field empty. Nothing from valResult is read for it.
                Dictionary<string, string> resultC5 = new Dictionary<string, string>()
                {
                    {"Признак наличия документа", "0"},
                    {"Код страны гражданства по ОКСМ", ""},
                    {"Наименование иной страны", ""},
                    {"Код документа", ""},
                    {"Наименование иного документа", ""},
                    {"Серия документа", ""},
                    {"Номер документа", ""},
                    {"Дата выдачи документа", ""},
                    {"Кем выдан документ", ""},
                    {"Код подразделения", ""},
                    {"Дата окончания срока действия документа", ""}
                };

                resultData.Add($"Документ, ранее удостоверявший личность {counterGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>("C5_PREVID", resultC5));

                #endregion

                #region Информация о составной части информационного отчета Номер налогоплательщика и регистрационный номер субъекта 1 из кредитной истории

                Dictionary<string, string> resultC6 = new Dictionary<string, string>();
                // With ?. a null nbki2Contract behaves like an empty INN. A whitespace-only INN
                // passes this test and is written with code "1" and, after Trim, an empty number.
                if (!String.IsNullOrEmpty(nbki2Contract?.ClientINN))
                {
                    resultC6.Add("Код номера налогоплательщика", "1");
                    resultC6.Add("Номер налогоплательщика", nbki2Contract?.ClientINN?.Trim() ?? "");
                }
                else
                {
                    // contractCompany is dereferenced only on this branch. It may be null when an
                    // INN is present, but a null company with an empty INN throws
                    // NullReferenceException. For activity types IP, vatIP and SZ_IP an empty INN
                    // aborts the whole block set with an exception; for any other type both tax
                    // fields are written empty.
                    if (contractCompany.ActivitiType == ActivitiesTypes.IP || contractCompany.ActivitiType == ActivitiesTypes.vatIP ||
                        contractCompany.ActivitiType == ActivitiesTypes.SZ_IP)
                    {
                        throw new Exception("для клиента не заполнен ИНН");
                    }
                    else
                    {
                        resultC6.Add("Код номера налогоплательщика", "");
                        resultC6.Add("Номер налогоплательщика", "");
                    }
                }

                // The registration number comes from OGRNIP on both branches, trimmed or "" when
                // absent. The special tax regime flag is always "0".
                resultC6.Add("Регистрационный номер", nbki2Contract?.OGRNIP?.Trim() ?? "");
                resultC6.Add("Признак специального налогового режима", "0");

                resultData.Add($"Номер налогоплательщика и регистрационный номер {counterGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>("C6_REGNUM", resultC6));

                #endregion

                #region Информация о составной части информационного отчета СНИЛС 1 из кредитной истории

                Dictionary<string, string> resultC7 = new Dictionary<string, string>();
                // The SNILS block always holds one empty field; no source value is read.
                resultC7.Add("СНИЛС", "");

                resultData.Add($"СНИЛС {counterGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>("C7_SNILS", resultC7));

                #endregion

                return resultData;
            }
            /// <summary>
            /// Builds five company blocks, B1 to B5. valResult must contain "Компания", "ОГРН",
            /// "ИНН", "Юридический адрес" and "Телефон"; a missing key throws KeyNotFoundException,
            /// and a null valResult returns an empty dictionary. Titles carry counterGroupHeader as
            /// in the client method. nbki2Contract is optional: its FIAS number, OKATO code and
            /// e-mail default to "" when it or the value is null.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_ForCompany_PersonalData(Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> valResult, int counterGroupHeader,
                                                                                                              ModelNbki2Contract nbki2Contract)
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                if (valResult == null)
                    return resultData;

                Dictionary<string, string> org = valResult["Компания"].Value;
                Dictionary<string, string> ogrn = valResult["ОГРН"].Value;
                Dictionary<string, string> inn = valResult["ИНН"].Value;
                Dictionary<string, string> adr = valResult["Юридический адрес"].Value;
                Dictionary<string, string> tel = valResult["Телефон"].Value;

                #region Информация о составной части информационного отчета Полное и сокращенное наименования юрлица 2 из кредитной истории

                Dictionary<string, string> resultB1 = new Dictionary<string, string>();
                // One business name fills both the full and the short name, with the rename flag
                // "0" and no earlier name. The whole map is then replaced by the ToUpper result.
                string nameCompany = org["Полное наименование юрлица, включая организационно-правовую форму (Business Name)"];

                resultB1.Add("Полное наименование", nameCompany);
                resultB1.Add("Сокращенное наименование", nameCompany);
                resultB1.Add("Иное наименование", "");
                resultB1.Add("Признак смены наименования", "0");
                resultB1.Add("Полное наименование до его смены", "");

                resultB1 = resultB1.ToUpper();

                resultData.Add($"Наименование юридического лица {counterGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>("B1_NAME", resultB1));

                #endregion

                #region Информация о составной части информационного отчета Адрес юридического лица в пределах его места нахождения и контактная информация 2 из кредитной истории

                Dictionary<string, string> resultB2 = new Dictionary<string, string>();
                // The country code is a fixed literal rather than a value read from the address
                // section.
                resultB2.Add("Код страны по ОКСМ", "643");
                resultB2.Add("Наименование иной страны", "");
                // The FIAS number and e-mail are lowercased. Street and building are uppercased,
                // and house, block and office are uppercased with spaces removed. Example: a house
                // value "12 b" becomes "12B", while a street "main st" becomes "MAIN ST". The
                // OKATO code is stored unchanged.
                resultB2.Add("Номер адреса в ФИАС", nbki2Contract?.ClientAddressFias?.ToLower() ?? "");
                resultB2.Add("Код населенного пункта по ОКАТО", nbki2Contract?.CientAddressCityOkato ?? "");
                resultB2.Add("Иной населенный пункт", "");
                resultB2.Add("Улица", adr["Улица (Street)"]?.ToUpper() ?? "");
                resultB2.Add("Дом", adr["Номер дома (House Number)"]?.ToUpper().Replace(" ", "") ?? "");
                resultB2.Add("Владение", "");
                resultB2.Add("Корпус", adr["Корпус (Block)"]?.ToUpper().Replace(" ", "") ?? "");
                resultB2.Add("Строение", adr["Строение (Building)"]?.ToUpper() ?? "");
                resultB2.Add("Помещение (офис)", adr["Квартира (Apartment)"]?.ToUpper().Replace(" ", "") ?? "");
                // Unlike the address fields, the phone number has no ?. guard, so a null value in
                // the "Телефон" section throws NullReferenceException here.
                resultB2.Add("Номер телефона", tel["Номер (Number)"].ToUpper());
                resultB2.Add("Комментарий к номеру телефона", "");
                resultB2.Add("Адрес электронной почты", nbki2Contract?.ClientEmail?.ToLower() ?? "");

                // This title has two spaces before the counter, so any lookup by title must
                // reproduce them.
                resultData.Add($"Адрес юридического лица в пределах его места нахождения и контактная информация  {counterGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>("B2_ADDR", resultB2));

                #endregion

                #region Информация о составной части информационного отчета Регистрационный номер 2 из кредитной истории

                Dictionary<string, string> resultB3 = new Dictionary<string, string>();
                // The OGRN and INN numbers both come from the "Номер документа  (ID Number)" field
                // of their own sections. No Trim is applied, and the LEI is always empty.
                resultB3.Add("Регистрационный номер", ogrn["Номер документа  (ID Number)"]);
                resultB3.Add("Идентификатор LEI", "");

                resultData.Add($"Регистрационный номер {counterGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>("B3_REGNUM", resultB3));

                #endregion

                #region Информация о составной части информационного отчета Номер налогоплательщика 2 из кредитной истории

                Dictionary<string, string> resultB4 = new Dictionary<string, string>();
                // A company always gets taxpayer code "1". In the client block the code depends on
                // whether an INN is present.
                resultB4.Add("Код номера налогоплательщика", "1");
                resultB4.Add("Номер налогоплательщика", inn["Номер документа  (ID Number)"]);

                resultData.Add($"Номер налогоплательщика {counterGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>("B4_TAXPAYERID", resultB4));

                #endregion

                #region Информация о составной части информационного отчета Документ ранее удостоверявший личность 2 из кредитной истории

                // This block carries code B5_REORG: the name-change flag is empty, the
                // reorganization flag is "0" and all predecessor fields are empty. Its title text
                // is the same as that of the client's C5 block.
                Dictionary<string, string> resultB5 = new Dictionary<string, string>();
                resultB5.Add("Признак смены наименования", "");
                resultB5.Add("Признак реорганизации", "0");
                resultB5.Add("Полное наименование до его смены или наименование лица, от которого перешли права и обязанности", "");
                resultB5.Add("Сокращенное наименование до его смены или наименование лица, от которого перешли права и обязанности", "");
                resultB5.Add("Регистрационный номер лица, от которого перешли права и обязанности", "");
                resultB5.Add("Дата правопреемства (окончания реорганизации)", "");

                resultData.Add($"Документ, ранее удостоверявший личность {counterGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>("B5_REORG", resultB5));

                #endregion

                return resultData;
            }

            /// <summary>
            /// Builds the "0_GROUPHEADER" block. Unlike the other generators, the title is
            /// sectionName as given, with no counter appended. Every argument, including the group
            /// number and the event date, is a string stored unchanged, so formatting is left to
            /// the caller.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_GROUPHEADER(string sectionName,
                                                                                        string countGroupHeader,
                                                                                        string numEvent,
                                                                                        string codeOperation,
                                                                                        string comment,
                                                                                        string dateEvent)
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultHeader = new Dictionary<string, string>();

                resultHeader.Add("Порядковый номер группы в документе (файле)", countGroupHeader);
                resultHeader.Add("Номер события, вследствие которого сформирована данная группа блоков", numEvent);
                resultHeader.Add("Код операции, в рамках которой сформирована группа блоков показателей", codeOperation);
                resultHeader.Add("Комментарий с пояснением причины представления группы блоков показателей.", comment);
                resultHeader.Add("Дата события, вследствие которого сформирована данная группа блоков", dateEvent);

                resultData.Add(sectionName, new KeyValuePair<string, Dictionary<string, string>>("0_GROUPHEADER", resultHeader));

                return resultData;
            }

            /// <summary>
            /// Returns one entry with the deal UID under the block code from key, which defaults to
            /// "C17_UID". The deal number is always empty, and contractUid is stored as passed,
            /// including null.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_C17_UID(int countGroupHeader, string contractUid,
                                                                                         string key = "C17_UID")
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultC17 = new Dictionary<string, string>();

                resultC17.Add("УИд сделки", contractUid);
                resultC17.Add("Номер сделки", "");

                resultData.Add($"Уникальный идентификатор договора (сделки) {countGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>(key, resultC17));

                return resultData;
            }

            /// <summary>
            /// The field map is empty, so the block code from key (default "DELETE") and the titled
            /// counter are the entry's only content.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_DELETE(int countGroupHeader,
                                                                                         string key = "DELETE")
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultDelete = new Dictionary<string, string>();

                resultData.Add($"Полное удаление сделки {countGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>(key, resultDelete));

                return resultData;
            }

            /// <summary>
            /// Builds the general deal block, where isLeasing picks each coded value and isLegal
            /// drops two fields. Example: isLeasing false and isLegal false give participation "1",
            /// type "1", kind "99", purpose "19", consumer flag "1", source monetary flag "1" and
            /// creditor kind "2". isLeasing true and isLegal true give "4", "2", "", "18", source
            /// flag "0", with the consumer flag and creditor kind fields absent.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_C18_TRADE(DateTime dateContractOpen,
                                                                                          DateTime dateContractClose,
                                                                                          int countGroupHeader,
                                                                                          string sumCredit, 
                                                                                          string currencyCode,
                                                                                          bool isLeasing,
                                                                                          string keyTrade = "C18_TRADE",
                                                                                          bool isLegal = false, 
                                                                                          bool renderAccountAmount = false)
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultC18 = new Dictionary<string, string>();

                resultC18.Add("Код вида участия в сделке", isLeasing ? "4" : "1");
                // The deal date and the date the obligation arose both come from dateContractOpen;
                // only the termination date uses dateContractClose.
                resultC18.Add("Дата совершения сделки", dateContractOpen.ToShortDateString());
                resultC18.Add("Код типа сделки", isLeasing ? "2" : "1");
                resultC18.Add("Код вида займа (кредита)", isLeasing ? "" : "99");
                resultC18.Add("Код цели займа (кредита)", isLeasing ? "18" : "19");
                // When isLegal is true, the key is missing from the map altogether rather than
                // present with an empty value. The same holds for the creditor kind below.
                if(!isLegal)
                    resultC18.Add("Признак потребительского кредита (займа)", isLeasing ? "0" : "1");
                resultC18.Add("Признак использования платежной карты", "0");
                resultC18.Add("Признак возникновения обязательства в результате новации", "0");
                resultC18.Add("Признак денежного обязательства источника", isLeasing ? "0" : "1");
                resultC18.Add("Признак денежного обязательства субъекта", "1");
                resultC18.Add("Дата прекращения обязательства субъекта по условиям сделки", dateContractClose.ToShortDateString());
                if(!isLegal)
                    resultC18.Add("Код вида кредитора – заимодавца", isLeasing ? "6" : "2");
                resultC18.Add("Признак возникновения обязательства в результате получения части прав кредитора от другого лица", "0");
                // The credit line, floating rate and partial transfer flags are fixed at "0", and
                // the fields that depend on them are empty.
                resultC18.Add("Признак кредитной линии", "0");
                resultC18.Add("Код типа кредитной линии", "");
                resultC18.Add("Признак плавающей (переменной) процентной ставки", "0");
                resultC18.Add("Признак частичной передачи прав кредитора другому лицу", "0");
                resultC18.Add("УИд сделки, по которой права кредитора частично переданы другому лицу", "");
                resultC18.Add("Дата возникновения обязательства субъекта", dateContractOpen.ToShortDateString());

                resultData.Add($"Общие сведения о сделке {countGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>(keyTrade, resultC18));

                return resultData;
            }

            /// <summary>
            /// Builds the obligation amount block. The amount is chosen by isLeasing, the currency
            /// code is passed through, the calculation date is dateContractOpen, and the
            /// secured-obligation fields stay empty.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_C19_ACCOUNTAMT(DateTime dateContractOpen,
                                                                                               DateTime dateContractClose,
                                                                                               int countGroupHeader,
                                                                                               string sumCredit, 
                                                                                               decimal sumWithPercents, 
                                                                                               decimal avansesSum, 
                                                                                               string currencyCode,
                                                                                               bool isLeasing,
                                                                                               string key = "C19_ACCOUNTAMT", 
                                                                                               bool isLegal = false, 
                                                                                               bool renderAccountAmount = false)
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultC19 = new Dictionary<string, string>();

                resultC19 = new Dictionary<string, string>();
                double obligationSum=0;
                // For a loan the amount is parsed from the sumCredit text by
                // CommonTools.GetDouble, and the two decimals are not read. For leasing it is
                // sumWithPercents plus avansesSum, added as decimal and converted to double once,
                // and sumCredit is not read. Example: leasing with 1000.50 and 200 passes 1200.50
                // on.
                if (!isLeasing)
                {
                    obligationSum = CommonTools.GetDouble(sumCredit);
                }
                else
                {
                    obligationSum = Convert.ToDouble(sumWithPercents + avansesSum);
                }
                
                // ToNbkiSum with its flag set to true turns the number into text; the application
                // block formats its requested sum with the same call.
                resultC19.Add("Сумма обязательства", ToNbkiSum(obligationSum, true));

                resultC19.Add("Валюта обязательства", currencyCode);
                resultC19.Add("Сумма обеспечиваемого обязательства", "");
                resultC19.Add("Валюта обеспечиваемого обязательства", "");
                resultC19.Add("Код типа обеспечиваемого обязательства", "");
                resultC19.Add("Дата расчета", dateContractOpen.ToShortDateString());
                resultC19.Add("УИд сделки, в результате которой возникло обеспечиваемое обязательство", "");

                resultData.Add($"Сумма и валюта обязательства {countGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>(key, resultC19));

                return resultData;
            }

            /// <summary>
            /// Builds the full cost block. Every '.' in sumInPercentYear becomes ',', so "25.75" is
            /// written "25,75", and a null value throws NullReferenceException. sumInCurrency is
            /// stored unchanged, and the calculation date is dateContractOpen.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_C22_OVERALLVAL(int countGroupHeader, 
                                                                                              DateTime dateContractOpen, 
                                                                                              string sumInPercentYear, 
                                                                                              string sumInCurrency)
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultC22 = new Dictionary<string, string>();

                resultC22.Add("Полная стоимость кредита (займа) в процентах годовых", sumInPercentYear.Replace('.', ','));
                resultC22.Add("Полная стоимость кредита (займа) в денежном выражении", sumInCurrency);
                resultC22.Add("Дата расчета полной стоимости кредита (займа)", dateContractOpen.ToShortDateString());

                resultData.Add($"Полная стоимость потребительского кредита (займа) {countGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>("C22_OVERALLVAL", resultC22));

                return resultData;
            }

            /// <summary>
            /// The funding date is dateContractOpen and the tranche number is always empty. The
            /// block code comes from keyFUNDDATE.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_C24_FUNDDATE(int countGroupHeader,
                                                                                           DateTime dateContractOpen,
                                                                                           string keyFUNDDATE = "C24_FUNDDATE")
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultC24 = new Dictionary<string, string>();

                resultC24.Add("Дата передачи финансирования субъекту или возникновения обеспечения исполнения обязательства", dateContractOpen.ToShortDateString());
                resultC24.Add("Порядковый номер транша", "");

                resultData.Add($"Дата передачи финансирования субъекту или возникновения обеспечения исполнения обязательства {countGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>(keyFUNDDATE, resultC24));

                return resultData;
            }

            /// <summary>
            /// Builds the source's non-monetary obligation block. The collateral name and code are
            /// trimmed, with null becoming "". The property code is a fixed literal, the transfer
            /// date is contractOpenDate, and the object field is empty.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_C30_SOURCENONMONETOBLIG(int countGroupHeader, DateTime contractOpenDate,
                                                                                                       string collateralCode, string collateralName,
                                                                                                       string keySOURCENONMONETOBLIG = "C30_SOURCENONMONETOBLIG")
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultC30 = new Dictionary<string, string>();

                resultC30.Add("Предмет обязательства", collateralName?.Trim() ?? "");
                resultC30.Add("Код предоставляемого имущества", "2.2");
                resultC30.Add("Объект предоставления", "");
                resultC30.Add("Дата передачи имущества субъекту", contractOpenDate.ToShortDateString());
                resultC30.Add("Идентификационный код предоставляемого имущества", collateralCode?.Trim() ?? "");
                
                resultData.Add($"Сведения о неденежном обязательстве источника {countGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>(keySOURCENONMONETOBLIG, resultC30));

                return resultData;
            }

            /// <summary>
            /// All five fields are constants. Only the title counter and the block code from
            /// keySUBJECTNONMONETOBLIG vary between calls.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_C31_SUBJECTNONMONETOBLIG(int countGroupHeader,
                                                                                                  string keySUBJECTNONMONETOBLIG = "C31_SUBJECTNONMONETOBLIG")
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultC31 = new Dictionary<string, string>();

                resultC31.Add("Предмет обязательства", "-");
                resultC31.Add("Объект предоставления", "");
                resultC31.Add("Порядок исполнения обязательства", "без льготного периода");
                resultC31.Add("Признак ненадлежащего исполнения обязательства", "0");
                resultC31.Add("Код полученного имущества", "2");

                resultData.Add($"Сведения об условиях платежей {countGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>(keySUBJECTNONMONETOBLIG, resultC31));

                return resultData;
            }

            /// <summary>
            /// The rate is parsed by CommonTools.GetDecimal and formatted with "0.00", which gives
            /// two decimal places and the current culture's separator. Replacing '.' with ',' then
            /// makes the output comma-separated either way. Example: if GetDecimal yields 12.5, the
            /// field becomes "12,50".
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_C54_OBLIGACCOUNT(int countGroupHeader, string sumInPercentYear,
                                                                                         string keyOBLIGACCOUNT = "C54_OBLIGACCOUNT")
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultC54 = new Dictionary<string, string>();

                resultC54.Add("Признак учета обязательства", "1");
                resultC54.Add("Процентная ставка", CommonTools.GetDecimal(sumInPercentYear).ToString("0.00").Replace(".", ","));
                resultC54.Add("Сумма обязательства, учтенная на внебалансовых счетах", "");
                resultC54.Add("Признак льготного финансирования с государственной поддержкой", "0");
                resultC54.Add("Информация о программе государственной поддержки", "");

                resultData.Add($"Сведения об учете обязательства {countGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>(keyOBLIGACCOUNT, resultC54));

                return resultData;
            }

            /// <summary>
            /// Builds the application block. The participation code follows isLeasing as in the
            /// deal block, and the requested sum goes through ToNbkiSum with the flag true.
            /// contractUid, currencyCode, codeSource and stage are stored unchanged.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_C55_APPLICATION(int countGroupHeader,
                                                                                            string contractSum,
                                                                                            string currencyCode,
                                                                                            string contractUid,
                                                                                            DateTime dateContractOpen,
                                                                                            string codeSource,
                                                                                            string stage,
                                                                                            bool isLeasing,
                                                                                            string key = "C55_APPLICATION")
            {
                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                Dictionary<string, string> resultC55 = new Dictionary<string, string>();

                // Only ordinary spaces are removed before parsing, so "1 500 000" becomes
                // "1500000". A null contractSum throws NullReferenceException at Replace.
                // GetDecimal receives 0 as its second argument.
                decimal sum = CommonTools.GetDecimal(contractSum.Replace(" ", ""), 0);

                resultC55.Add("Код вида участия в сделке", isLeasing ? "4" : "1");
                
                resultC55.Add("Сумма запрошенного займа (кредита), лизинга или обеспечения", ToNbkiSum(sum, true));
                resultC55.Add("Запрошенная валюта обязательства", currencyCode);
                resultC55.Add("УИд обращения", contractUid);
                resultC55.Add("Дата обращения", dateContractOpen.ToShortDateString());
                resultC55.Add("Код источника", codeSource);
                // The application method code is the fixed literal "6".
                resultC55.Add("Код способа обращения", "6");
                // Both the offer approval end and the review end are dateContractOpen plus five
                // days. The stage transition date is dateContractOpen itself, so all three dates
                // shift together with the open date.
                resultC55.Add("Дата окончания действия одобрения обращения (оферты кредитора)", dateContractOpen.AddDays(5).ToShortDateString());
                resultC55.Add("Дата окончания срока рассмотрения обращения", dateContractOpen.AddDays(5).ToShortDateString());
                // The purpose and application kind codes are chosen by isLeasing: "18" and "10"
                // for leasing, "99" and "7" otherwise.
                resultC55.Add("Код цели запрошенного займа (кредита)", isLeasing ? "18" : "99");
                resultC55.Add("Код стадии рассмотрения обращения", stage);
                resultC55.Add("Дата перехода обращения в текущую стадию рассмотрения", dateContractOpen.ToShortDateString());
                resultC55.Add("Код вида обращения", isLeasing ? "10" : "7");
                resultC55.Add("Номер обращения", "");
                
                resultData.Add($"Сведения об обращении субъекта к источнику с предложением совершить сделку {countGroupHeader}",
                               new KeyValuePair<string, Dictionary<string, string>>(key, resultC55));

                return resultData;
            }

            /// <summary>
            /// Builds the participation block. The participation and loan kind codes follow
            /// isLeasing exactly as in the deal block. hasDurationDedlay and hasContractClose
            /// become "1" or "0" flags, and the funding date is dateContractOpen.
            /// </summary>
            public static Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKI_2_C56_OBLIGPARTTAKE(int countGroupHeader,
                                                                                               string contractUid,
                                                                                               DateTime dateContractOpen,
                                                                                               bool isLeasing,
                                                                                               bool hasDurationDedlay, 
                                                                                               bool hasContractClose,
                                                                                               string keyOBLIGPARTTAKE = "C56_OBLIGPARTTAKE")
            {
                var resultData = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                var resultC56 = new Dictionary<string, string>();

                resultC56.Add("Код вида участия в сделке", isLeasing ? "4" : "1");
                resultC56.Add("Код вида займа (кредита)", isLeasing ? "" : "99");
                resultC56.Add("УИд сделки", contractUid);
                resultC56.Add("Дата передачи финансирования субъекту или возникновения обеспечения исполнения обязательства", dateContractOpen.ToShortDateString());
                resultC56.Add("Признак просрочки должника более 90 дней", hasDurationDedlay ? "1" : "0");
                resultC56.Add("Признак прекращения обязательства", hasContractClose ? "1" : "0");

                resultData.Add($"Сведения об участии в обязательстве, по которому формируется КИ {countGroupHeader}", new KeyValuePair<string, Dictionary<string, string>>(keyOBLIGPARTTAKE, resultC56));

                return resultData;
            }

            /// <summary>
            /// The contract's other fields as stored: JSON of XLContractOtherFields in the
            /// "ContractOtherFields" property (as a request keeps "RequestOtherFields").
            /// </summary>
            public string ContractOtherFieldsString
            {
                get { return GetStringPropertyValue("ContractOtherFields"); }
                // The setter only writes the stored string and leaves _contractOtherFields alone.
                // Once ContractOtherFields has been read, a later assignment here does not change
                // the cached object returned by that getter.
                set { SetProperty("ContractOtherFields", value); }
            }

            /// <summary>
            /// On first read the getter builds the object and caches it in _contractOtherFields;
            /// later reads return that same cached instance without reparsing the string.
            /// </summary>
            public Dogovor.XLContractOtherFields ContractOtherFields
            {
                get
                {
                    if (_contractOtherFields == null)
                    {
                        // A null or empty stored string yields a new default object instead of a
                        // parse attempt.
                        if (String.IsNullOrEmpty(ContractOtherFieldsString))
                        {
                            _contractOtherFields = new Dogovor.XLContractOtherFields();
                        }
                        else
                        {
                            // Deserialization uses Config.JsonDateFormatSettings for dates.
                            // Malformed JSON makes JsonConvert throw, and text that deserializes
                            // to null, such as "null", reaches the explicit exception below.
                            _contractOtherFields = JsonConvert.DeserializeObject(ContractOtherFieldsString, typeof(Dogovor.XLContractOtherFields), DRADELIN.Base.Config.JsonDateFormatSettings) as Dogovor.XLContractOtherFields;
                            if (_contractOtherFields == null)
                                throw new Exception("не удалось десериализовать поле ContractOtherFields");
                        }
                    }

                    return _contractOtherFields;
                }
            }
        }
    }
}
