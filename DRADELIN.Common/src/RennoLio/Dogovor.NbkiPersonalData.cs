/*
 * Builds the client's personal-data blocks for the credit bureau export and copies contact and
 * registration details onto the export contract model. Each block is added to `result` under a
 * readable label, paired with a segment tag such as ID01, NA01, AD01, BU01 or PN01, and holds an
 * ordered set of named fields. Private persons and individual entrepreneurs get document, name,
 * address and optional OGRNIP blocks, while companies get OGRN, INN, company, address and phone
 * blocks; any other legal type adds nothing. Missing mandatory data throws, leaving blocks already
 * added in `result`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base = DRADELIN.Base;
using Common = DRADELIN.Common;

namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo : Base.Dogovors.BaseDogovor
        {
            /// <summary>
            /// Формирует блок с персональными Клиента для отправки в бюро через экспорт 2.0
            /// </summary>
            /// <param name="client"></param>
            /// <param name="modelNbki2Contract"></param>
            /// <param name="result"></param>
            private void CollectPersonalDataForNBKI(Base.Clients.ClientInfo client, Common.Contracts.NbkiExport2.ModelNbki2Contract modelNbki2Contract, Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> result)
            {
                // Shared date format for the person branch, so 5 March 2020 is written as
                // "20200305".
                string dtFormat = "yyyyMMdd";

                // Individual entrepreneurs go through the person branch too, and later get an
                // extra ID02 block with their OGRNIP.
                if (client.LegalClientType == Base.Contacts.ClientLegalStatusTypes.Person || client.LegalClientType == Base.Contacts.ClientLegalStatusTypes.PersonIe)
                {// Физ лицо
                    // The main document feeds the number, issuer, birthplace and registration
                    // address below, so it is required up front.
                    if (client.MainPassport == null)
                        throw new Exception("основной документ не задан");
                    var mainDoc = client.MainPassport;

                    // Stays null for non-citizens, so the later `passport?.` reads fall back to
                    // empty strings or the minimum system date.
                    Base.Classes.PassportFull passport = null;
                    if (client.IsCitizenshipRF)
                    {
                        passport = client.Passpost;
                        // For citizens the series must be exactly four digits and the number
                        // exactly six, so "4510" / "123456" pass but "45 10" or a seven-digit
                        // number throws.
                        if (!System.Text.RegularExpressions.Regex.IsMatch(passport.Series, @"^\d{4}$")
                            || !System.Text.RegularExpressions.Regex.IsMatch(passport.Number, @"^\d{6}$"))
                        {
                            throw new Exception("некорректные серия и номер паспорта");
                        }
                    }

                    var dataDoc = new Dictionary<string, string>();
                    string typeIDCode = "";
                    string docName = "";
                    // The type code depends on citizenship first and then on the main document
                    // type; an unknown type for a non-citizen throws instead of sending an empty
                    // code.
                    if (client.IsCitizenshipRF)
                    {
                        typeIDCode = "21";// Код иного документа с фотографией ---> Внутренний паспорт РФ
                    }
                    else
                    {
                        switch (client.MainPassport.DocumentType)
                        {
                            case Base.Classes.PassportType.Residence:
                                // Only the residence permit sets a document name; the other cases
                                // leave `docName` as an empty string.
                                typeIDCode = "999";
                                docName = "Вид на жительство";
                                break;
                            case Base.Classes.PassportType.Foregin:
                                typeIDCode = "31";
                                break;
                            default:
                                throw new Exception("неизвестный тип документа");
                        }
                    }

                    dataDoc.Add("Тип ID (ID Type)", typeIDCode);// Код типа документа
                    dataDoc.Add("Наименование иного документа", docName);
                    // Series comes from the domestic passport only, so non-citizens always send an
                    // empty series.
                    dataDoc.Add("Номер серии (Series Number)", passport?.Series ?? "");// Серия документа
                    string citizenshipCode = "";
                    if (client.IsCitizenshipRF)
                    {
                        // Citizens get a fixed country code without a dictionary lookup.
                        citizenshipCode = "643";
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(client.MainPassport.Citizenship))
                            throw new Exception("гражданство не задано");
                        // Lookup ignores case on both sides but trims only the client's value, so
                        // " Германия " matches a dictionary name of "Германия"; the first match
                        // wins.
                        var citizenshipFromDict = DRADELIN.Base.Dictionaries.VirtualDictionaries.VirtualDictItemListFactory.GetListByType(DRADELIN.Base.Dictionaries.VirtualDictionaries.VirtualDictItemListFactory.AvailableLists.OksmList).FirstOrDefault(x => x.Name.ToLower() == client.MainPassport.Citizenship.ToLower().Trim());
                        if (citizenshipFromDict == null)
                            throw new Exception("значение справочника ОКСМ для гражданства '" + client.MainPassport.Citizenship + "' не задан");
                        citizenshipCode = citizenshipFromDict.Code;
                    }
                    dataDoc.Add("Код страны гражданства по ОКСМ", citizenshipCode);
                    // The number is always taken from the main document, even for citizens whose
                    // series came from `Passpost`.
                    dataDoc.Add("Номер документа  (ID Number)", mainDoc.Number);// Номер документа
                    var issDt = OBBELOR.Libs.DateTime2.MinSystemDate;
                    if (client.IsCitizenshipRF)
                    {
                        // Citizens use the passport issue date, falling back to the minimum system
                        // date if no passport object exists; everyone else uses the main
                        // document's registry date.
                        issDt = passport?.IssuedDate ?? OBBELOR.Libs.DateTime2.MinSystemDate;
                    }
                    else
                    {
                        issDt = mainDoc.RegistryDate;
                    }
                    dataDoc.Add("Когда выдан (Issue Date)", issDt.ToString(dtFormat));

                    // The issuing place is taken from the main document even when the other
                    // passport fields come from `Passpost`.
                    dataDoc.Add("Кем выдан (Issue Authority)", mainDoc.IssuedPlace);// Кем выдан
                    // These keys are sent with empty values; they are kept so the block still has
                    // every field.
                    dataDoc.Add("Где выдан (Issue Location)", "");// Где выдан (не используется)
                    dataDoc.Add("Старый номер документа (Old ID Number)", "");// Старый номер документа (не используется)
                    // Subdivision code exists only on the domestic passport, so non-citizens send
                    // "".
                    dataDoc.Add("Код подразделения (Series Number)", passport?.IssuedPlaceNo ?? "");// Код подразделения

                    DateTime? validDate = null;
                    // Expiration date is read only for residence permits and foreign passports;
                    // any other main document type leaves it null and the field empty.
                    switch (mainDoc.DocumentType)
                    {
                        case Base.Classes.PassportType.Residence:
                            validDate = client.PasspostResidence?.ExpirationDate;
                            break;
                        case Base.Classes.PassportType.Foregin:
                            validDate = client.PasspostForegin?.ExpirationDate;
                            break;
                        default:
                            break;
                    }
                    // Пустые даты не отправляем
                    if (validDate.HasValue && validDate!= null && validDate == OBBELOR.Libs.DateTime2.MinSystemDate)
                        validDate = null; // Пустые даты не отправляем
                    dataDoc.Add("Дата окончания срока действия документа", validDate.HasValue ? validDate.Value.ToString(dtFormat) : "");
                    // Dictionary.Add throws if the label is already present, so `result` must not
                    // already hold these labels when the method is called.
                    result.Add("Документ", new KeyValuePair<string, Dictionary<string, string>>("ID01", dataDoc));

                    // Если ИП, то отдельная строка с ОГРНИП в блоке с документами клиента
                    if (client.LegalClientType == Base.Contacts.ClientLegalStatusTypes.PersonIe)
                    {
                        // OGRNIP is sent as a second identity block of type 33 with only the
                        // number filled.
                        var nbkiUdlIp = new Dictionary<string, string>();
                        nbkiUdlIp.Add("Тип ID (ID Type)", "33");
                        nbkiUdlIp.Add("Номер серии (Series Number)", "");
                        nbkiUdlIp.Add("Номер документа  (ID Number)", client.OgrnIp);
                        nbkiUdlIp.Add("Когда выдан (Issue Date)", "");
                        nbkiUdlIp.Add("Кем выдан (Issue Authority)", "");
                        // Unused fields get numbered suffixes because the dictionary keys must be
                        // unique.
                        nbkiUdlIp.Add("Поле не используется.", "");
                        nbkiUdlIp.Add("Поле не используется 1.", "");
                        // This block is added before the OGRNIP emptiness check below, so a
                        // missing OGRNIP throws with this block already in `result`.
                        result.Add("ОГРНИП", new KeyValuePair<string, Dictionary<string, string>>("ID02", nbkiUdlIp));

                        // Также нужно заполнить юр. признак о том - кредитор ли это ИП
                        // заполняется в карточке клиента в окне "Регистрация и налогообложение" - это поле "Регистрация ИП осуществлена"
                        modelNbki2Contract.IsIndividual = true;

                        if (string.IsNullOrEmpty(client.OgrnIp))
                            throw new Exception("не указан огрнип клиента");
                        // The contract model needs both the OGRNIP and its assignment date; either
                        // one missing throws.
                        modelNbki2Contract.OGRNIP = client.OgrnIp;

                        if (client.CompanyRegistrationDate != null)
                            modelNbki2Contract.DateOGRNIP = client.CompanyRegistrationDate.Value;
                        else
                            throw new Exception("не указана дата присвоения ОГРНИП");
                    }

                    // Общие данные о клиенте
                    var dataClient = new Dictionary<string, string>();
                    // Each name part is trimmed, and a missing FIO or part is sent as an empty
                    // string instead of throwing.
                    dataClient.Add("Фамилия  (Surname)", client.FIO?.LastName?.Trim() ?? "");// Фамилия
                    dataClient.Add("Отчество (Patronymic Name)", client.FIO?.MiddleName?.Trim() ?? "");// Отчество
                    dataClient.Add("Имя (First Name)", client.FIO?.FirstName?.Trim() ?? "");// Имя
                    dataClient.Add("Поле не используется.", "");
                    dataClient.Add("Дата рождения (Date of Birth)", client.Birthday.ToString(dtFormat));// Дата рождения
                    // Birthplace is trimmed and then passed through ReSpace.
                    dataClient.Add("Место рождения (Place of Birth)", OBBELOR.Libs.Text.ClearAndReplace.ReSpace(mainDoc.Birthplace.Trim()));// Место рождения
                    // If no country code is set for the birthplace, "999" is sent.
                    var birthplaceCode = client.MainPassport.BirthplaceOKCMCode;
                    if (string.IsNullOrEmpty(birthplaceCode))
                        birthplaceCode = "999";
                    dataClient.Add("Код страны по ОКСМ", birthplaceCode);//## страна рождения
                    dataClient.Add("Поле не используется 1.", "");
                    dataClient.Add("Поле не используется 2.", "");
                    dataClient.Add("Поле не используется 3.", "");
                    dataClient.Add("Примечания  (Remarks)", "");
                    dataClient.Add("Фамилия до изменения (Old Surname)", "");
                    dataClient.Add("Имя до изменения (Old First Name)", "");
                    result.Add("Клиент", new KeyValuePair<string, Dictionary<string, string>>("NA01", dataClient));

                    // Адрес регистрации
                    var address1 = new Dictionary<string, string>();
                    // The second argument is the address type passed on to BuildNBKIAddress: "1"
                    // here, "2" for the living address, "3" and "4" for a company's legal and
                    // actual addresses.
                    BuildNBKIAddress(address1, "1", mainDoc.RegisterAddress);
                    result.Add("Адрес регистрации", new KeyValuePair<string, Dictionary<string, string>>("AD01", address1));

                    // The INN is kept only if it is exactly 10 or 12 digits, e.g. "7707083893"
                    // passes while "123" or a value with spaces is replaced by "".
                    System.Text.RegularExpressions.Regex regInn = new System.Text.RegularExpressions.Regex(@"^(\d{12}|\d{10})$");
                    bool isValid = regInn.Match(client.INN).Success;
                    modelNbki2Contract.ClientINN = isValid ? client.INN : "";

                    var cellphone = "";
                    var mPhone = client.Phones?.MainPhone;
                    if (mPhone != null)
                    {
                        // International numbers keep their original text stripped of spaces,
                        // dashes, brackets and plus signs, so "+49 (30) 123-45" becomes
                        // "493012345"; domestic numbers use the already cleared form.
                        if (mPhone.International)
                        {
                            cellphone = mPhone.OriginalPhone;
                            // Для заграничных телефонов нужно очистить от ненужных символов
                            if (!string.IsNullOrEmpty(cellphone))
                            {
                                cellphone = cellphone.Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "").Replace("+", "");
                            }
                        }
                        else
                        {
                            cellphone = mPhone.ClearingPhone;
                        }
                    }
                    // With no main phone the model gets an empty string.
                    modelNbki2Contract.ClientPhone = cellphone;

                    // The email is kept only if it contains "@"; a null or empty email is passed
                    // through unchanged.
                    modelNbki2Contract.ClientEmail = client.Email;
                    if (!string.IsNullOrEmpty(modelNbki2Contract.ClientEmail))
                    {
                        if (!modelNbki2Contract.ClientEmail.Contains("@"))
                            modelNbki2Contract.ClientEmail = "";
                    }

                    // Регион прописки
                    if (mainDoc.RegisterAddress != null)
                    {
                        modelNbki2Contract.CientAddressCityOkato = mainDoc.RegisterAddress.okato;
                        // The street FIAS id is preferred over the city id, and both are
                        // lowercased; having neither throws.
                        if (!string.IsNullOrEmpty(mainDoc.RegisterAddress.street_fias_id))
                            modelNbki2Contract.ClientAddressFias = mainDoc.RegisterAddress.street_fias_id.ToLower();
                        else if (!string.IsNullOrEmpty(mainDoc.RegisterAddress.CityFiasId))
                            modelNbki2Contract.ClientAddressFias = mainDoc.RegisterAddress.CityFiasId.ToLower();
                        else
                            throw new Exception("адрес регистрации распознан некорректно, нет кода фиас");
                    }

                    // Адрес реального проживания
                    if (string.IsNullOrEmpty(client.LeavingPlaceValue.City))
                    {
                        var address2 = new Dictionary<string, string>();
                        BuildNBKIAddress(address2, "2", mainDoc.RegisterAddress);
                        result.Add("Адрес фактического местожительства", new KeyValuePair<string, Dictionary<string, string>>("AD02", address2));
                    }
                    else
                    {
                        var address2 = new Dictionary<string, string>();
                        BuildNBKIAddress(address2, "2", client.LeavingPlaceValue);
                        result.Add("Адрес проживания", new KeyValuePair<string, Dictionary<string, string>>("AD02", address2));
                    }
                }
                else if (client.LegalClientType == Base.Contacts.ClientLegalStatusTypes.Company)
                {// Юрлицо
                    // A company must have at least one phone, because the PN01 block below reads
                    // the first phone.
                    if (client.Phones.List.Count() == 0)
                    {
                        throw new Exception("не задан телефон для компании " + client.CompanyName);
                    }

                    // Unlike the person branch, the company email is copied without the "@" check.
                    modelNbki2Contract.ClientEmail = client.Email;
                    modelNbki2Contract.IsCompany = true;

                    // Регион прописки
                    if (client.CompanyRegisterAddress != null)
                    {
                        // Same FIAS preference as for persons, but a missing legal address is an
                        // error here.
                        modelNbki2Contract.CientAddressCityOkato = client.CompanyRegisterAddress.okato;
                        if (!string.IsNullOrEmpty(client.CompanyRegisterAddress.street_fias_id))
                            modelNbki2Contract.ClientAddressFias = client.CompanyRegisterAddress.street_fias_id.ToLower();
                        else if (!string.IsNullOrEmpty(client.CompanyRegisterAddress.CityFiasId))
                            modelNbki2Contract.ClientAddressFias = client.CompanyRegisterAddress.CityFiasId.ToLower();
                        else
                            throw new Exception("адрес регистрации распознан некорректно, нет кода фиас");
                    }
                    else
                    {
                        throw new Exception("не удалось получить юридический адрес компании " + client.CompanyName + ". Проверьте - распознан ли адрес регистрации в карточке клиента!");
                    }


                    // Документ №1 - ОГРН
                    var dataOgrn = new Dictionary<string, string>();
                    // OGRN goes in as ID01 with type 34, and INN as ID02 with type 81; the company
                    // INN is not validated against the digit pattern used for persons.
                    dataOgrn.Add("Тип ID (ID Type)", "34");
                    dataOgrn.Add("Номер серии (Series Number)", "");
                    dataOgrn.Add("Номер документа  (ID Number)", client.CompanyOgrn);
                    // The registration date is optional here and becomes an empty string when
                    // missing, whereas for individual entrepreneurs it is mandatory.
                    if (client.CompanyRegistrationDate != null)
                        dataOgrn.Add("Когда выдан (Issue Date)", client.CompanyRegistrationDate.Value.ToString("yyyyMMdd"));
                    else
                        dataOgrn.Add("Когда выдан (Issue Date)", "");
                    dataOgrn.Add("Кем выдан (Issue Authority)", "");
                    dataOgrn.Add("Поле не используется.", "");
                    dataOgrn.Add("Поле не используется 1.", "");
                    result.Add("ОГРН", new KeyValuePair<string, Dictionary<string, string>>("ID01", dataOgrn));

                    // Документ №2 - ИНН
                    var dataInn = new Dictionary<string, string>();
                    dataInn.Add("Тип ID (ID Type)", "81");
                    dataInn.Add("Номер серии (Series Number)", "");
                    dataInn.Add("Номер документа  (ID Number)", client.INN);
                    dataInn.Add("Когда выдан (Issue Date)", "");
                    dataInn.Add("Кем выдан (Issue Authority)", "");
                    dataInn.Add("Поле не используется.", "");
                    dataInn.Add("Поле не используется 1.", "");
                    result.Add("ИНН", new KeyValuePair<string, Dictionary<string, string>>("ID02", dataInn));

                    // Общие данные о компании
                    var dataClient = new Dictionary<string, string>();
                    // Only the display name is filled; the remaining company fields are sent
                    // empty.
                    dataClient.Add("Полное наименование юрлица, включая организационно-правовую форму (Business Name)", client.DisplayName);
                    dataClient.Add("Поле не используется.", "");
                    dataClient.Add("Статус предприятия (Business Status)", "");
                    dataClient.Add("Дата определения статуса (Date of Status)", "");
                    dataClient.Add("ОКПО (OKPO)", "");
                    dataClient.Add("ОКОНХ (OKONH)", "");
                    dataClient.Add("ОКВЭД (OKVED)", "");
                    dataClient.Add("OKATO (OKATO)", "");
                    dataClient.Add("ОКОГУ (OKOGU)", "");
                    dataClient.Add("ОКФС (OKFS)", "");
                    dataClient.Add("ОКОПФ (OKOPF)", "");
                    dataClient.Add("Код причины постановки на учет (КПП) (Tax Registration Reason (KPP))", "");
                    dataClient.Add("Поле не используется 1.", "");
                    dataClient.Add("Поле не используется 2.", "");
                    dataClient.Add("Поле не используется 3.", "");
                    dataClient.Add("Сокращенное наименование предприятия  (Abbreviated Business Name)", "");
                    dataClient.Add("Название предприятия до изменения (Old Business Name)", "");
                    dataClient.Add("ОКПО до изменения (Old OKPO)", "");
                    dataClient.Add("ОКАТО до изменения (Old OKATO)", "");
                    dataClient.Add("Код КПП до изменения (Old KPP)", "");
                    dataClient.Add("Сокращенное наименование предприятия до изменения (Old Abbreviated Business Name)", "");
                    dataClient.Add("Фирменное наименование предприятия (Trademark name)", "");
                    dataClient.Add("Наименование на одном из языков РФ (Other RF language name)", "");
                    dataClient.Add("Наименование на иностранном языке (Foreign language name)", "");
                    result.Add("Компания", new KeyValuePair<string, Dictionary<string, string>>("BU01", dataClient));

                    // Адрес регистрации
                    var address1 = new Dictionary<string, string>();
                    BuildNBKIAddress(address1, "3", client.CompanyRegisterAddress);
                    result.Add("Юридический адрес", new KeyValuePair<string, Dictionary<string, string>>("AD01", address1));

                    // Адрес проживания
                    var address2 = new Dictionary<string, string>();
                    // The actual address uses the company's fact address with type "4" and is not
                    // checked for null before building.
                    BuildNBKIAddress(address2, "4", client.CompanyFactAddress);
                    result.Add("Фактический адрес", new KeyValuePair<string, Dictionary<string, string>>("AD02", address2));

                    // Stripping runs only if the number contains a bracket, plus or dash; a number
                    // with only spaces is cleaned of spaces in the length branch below.
                    string phoneStr = client.Phones.FirstPhone.OriginalPhone;
                    if (client.Phones.FirstPhone.OriginalPhone.Contains("(") || client.Phones.FirstPhone.OriginalPhone.Contains(")") || client.Phones.FirstPhone.OriginalPhone.Contains("+") || client.Phones.FirstPhone.OriginalPhone.Contains("-"))
                    {
                        phoneStr = client.Phones.FirstPhone.OriginalPhone.Replace("+", "").Replace("(", "").Replace(")", "").Replace("-", "").Replace(" ", "");
                    }

                    // Numbers longer than 10 characters keep their last 10 characters behind a
                    // leading "8": "+7 (495) 123-45-67" becomes "74951234567" and then
                    // "84951234567", and "495 123 45 67" becomes "4951234567" and then
                    // "84951234567".
                    if (phoneStr.Length > 10)
                    {
                        var countryCode = phoneStr.Replace(" ", "").Replace("-", "");
                        if (countryCode.Length > 10)
                        {
                            countryCode = countryCode.Substring(countryCode.Length - 10);
                        }
                        phoneStr = "8" + countryCode;
                    }
                    else
                    {
                        // Shorter numbers are prefixed as they are, so "4951234567" becomes
                        // "84951234567" and "1234567" becomes "81234567".
                        phoneStr = "8" + phoneStr;
                    }

                    var phone_num = new Dictionary<string, string>
                        {
                            { "Номер (Number)", phoneStr},// ## чистый телефон
                            { "Тип (Type)", "1"}
                        };

                    // The company's phone is sent as a PN01 block with type "1", while person
                    // phones are written only to the contract model.
                    result.Add("Телефон", new KeyValuePair<string, Dictionary<string, string>>("PN01", phone_num));
                }
            }

        }
    }
}
