/*
 * Builds merge items for a client card and merges them with the stored client's data. MergeClient
 * loads the client by id inside a transaction, takes its merge properties, and asks
 * GetFormMerdgeItems for a keyed set of items built from the form values. It then mixes the form
 * set into the stored set and keeps only what MeanfullChanges returns. GetFormMerdgeItems can also
 * be called alone to get the form's own items without any merge.
 */
using OBBELOR.Libs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Numbers;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.MergeUtils;

namespace DRADELIN.Base.Clients.Processor
{
    /// <summary>
    /// Stateless helpers; the only shared state is what callers pass in, including an optional
    /// transaction.
    /// </summary>
    public static class MergeUtils
    {
        /// <summary>
        /// Returns null for a client id of zero or less; otherwise returns the filtered merge of
        /// the form values over the stored client's properties, keyed like the dictionary from
        /// GetFormMerdgeItems.
        /// </summary>
        public static Dictionary<string, IMergeItem> MergeClient(long clientId, ClientLegalStatusTypes legalStatus, Fio fio, DateTime dateBirthday, 
            Address livingAddress, IPassport passport, string mail, DriverLicence driverLicence,
            string codeWord,
            double discount, IDbTransaction tran = null)
        {
            //Создаем итем слияния
            Dictionary<string, IMergeItem> result = null;
            // The client lookup and the merge both run in the lambda given to
            // TransactionHelper.InTransaction together with the caller's optional tran, and the
            // lambda's t is passed on to GetById.
            TransactionHelper.InTransaction(t =>
            {
                //не могу ставить промежуточное значение, потому что оно может не отличаться.
                Dictionary<string, IMergeItem> mergeItem = null;
                // Only a positive id is looked up; an id that is not found throws instead of
                // returning null, so a stale id surfaces as an error.
                if (clientId > 0)
                {
                    var client = new ClientItemsFactory().GetById(clientId, t);
                    if (client == null) throw new Exception("переданный клиент не найден");
                    mergeItem = client.GetMergeProperties("RequestClient", true);
                }
                else
                {
                    // Leaving the lambda here skips building the form items, so result stays null
                    // and the method returns null.
                    return;//если клиент новый, то никак его не мержим с остальными(Сначала раньше всегда заполняли)
                }

                //Заносим контакты
                var queryClientItem = GetFormMerdgeItems(legalStatus, fio, dateBirthday, livingAddress, passport, mail, driverLicence, codeWord, discount, false);

                // The form set is mixed into the stored client's set under the "ClientClient"
                // label, while the stored set was taken under "RequestClient", so the two sides
                // carry different labels.
                result = queryClientItem.MixInTo(mergeItem, "ClientClient", false);
                // The null-conditional calls let a null merge stay null rather than throw.
                result = result?.MeanfullChanges(false, false, false, false, false, true, true)?.ToDictionary(x => x.Key, x => x.Value);

            }, tran);

            // Holds whatever the lambda assigned: null for a new client, otherwise the filtered
            // dictionary.
            return result;
        }

        /// <summary>
        /// метод для отделения набора данных, которые формирует форма, от тех, что получается в итоге после мержа
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, IMergeItem> GetFormMerdgeItems(ClientLegalStatusTypes legalStatus, Fio fio, DateTime dateBirthday, Address livingAddress, IPassport passport, string mail, DriverLicence driverLicence, 
            string codeWord, double discount, bool source)
        {
            // Sixteen keys are always added, even when their value is null; "PassportType" is
            // added only when a passport is given, so callers must not assume it exists.
            Dictionary<string, IMergeItem> queryClientItem = new Dictionary<string, IMergeItem>();

            // True only for a set legal status other than Individual: the default value gives
            // false, Individual gives false, any other status gives true. The value goes to
            // CreateItem as both of its first two flags.
            var byQuery = legalStatus != default(ClientLegalStatusTypes) && legalStatus != ClientLegalStatusTypes.Individual;
            // Empty values are turned into null before CreateItem, so an empty Fio and a missing
            // one give the same item; the Russian text is the display name for each field.
            queryClientItem.Add("Fio", (fio?.IsEmpty == true ? null : fio).CreateItem(byQuery, byQuery, source, "Имя"));

            //Дата рождения
            queryClientItem.Add("Birthday", ((dateBirthday <= DateTime2.MinSystemDate ? null : (DateTime?)dateBirthday)?.ToString(Config.DefaultDateFormat)).CreateItem(byQuery, byQuery, source, "Дата рождения"));

            //LivingPlace
            queryClientItem.Add("LivingPlace", (livingAddress?.IsEmpty == true ? null : livingAddress).CreateItem(byQuery, byQuery, source, "Место проживания"));
            //pasport
            Address registryAddress = null;
            string passportCitizenship = null;
            string passportSeries = null;
            string passportNumber = null;
            // DateTime2.MinSystemDate marks "no date": any date at or below it becomes a null
            // item, so a passport type without an expiration date yields a null
            // "PassportExpirationDate".
            DateTime passportIssueDate = DateTime2.MinSystemDate;
            DateTime passportExpirationDate = DateTime2.MinSystemDate;
            string passportIssuePlace = null;
            string passportIssuePlaceNo = null;
            string passportBirthplace = null;


            // A null passport or an unmatched type leaves every passport field null or at the
            // minimum date, and those keys are still added with null values.
            switch (passport)
            {
                case PassportFull passportFull:
                    registryAddress = passportFull.RegisterAddress;
                    passportCitizenship = passportFull.Citizenship;
                    passportSeries = passportFull.Series;
                    passportNumber = passportFull.Number;
                    passportIssueDate = passportFull.IssuedDate;
                    passportIssuePlace = passportFull.IssuedPlace;
                    passportIssuePlaceNo = passportFull.IssuedPlaceNo;
                    passportBirthplace = passportFull.Birthplace;
                    break;
                // Residence and foreign documents have no series or issuing office code, and their
                // RegistryDate fills the issue date slot.
                case PassportResidence passportResidence:
                    registryAddress = passportResidence.RegisterAddress;
                    passportCitizenship = passportResidence.Citizenship;
                    passportNumber = passportResidence.Number;
                    passportIssueDate = passportResidence.RegistryDate;
                    passportExpirationDate = passportResidence.ExpirationDate;
                    passportIssuePlace = passportResidence.IssuedPlace;
                    passportBirthplace = passportResidence.Birthplace;
                    break;
                case PassportForegin passportForegin:
                    registryAddress = passportForegin.RegisterAddress;
                    passportCitizenship = passportForegin.Citizenship;
                    passportNumber = passportForegin.Number;
                    passportIssueDate = passportForegin.RegistryDate;
                    passportExpirationDate = passportForegin.ExpirationDate;
                    passportIssuePlace = passportForegin.IssuedPlace;
                    passportBirthplace = passportForegin.Birthplace;
                    break;
                    
            }

            //адрес регистрации

            queryClientItem.Add("RegistryAddress", (registryAddress?.IsEmpty == true ? null : registryAddress).CreateItem(byQuery, byQuery, source, "Адрес регистрации"));

            // серия пасорта
            var querySeria = passportSeries;
            // An empty string is treated like null, so "" and null produce the same item.
            queryClientItem.Add("PassportSeries", (string.IsNullOrEmpty(querySeria) ? null : querySeria).CreateItem(byQuery, byQuery, source, "Серия паспорта"));

            //номер паспорта
            var queryPassportNo = passportNumber;
            queryClientItem.Add("PassportNumber", (string.IsNullOrEmpty(queryPassportNo) ? null : queryPassportNo).CreateItem(byQuery, byQuery, source, "Номер паспорта"));

            //дата выдачи паспорта


            queryClientItem.Add("PassportIssueDate", ((passportIssueDate <= DateTime2.MinSystemDate ? null : (DateTime?)passportIssueDate)?.ToString(Config.DefaultDateFormat)).CreateItem(byQuery, byQuery, source, "Дата выдачи паспорта"));
            //PassportIssuePlace

            queryClientItem.Add("PassportIssuePlace", (string.IsNullOrEmpty(passportIssuePlace) ? null : passportIssuePlace).CreateItem(byQuery, byQuery, source, "Место выдачи паспорта"));
            //PassportIssuePlaceNo

            queryClientItem.Add("PassportIssuePlaceNo", (string.IsNullOrEmpty(passportIssuePlaceNo) ? null : passportIssuePlaceNo).CreateItem(byQuery, byQuery, source, "Код подразделения паспорта"));


            //PassportBirthPlace
            queryClientItem.Add("PassportBirthPlace", (string.IsNullOrEmpty(passportBirthplace) ? null : passportBirthplace).CreateItem(byQuery, byQuery, source, "Место рождения"));

            //email
            var queryEmail = mail;
            queryClientItem.Add("Email", (string.IsNullOrEmpty(queryEmail) ? null : queryEmail).CreateItem(byQuery, byQuery, source, "Электронная почта"));
            //DriverLicence
            queryClientItem.Add("DriverLicence", (driverLicence?.IsEmpty == true ? null : driverLicence).CreateItem(byQuery, byQuery, source, "Водительское удостоверение"));
            var queryCode = codeWord;
            queryClientItem.Add("CodeWord", (string.IsNullOrEmpty(queryCode) ? null : queryCode).CreateItem(byQuery, byQuery, source, "Кодовое слово"));

            // скидка
            var queryDiscount = (decimal) discount;
            // The double is cast to decimal first, which throws OverflowException for NaN or
            // values outside decimal range. A value within 0.000001 of zero counts as no discount,
            // e.g. 0.0000005 gives null while 0.05 gives 0.05.
            queryClientItem.Add("Discount",
                    (!NumbersUtils.EqualsWithPresition(queryDiscount, 0, 0.000001m) ? (decimal?)queryDiscount : null).CreateItem(byQuery, byQuery, source,"Скидка"));


            //PassportExpirationDate
            queryClientItem.Add("PassportExpirationDate", ((passportExpirationDate <= DateTime2.MinSystemDate ? null : (DateTime?)passportExpirationDate)?.ToString(Config.DefaultDateFormat)).CreateItem(byQuery, byQuery, source, "Дата окончания паспорта"));


            //PassportCitizenship
            var queryPassportCitizenship = passportCitizenship;
            queryClientItem.Add("PassportCitizenship", (string.IsNullOrEmpty(queryPassportCitizenship) ? null : queryPassportCitizenship).CreateItem(byQuery, byQuery, source,"Гражданство"));
 
            // The type is turned into its display form by PassportHelper only when a passport
            // exists, because DocumentType is read from it.
            if (passport != null)
            {
                queryClientItem.Add("PassportType", PassportHelper.ToBaseViewRepresentation(passport.DocumentType).CreateItem(byQuery, byQuery, source,"Тип паспорта"));
            }

            // Dictionary.Add would throw on a repeated key, so every key added above must stay
            // distinct.
            return queryClientItem;
        }

    }
}
