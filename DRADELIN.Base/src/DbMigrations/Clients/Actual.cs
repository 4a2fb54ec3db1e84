/*
 * Runs one-off data migrations over the items_15 client rows and over the requests, phone calls
 * and common checks linked to them. Most methods pass a lambda and the optional outer transaction
 * to TransactionHelper.InTransaction. Inside, they either send raw SQL whose column names are
 * built as property_1_{id} from CoreValues.GetPropertyId, or they load ClientInfo objects through
 * ClientItemsFactory, rewrite properties and save each object. Several methods turn legacy
 * plain-text addresses, names and phones into the JSON shapes the client objects read; others
 * recompute derived columns, indexes or reverse links from stored data. The methods share no
 * state, and only IntroduceContacts and UpdateDriverLicence2 call other members.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using Newtonsoft.Json;

using Tortalor.KORM;

using OBBELOR.Libs;
using OBBELOR.Libs.DB;
using OBBELOR.Libs.Services.Tasks;

using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;

using DRADELIN.Base.Clients;
using DRADELIN.Base.Classes;

using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.CoreLink;

using System.Data;
using System.Data.SqlClient;

using DRADELIN.Images;
using DRADELIN.Base.CommonChecks;
using MangoCalls.Common;
using DRADELIN.Base.UtilsContainer;
using DRADELIN.Base.Common.OldTasks;
using System.Security.Cryptography;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common;
using DRADELIN.Base.Clients.Agreement;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Phone;
using DRADELIN.Base;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Telephony.Extensions;
using Address = DRADELIN.Base.Classes.Address;

namespace DRADELIN.Base.DbMigrations.Clients
{
    /// <summary>
    /// Static holder for the migrations. Most methods accept a nullable IDbTransaction and pass it
    /// to InTransaction with their work. Many methods save inside a loop and throw on the first
    /// failed save.
    /// </summary>
    public static class Actual
    {
        public static void DeleteOldSmses(IDbTransaction transaction = null)
        {
            // Deletes auto-send rows in state 1 that were created more than one day before the
            // server clock. Run at noon, a row created at 11:00 the previous day is deleted; a row
            // created at 13:00 the previous day is kept.
            string cmdText = "delete from sms_tasks where IsAutoSend = 1 and state = 1 and creationtime < DATEADD(day, -1, GETDATE())";
            TransactionHelper.InTransaction(t =>
            {
                // The command uses the connection and transaction of the lambda argument t.
                // SqlCommand needs its Transaction set when its connection has a local transaction
                // open.
                using (var cmd = new SqlCommand(cmdText, t.Connection as SqlConnection, t as SqlTransaction))
                    cmd.ExecuteNonQuery();
            }, transaction);
        }

        public static void FixKpp(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // The column name comes from the property id looked up by code, so the SQL follows
                // the actual schema rather than a fixed column number.
                var p_urKpp = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "urKpp");

                // The same id fills both placeholders. Only values that are exactly the text '0'
                // become ''; values such as '00' or ' 0' stay as they are.
                using (var cmd = new SqlCommand(string.Format("update items_15 set property_1_{0} = '' where property_1_{1} = '0'", p_urKpp, p_urKpp), t.Connection as SqlConnection, t as SqlTransaction))
                    cmd.ExecuteNonQuery();
            }, transaction);
        }

        /// <summary>
        /// Works in three phases: it reads the ids of rows whose stored address JSON has a listed
        /// qc value, loads those clients in one batch, and sends each registration address text for
        /// recognition again. It writes the returned Address back when its qc is not empty. The
        /// transaction parameter is not used; the reads open their own InTransaction calls with
        /// null.
        /// </summary>
        public static void FixRegAddress(IDbTransaction transaction = null)
        {
            // Counts the addresses that were replaced. The count is reported in the closing log
            // entry.
            int updCount = 0;
            var ids = new List<long>();
            TransactionHelper.InTransaction(t =>
            {
                // Matches the serialized address text for qc "0", "1", "3" or "1005". The closing
                // quote in each pattern keeps a stored "qc":"10" from matching the "1" pattern.
                var cmd = new SqlCommand("select id from items_15 where (property_1_26 like '%\"qc\":\"0\"%' or property_1_26 like '%\"qc\":\"1\"%' or property_1_26 like '%\"qc\":\"3\"%'  or property_1_26 like '%\"qc\":\"1005\"%')", t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                // All ids are buffered and the reader is closed before any client is loaded, so
                // the client load does not overlap an open reader.
                var reader = cmd.ExecuteReader();
                if (reader.HasRows)
                    while (reader.Read())
                        ids.Add(Convert.ToInt64(reader[0]));
                reader.Close();
            }, null);

            List<ClientInfo> clients = null;
            // Loads every collected id in a single GetByIds call. The loop below therefore works
            // on materialized objects and holds no open reader.
            TransactionHelper.InTransaction(t => clients = new ClientItemsFactory().GetByIds(ids, t).ToList(), null);
            foreach (var client in clients)
            {
                // Only clients with a passport, a registration address and a non-empty display
                // text are sent for recognition. All other clients keep their stored value.
                if (client.Passpost != null && client.Passpost.RegisterAddress != null && !string.IsNullOrEmpty(client.Passpost.RegisterAddress.DisplayAddress))
                {
                    var errmsg = "";
                    // Sends the display text as one address request. res receives the parsed
                    // object, requested as type Address, and errmsg receives any error text.
                    var res = DRADELIN.Services.DaData.Api.ExecuteSingleRequest(client.Passpost.RegisterAddress.DisplayAddress, DRADELIN.Services.DaData.Api.OperationTypes.Address, typeof(Address), out errmsg);
                    // A null result or any error text logs an error with the client id and skips
                    // that client, so one unrecognized address does not stop the run.
                    if (res == null || !string.IsNullOrEmpty(errmsg))
                    {
                        DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("FixRegAddress", "ошибка распознавания адреса клиента: " + client.ID, "ошибка: " + errmsg);
                        continue;
                    }

                    var addr = res as Address;
                    // The address is replaced when the cast to Address succeeds and qc differs
                    // from the empty string. A qc of null also passes this test.
                    if (addr != null && addr.qc != "")
                    {
                        updCount++;
                        // The passport is read out, given the new address and assigned back
                        // through the Passpost setter rather than changed in place.
                        var passport = client.Passpost;
                        passport.RegisterAddress = addr;
                        client.Passpost = passport;

                        // Each client is saved as soon as its address changes. A failed save
                        // throws, which ends the loop before the count is logged.
                        var updSucces = client.DBItem.Update();

                        if (!updSucces)
                            throw new Exception("ошибка обновления клиента: " + client.ID);
                    }

                }
            }

            // Writes a single stop-type log entry with the number of replaced addresses after
            // every loaded client has been processed.
            DRADELIN.Base.UserLogs.UserLogManager.Instance.AddMessageLog("FixRegAddress", UserLogs.UserActionType.Stop, "обновлено адресов: " + updCount);
        }

        /// <summary>
        /// Wraps legacy plain-text values of the non-public Address and LeavingPlace properties in
        /// Address JSON. Values that already parse as Address are left untouched.
        /// </summary>
        public static void UpdateAddresses(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var clients = ClientItemsFactory.GetClients(new Query() { ThrowExceptions = true, Transaction = t });

                // Both properties are non-public instance members of ClientInfo and are reached
                // only by reflection. If a lookup returns null, or the property cannot be both
                // read and written, that half of the migration is skipped for every client.
                var addrProperty = typeof(ClientInfo).GetProperty("Address", BindingFlags.NonPublic | BindingFlags.Instance);
                var leavingPlaceProperty = typeof(ClientInfo).GetProperty("LeavingPlace", BindingFlags.NonPublic | BindingFlags.Instance);

                foreach (var client in clients)
                {
                    var success = false;
                    if (null != addrProperty && addrProperty.CanRead && addrProperty.CanWrite)
                    {
                        // The getter result is cast to string, so this step expects the property
                        // to hold the serialized text.
                        var currentAddr = (string)addrProperty.GetValue(client);
                        try
                        {
                            // Parsing serves only as a test; the result is discarded. Only a
                            // JsonException marks the value as legacy text that needs wrapping.
                            JsonConvert.DeserializeObject<Address>(currentAddr);
                        }
                        catch (JsonException ex)
                        {
                            ex.ToString();

                            // The old text becomes both source and result, and qc is set to "0".
                            // For example, the stored text "Lenina 1" is saved as an Address whose
                            // source and result are both "Lenina 1".
                            addrProperty.SetValue(client, JsonConvert.SerializeObject(
                                    new Address() { source = currentAddr, qc = "0", result = currentAddr }
                            ));
                            success = true;
                        }
                    }
                    // LeavingPlace gets the same test and wrapping independently of Address. A
                    // change to either property sets success.
                    if (null != leavingPlaceProperty && leavingPlaceProperty.CanRead && leavingPlaceProperty.CanWrite)
                    {
                        var currentAddr = (string)leavingPlaceProperty.GetValue(client);
                        try
                        {
                            JsonConvert.DeserializeObject<Address>(currentAddr);
                        }
                        catch (JsonException ex)
                        {
                            ex.ToString();
                            leavingPlaceProperty.SetValue(client, JsonConvert.SerializeObject(
                                new Address() { source = currentAddr, qc = "0", result = currentAddr }
                            ));
                            success = true;
                        }
                    }

                    // The client is saved within t only if at least one of the two values was
                    // rewritten. Clients whose values were already valid JSON are not written.
                    if (success)
                    {
                        var updSucces = client.Update(t);

                        if (!updSucces)
                            throw new Exception("FAIL");
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Rebuilds a structured Fio for clients whose fio property does not hold usable Fio JSON.
        /// The name parts come from the separate surname, first name and middle name properties.
        /// </summary>
        public static void UpdateFios(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var clients = ClientItemsFactory.GetClients(new Query() { ThrowExceptions = true, Transaction = t });
                foreach (var client in clients)
                {
                    var itm = client.DBItem;
                    if (itm != null)
                    {
                        // The boolean gender property maps true to Male and false to Female. The
                        // cast expects the property to be a BooleanProperty.
                        Gender gender = ((BooleanProperty)itm.Properties[(long)ClientInfo.ClientPropertyCodes.gender]).TypedValue ? Gender.Male : Gender.Female;

                        var fullFIO = itm.Properties[(long)ClientInfo.ClientPropertyCodes.fio].StringValue;
                        var lastName = itm.Properties[(long)ClientInfo.ClientPropertyCodes.surname].StringValue;
                        var firstName = itm.Properties[(long)ClientInfo.ClientPropertyCodes.firstname].StringValue;
                        var middleName = itm.Properties[(long)ClientInfo.ClientPropertyCodes.middlename].StringValue;

                        var saveNeed = false;
                        var fioParseNeed = false;
                        try
                        {
                            // A value that deserializes to null, such as the JSON literal null,
                            // counts as needing a rebuild, as does one that throws JsonException.
                            if (JsonConvert.DeserializeObject<Fio>(fullFIO) == null)
                                fioParseNeed = true;
                        }
                        catch (JsonException)
                            { fioParseNeed = true; }

                        if (fioParseNeed)
                        {
                            // The parts are joined with single spaces, so an empty middle name
                            // leaves a trailing space. For example, "Petrov", "Ivan" and "" give
                            // "Petrov Ivan ".
                            var source = lastName + " " + firstName + " " + middleName;
                            // The old full fio text is kept in ResultGenitive, the dative and
                            // ablative forms are left empty, and RecognitionResult is None.
                            var fio = new Fio() { LastName = lastName, FirstName = firstName, MiddleName = middleName, Source = source, Result = source, ResultGenitive = fullFIO, ResultDative = "", ResultAblative = "", Gender = gender, RecognitionResult = DaData.RecognitionResult.None };
                            client.FIO = fio;
                            saveNeed = true;
                        }

                        // Only clients whose Fio was rebuilt are saved within t. A failed save
                        // throws.
                        if (saveNeed)
                        {
                            var updSucces = client.Update(t);

                            if (!updSucces)
                                throw new Exception("FAIL");
                        }
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Replaces a missing or non-JSON phones property with a Phones list built from the two
        /// legacy phone properties. The duplicate numbers are dropped by their cleared form.
        /// </summary>
        public static void UpdatePhones(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var clients = ClientItemsFactory.GetClients(new Query() { ThrowExceptions = true, Transaction = t });
                foreach (var client in clients)
                {
                    var itm = client.DBItem;
                    if (itm != null)
                    {
                        var saveNeed = false;
                        // 23

                        var phoneParseNeed = false;
                        try
                        {
                            // The same test as in UpdateFios applies: both a null result and a
                            // JsonException mean the phones must be rebuilt.
                            if (JsonConvert.DeserializeObject<Classes.Phones>(itm.Properties[(long)ClientInfo.ClientPropertyCodes.phones].StringValue) == null)
                                phoneParseNeed = true;
                        }
                        catch (JsonException)
                            { phoneParseNeed = true; }

                        if (phoneParseNeed)
                        {
                            // Each legacy value is split on any of , ; | : . with empty pieces
                            // dropped, and the second property's numbers follow the first's. For
                            // example, "111;222" and "333" give three numbers in that order.
                            var phonesArray = itm.Properties[(long)ClientInfo.ClientPropertyCodes.phone].StringValue.Split(new[] { ',', ';', '|', ':', '.' }, StringSplitOptions.RemoveEmptyEntries)
                                .Concat(itm.Properties[(long)ClientInfo.ClientPropertyCodes.phone2].StringValue.Split(new[] { ',', ';', '|', ':', '.' }, StringSplitOptions.RemoveEmptyEntries));

                            var phones = new Classes.Phones();
                            // counter is incremented inside the projection, so the first number
                            // produced gets the main title and every later number gets the
                            // additional title. ToList runs the projection once, in order, before
                            // the loop starts.
                            var counter = 0;

                            // International is true only when ParseNumber returns a result whose
                            // Item2 is true. A null result counts as not international.
                            foreach (var phone in phonesArray.Select(p => new PhoneInfo
                            {
                                Title = ++counter == 1 ? "Основной" : "Дополнительный",
                                OriginalPhone = p,
                                International = PhoneNumberUtils.ParseNumber(p)?.Item2 == true,
                                Comment = ""
                            }).ToList())
                            {
                                // A number is skipped when an entry already added has the same
                                // non-empty ClearingPhone. Entries whose ClearingPhone is empty
                                // are never treated as duplicates of each other.
                                if (!phones.List.Any(p => !string.IsNullOrEmpty(p.ClearingPhone) && p.ClearingPhone == phone.ClearingPhone))
                                    phones.Add(phone);
                            }

                            // The new list replaces the client's phones through the Phones setter
                            // before the save below.
                            client.Phones = phones;
                            saveNeed = true;
                        }

                        if (saveNeed)
                        {
                            var updSucces = client.Update(t);

                            if (!updSucces)
                                throw new Exception("FAIL");
                        }
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Runs the same phone conversion as UpdatePhones, but only on the client with id 2602.
        /// </summary>
        public static void UpdatePhonesTest(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var clients = new List<ClientInfo>() { new ClientItemsFactory().GetById(2602, t) };
                foreach (var client in clients)
                {
                    var itm = client.DBItem;
                    if (itm != null)
                    {
                        var saveNeed = false;
                        // 23

                        var phoneParseNeed = false;
                        try
                        {
                            if (JsonConvert.DeserializeObject<Classes.Phones>(itm.Properties[(long)ClientInfo.ClientPropertyCodes.phones].StringValue) == null)
                                phoneParseNeed = true;
                        }
                        catch (JsonException)
                        { phoneParseNeed = true; }

                        if (phoneParseNeed)
                        {
                            var phoneList = itm.Properties[(long)ClientInfo.ClientPropertyCodes.phone].StringValue.Split(new[] { ',', ';', '|', ':', '.' }, StringSplitOptions.RemoveEmptyEntries)
                                .Concat(itm.Properties[(long)ClientInfo.ClientPropertyCodes.phone2].StringValue.Split(new[] { ',', ';', '|', ':', '.' }, StringSplitOptions.RemoveEmptyEntries));

                            var phones = new Classes.Phones();
                            var counter = 0;
                            // Unlike UpdatePhones, AddRange adds every split number with no
                            // duplicate check. counter still gives the main title to the first
                            // number enumerated.
                            phones.AddRange(phoneList.Select(p => new PhoneInfo
                            {
                                Title = ++counter == 1 ? "Основной" : "Дополнительный",
                                OriginalPhone = p,
                                International = PhoneNumberUtils.ParseNumber(p)?.Item2 == true,
                                Comment = ""
                            }));

                            client.Phones = phones;
                            saveNeed = true;
                        }

                        if (saveNeed)
                        {
                            var updSucces = client.Update(t);

                            if (!updSucces)
                                throw new Exception("FAIL");
                        }
                    }
                }
            }, transaction);
        }

#region Миграции для контрагентов
        /// <summary>
        /// Runs the phone-call pass and then the request pass inside one InTransaction call,
        /// passing the same t to both.
        /// </summary>
        public static void IntroduceContacts(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                IntroduceContactsForPhoneCalls(t);
                IntroduceContactsForRequests(t);
            }, transaction);
        }

        /// <summary>
        /// For each request with a DB item but no linked client, asks SaveContactIfNeed for a
        /// contact built from the request's client name and phones, then links the request to it by
        /// id.
        /// </summary>
        public static void IntroduceContactsForRequests(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new Base.Requests.RequestItemsFactory();
                var requestList = factory.GetAll(t);
                foreach (var request in requestList)
                {
                    var itm = request.DBItem;
                    if (itm != null)
                    {
                        var client = request.Client;
                        if (client == null)
                        {
                            // The first argument is null. When the result is null, the request
                            // stays unlinked but is still saved below.
                            client = Helpers.ClientsHelper.SaveContactIfNeed(null, request.ClientFIO, request.Phones, t);
                            if (client != null)
                            {
                                request.ClientId = client.ID;
                            }
                        }
                        // The save runs for every request that has a DB item, including requests
                        // that already had a client. A failed save throws a
                        // SimpleErrorMessageException.
                        var updSucces = request.Update(t);
                        if (!updSucces)
                            throw new Common.Utils.Exceptions.SimpleErrorMessageException("cannot update request");
                    }
                }
            }, transaction);
        }

        public static void IntroduceContactsForPhoneCalls(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new Base.Telephony.PhoneCallsItemsFactory();
                // All calls, oldest first, with no other condition.
                var phoneCallsList = factory.GetByFilter(factory.GetFilter("CreatedDateTimeDt", SortOrder.Ascending), t);
                foreach (var phonecall in phoneCallsList)
                {
                    // Calls that already resolve to a client within t are skipped; only calls
                    // without one produce a contact.
                    ClientInfo client = phonecall.GetClient(t);
                    if (client == null)
                    {
                        var phones = new Classes.Phones();
                        // The external number carries an Item2 flag. International is true only
                        // when the number is not null and Item2 is true.
                        var phone = phonecall.GetExternalNumber();
                        // The phone is stored in its cleared form, with an empty string as the
                        // default argument, and is labelled as taken from a call.
                        phones.Add(new PhoneInfo()
                        {
                            Title = "Из звонка",
                            Comment = "Автоматически смигрирован из звонка",
                            OriginalPhone = PhoneNumberUtils.ToClearingNumber(phone, string.Empty),
                            International = phone?.Item2 == true
                        });

                        // A null ClientName becomes an empty string. The call is updated through
                        // factory.Modify only when a contact is returned.
                        client = Helpers.ClientsHelper.SaveContactIfNeed(null, phonecall.ClientName ?? string.Empty, phones, t);
                        if (client != null)
                        {
                            phonecall.Client = client;
                            factory.Modify(phonecall, t);
                        }
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Converts Person clients that carry a legacy ceoName into Legal clients built from their
        /// ur* properties. Their personal data moves to a separate person record, which is either
        /// matched or created, and that record is linked as head and contact. Legal and Individual
        /// clients are left as they are, so a second run skips records already converted.
        /// </summary>
        public static void SeparateClientDueTypes(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Loads only clients whose ceoName is not empty. The CEO positions dictionary is
                // fetched once for all of them.
                var clients = ClientItemsFactory.GetClients(new Query() { ThrowExceptions = true, Transaction = t }.Condition((long)ClientInfo.ClientPropertyCodes.ceoName, SearchSign.NotEqual, ""));

                var ceoPositionsDic = Dictionaries.Config.CeoPositionsDictionary;

                foreach (var client in clients)
                {
                    var itm = client.DBItem;
                    if (itm != null)
                    {
                        // Person clients are converted, Legal and Individual clients are left
                        // unchanged, and any other status is set to Person and saved without
                        // conversion.
                        var clientType = client.ClientLegalStatus;
                        switch (clientType)
                        {
                            case ClientLegalStatusTypes.Person:
                                var ceoName = itm.GetItemPropertyString((int)ClientInfo.ClientPropertyCodes.ceoName);
                                if (!string.IsNullOrEmpty(ceoName))
                                {
                                    ClientInfo ceoClient = null;
                                    // A person record is matched or created only when the FIO has
                                    // a non-blank Result. Otherwise ceoClient stays null, and the
                                    // legal client gets a null CeoName and a contact entry with a
                                    // null Client.
                                    if (client.FIO != null && !string.IsNullOrWhiteSpace(client.FIO.Result))
                                    {
                                        // Matches by FIO and birthday. The client itself is
                                        // excluded, and so is any client that has a ceoName of its
                                        // own, so another unconverted record is never reused as
                                        // the person.
                                        ceoClient = ClientItemsFactory.GetClients(client.FIO, client.Birthday, t).FirstOrDefault(c => c.ID != client.ID && string.IsNullOrEmpty(c.DBItem.Properties[(long)ClientInfo.ClientPropertyCodes.ceoName].StringValue));
                                        if (null == ceoClient)
                                        {
                                            // With no match, a new client is created and the
                                            // personal fields are copied from the source. The copy
                                            // has to happen here, before the source's FIO and
                                            // other fields are overwritten further down.
                                            ceoClient = new ClientItemsFactory().Create(t);
                                            ceoClient.FIO = client.FIO;
                                            ceoClient.MainPassport = client.MainPassport;
                                            ceoClient.CitizenShip = client.CitizenShip;
                                            ceoClient.Birthday = client.Birthday;
                                            ceoClient.INN = client.INN;
                                            ceoClient.Snils = client.Snils;
                                            ceoClient.JobPlace = client.JobPlace;
                                            ceoClient.DriverLicenceInfo = client.DriverLicenceInfo;
                                            ceoClient.Bank = client.Bank;
                                            ceoClient.ContactPersons = client.ContactPersons;
                                            ceoClient.ClientObjectType = client.ClientObjectType;
                                            ceoClient.ClientLegalStatus = ClientLegalStatusTypes.Person;
                                            ceoClient.LeavingPlaceValue = client.LeavingPlaceValue;
                                            ceoClient.Email = client.Email;
                                            ceoClient.Phones = client.Phones;
                                            ceoClient.Comment = client.Comment;

                                            var crtSucces = ceoClient.Update(t);

                                            if (!crtSucces)
                                                throw new Exception("FAIL");

                                        }
                                    }

                                    // GetCompanyInfo receives both values by ref. companyName
                                    // starts as the full ceoName text, and companyType starts
                                    // empty.
                                    string companyType = "";
                                    var companyName = ceoName;
                                    CompanyUtils.GetCompanyInfo(ref companyType, ref companyName);

                                    var ceoPositionName = "Генеральный директор";

                                    // The legacy company and bank values are read here and default
                                    // to empty strings when the properties hold null.
                                    var urInn = itm.GetItemPropertyString((int)ClientInfo.ClientPropertyCodes.urInn) ?? string.Empty;
                                    var urOgrn = itm.GetItemPropertyString((int)ClientInfo.ClientPropertyCodes.urOgrn) ?? string.Empty;
                                    var companyFactAddress = itm.GetItemPropertyString("urFactAddress") ?? string.Empty;
                                    var companyRegisterAddress = itm.GetItemPropertyString("urUrAddress") ?? string.Empty;
                                    var bankName = itm.GetItemPropertyString("urBankName") ?? string.Empty;
                                    var bankRAccount = itm.GetItemPropertyString("urBankRAccount") ?? string.Empty;
                                    var bankKAccount = itm.GetItemPropertyString("urBankCAccount") ?? string.Empty;
                                    var bankBik = itm.GetItemPropertyString("urBankBik") ?? string.Empty;

                                    // Adds the fixed position title to the CEO positions
                                    // dictionary unless an entry with the same code or title
                                    // already exists.
                                    if (!string.IsNullOrEmpty(ceoPositionName))
                                        ceoPositionsDic.AddValueIfNotExistsWithSameCodeOrTitle(ceoPositionName, t);

                                    // Clears the personal FIO, switches the status to Legal, and
                                    // takes the company country from the old citizenship.
                                    client.FIO = new Fio();
                                    client.CompanyCountry = client.CitizenShip;
                                    client.ClientLegalStatus = ClientLegalStatusTypes.Legal;
                                    client.CompanyType = companyType;
                                    client.CeoName = ceoClient?.FIO;
                                    client.CeoPositionName = ceoPositionName;
                                    // Looks for an existing Legal client with the same trimmed
                                    // INN, without a KPP.
                                    var clients_legal = ClientItemsFactory.GetClientsByInnAndKpp(urInn?.Trim() ?? "", null, ClientLegalStatusTypes.Legal, t)?.FirstOrDefault();
                                    // If such a legal client exists and a person record is
                                    // available, that person is appended to the existing client's
                                    // contacts, and this record's company name gets "++++"
                                    // appended. For example, "Alpha" becomes "Alpha++++".
                                    if (clients_legal != null && ceoClient != null)
                                    {
                                        var cnt_pers = clients_legal.ContactPersons;
                                        cnt_pers.List.Add(new ContactPerson() { Client = ceoClient, Type = "", AddInfo = "" });
                                        clients_legal.ContactPersons = cnt_pers;

                                        var updrelSucces = clients_legal.Update(t);

                                        if (!updrelSucces)
                                            throw new Exception("FAIL");

                                        client.CompanyName = companyName + "++++";
                                    }
                                    else
                                    {
                                        // Otherwise this record's contact list is replaced by a
                                        // single entry that points at the person record.
                                        client.ContactPersons = new ContactPersons() { List = new List<ContactPerson>() { new ContactPerson() { Client = ceoClient, Type = "", AddInfo = "" } } };
                                        client.CompanyName = companyName;
                                    }

                                    client.INN = urInn;
                                    client.CompanyOgrn = urOgrn;
                                    // Both company addresses store the raw legacy text as source
                                    // and result, marked with Manual validation.
                                    client.CompanyFactAddress = new Address { source = companyFactAddress, result = companyFactAddress, ValidationStatus = Address.ValidationTypes.Manual };
                                    client.CompanyRegisterAddress = new Address { source = companyRegisterAddress, result = companyRegisterAddress, ValidationStatus = Address.ValidationTypes.Manual };
                                    client.Bank = new BankInfo { BankName = bankName, RAccount = bankRAccount, KAccount = bankKAccount, Bik = bankBik };
                                    var legalUpdSucces = client.Update(t);

                                    if (!legalUpdSucces)
                                        throw new Exception("FAIL");
                                }
                                break;
                            case ClientLegalStatusTypes.Legal:
                            case ClientLegalStatusTypes.Individual:
                                break;
                            default:
                                // Any status other than Person, Legal or Individual is set to
                                // Person and saved immediately.
                                client.ClientLegalStatus = ClientLegalStatusTypes.Person;
                                var updSucces = client.Update(t);

                                if (!updSucces)
                                    throw new Exception("FAIL");
                                break;
                        }
                    }
                }
            }, transaction);
        }
#endregion Миграции для контрагентов

        /// <summary>
        /// For clients with an empty surname and an empty ceoName whose FIO Result is not blank,
        /// the FIO is read and assigned back unchanged, then the client is saved within t. Any
        /// change therefore comes from the FIO getter and setter.
        /// </summary>
        public static void FixEmptyLastName(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var clients = ClientItemsFactory.GetClients(new Query() { ThrowExceptions = true, Transaction = t }.Condition((long)ClientInfo.ClientPropertyCodes.surname, "").Condition((long)ClientInfo.ClientPropertyCodes.ceoName, ""));
                foreach (var client in clients)
                {
                    if (client.FIO != null && client.FIO.Result != null && !string.IsNullOrEmpty(client.FIO.Result.Trim()))
                    {
                        client.FIO = client.FIO;

                        var updSucces = client.Update(t);

                        if (!updSucces)
                            throw new Exception("FAIL");
                    }
                }
            }, transaction);
        }



        public static void IntroduceContractsCountStatuses(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var query = new Query(ConfigSettings.DefaultLanguage, ClientItemsFactory.ClientsTableId) { ThrowExceptions = true, Transaction = t };
                // Selects Contractor-type clients whose contractsListJson property equals 0.
                query.Condition("ClientObjectType", (int)DRADELIN.Base.Model.Clients.ClientObjectTypes.Contractor).Condition((long)ClientInfo.ClientPropertyCodes.contractsListJson, SearchSign.Equal, 0);
                var clients = ClientItemsFactory.GetClients(query);
                foreach (var client in clients)
                {
                    // Only RecalcDependentFields is called here, with no separate save, so storing
                    // the recalculated values is left to that method.
                    client.RecalcDependentFields(t);
                }

            }, transaction);
        }


        public static void InitClientGroups(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var p_ClientGroupCodesString = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ClientGroupCodesString");

                // Sets the group codes of every row in items_15 to the JSON array ["client"].
                // There is no where clause, so existing values are overwritten.
                using (var cmd = new SqlCommand(string.Format("update items_15 set property_1_{0} = '[\"client\"]'", p_ClientGroupCodesString), t.Connection as SqlConnection, t as SqlTransaction))
                    cmd.ExecuteNonQuery();
            }, transaction);
        }

        public static void IntroduceContractsFilialsAndCompanies(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var query = new Query(ConfigSettings.DefaultLanguage, ClientItemsFactory.ClientsTableId) { ThrowExceptions = true, Transaction = t };
                // Selects every client whose contractsListJson equals 0, with no object-type
                // filter, and recalculates its dependent fields within t.
                query.Condition((long)ClientInfo.ClientPropertyCodes.contractsListJson, SearchSign.Equal, 0);
                var clients = ClientItemsFactory.GetClients(query);
                foreach (var client in clients)
                {
                    client.RecalcDependentFields(t);
                }

            }, transaction);
        }

        public static void FixContractRedundancy(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var query = new Query(ConfigSettings.DefaultLanguage, ClientItemsFactory.ClientsTableId) { ThrowExceptions = true, Transaction = t };
                // Selects clients with a non-empty FilialIds value and recalculates their
                // dependent fields within t.
                query.Condition("FilialIds", SearchSign.NotEqual, "");
                var clients = ClientItemsFactory.GetClients(query);
                foreach (var client in clients)
                {
                    client.RecalcDependentFields(t);
                }

            }, transaction);
        }

        /// <summary>
        /// Turns the stored ExperienceBeginYear into ExperienceBeginDate. A year from 1901 to the
        /// current year maps to January 1 of that year; 1 to 19 maps to 2001 to 2019, and 21 to 99
        /// maps to 1921 to 1999. Four-digit years are read by their last two digits, for example
        /// 1885 gives 1985. Longer numbers are read by their last four digits, for example 201987
        /// gives 1987. Values that fit no rule, such as 20, leave the current date to the final
        /// check.
        /// </summary>
        static void ChangeDL(DriverLicence licence)
        {
            if (licence.ExperienceBeginYear <= 0)
            {
                licence.ExperienceBeginDate = DateTime2.MinSystemDate;
            }
            else
            {
                if (licence.ExperienceBeginYear > 1900 && licence.ExperienceBeginYear <= DateTime.Now.Year)
                    licence.ExperienceBeginDate = new DateTime(licence.ExperienceBeginYear, 1, 1);
                else
                {
                    if (licence.ExperienceBeginYear > 0 && licence.ExperienceBeginYear <= 19) // 2001..2019 год
                        licence.ExperienceBeginDate = new DateTime(2000 + licence.ExperienceBeginYear, 1, 1);
                    else if (licence.ExperienceBeginYear > 20 && licence.ExperienceBeginYear <= 99) // 1921..1999 год
                        licence.ExperienceBeginDate = new DateTime(1900 + licence.ExperienceBeginYear, 1, 1);
                    else
                    {
                        var str = licence.ExperienceBeginYear.ToString();

                        if (str.Length == 4)
                        {
                            var lastTwoChars = DRADELIN.Base.Utils.CommonTools.GetInt(str.Substring(str.Length - 2), false);

                            if (lastTwoChars > 0 && lastTwoChars <= 19) // 2001..2019 год
                                licence.ExperienceBeginDate = new DateTime(2000 + lastTwoChars, 1, 1);
                            else if (lastTwoChars > 20 && lastTwoChars <= 99)  // 1921..1999 год
                                licence.ExperienceBeginDate = new DateTime(1900 + lastTwoChars, 1, 1);
                        }

                        if (str.Length > 4)
                        {
                            var lastFourChars = DRADELIN.Base.Utils.CommonTools.GetInt(str.Substring(str.Length - 4), false);
                            if (lastFourChars > 1900 && lastFourChars <= DateTime.Now.Year)
                                licence.ExperienceBeginDate = new DateTime(lastFourChars, 1, 1);
                        }
                    }
                }

                // A date past MinSystemDate that falls in the same year as licence.Date is
                // replaced by licence.Date itself. For example, year 2015 with a licence.Date in
                // mid-2015 gives licence.Date. Any date not past MinSystemDate becomes
                // MinSystemDate.
                if (licence.ExperienceBeginDate > DateTime2.MinSystemDate)
                {
                    if (licence.ExperienceBeginDate.Year == licence.Date.Year)
                        licence.ExperienceBeginDate = licence.Date;
                }
                else
                    licence.ExperienceBeginDate = DateTime2.MinSystemDate;

            }
        }

        /// <summary>
        /// Loads clients with a non-empty driverLicence and common checks with a non-empty
        /// ClientDriverLicenceStr, runs ChangeDL on each licence, and writes every record back
        /// within t.
        /// </summary>
        public static void UpdateDriverLicence2(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var clientFactory = new ClientItemsFactory();
                var clientFilter = clientFactory.CreateNewFilter().Condition("driverLicence", SearchSign.NotEqual, "");
                var clientList = clientFactory.GetByFilter(clientFilter, t);
                var comChecksFactory = new CommonCheckItemsFactory();
                var comChecksFilter = comChecksFactory.CreateFilter();
                var comChecksCondition = new StringBuilder();
                // AppendFilter writes a NotEqual-to-empty condition on ClientDriverLicenceStr into
                // the StringBuilder. That text is then appended to the filter's AdditionalFilter.
                DefaultTaskItemsFactory<CommonCheck>.AppendFilter(comChecksFilter, comChecksCondition, "", null,
                    Conditions.NotEqual, "ClientDriverLicenceStr", new[] { "ClientDriverLicenceStr" });
                comChecksFilter.AdditionalFilter += comChecksCondition.ToString();
                var comChecks = comChecksFactory.GetByFilter(comChecksFilter, t);

                foreach (var client in clientList)
                {
                    var licence = client.DriverLicenceInfo;
                    // ChangeDL changes the licence object in place. It is assigned back through
                    // the setter before Modify is called.
                    ChangeDL(licence);
                    client.DriverLicenceInfo = licence;
                    clientFactory.Modify(client, t);
                }

                foreach (var check in comChecks)
                {
                    // The licence on a check is stored in report-data form, so it is converted to
                    // a DriverLicence, adjusted, and converted back.
                    var licence = InputCheckData.ConvertTotalReportDataToDriverLicence(check.ClientDriverLicence);
                    ChangeDL(licence);
                    check.ClientDriverLicence = InputCheckData.ConvertDriverLicenceToTotalReportData(licence);
                    comChecksFactory.Modify(check, t);
                }
            }, transaction);
        }

        /// <summary>
        /// For every client whose ClietntLegalType is not Legal, the FIO is assigned back unchanged
        /// and the client is saved with Modify. Any change comes from the FIO accessors or from
        /// Modify.
        /// </summary>
        public static void InitClientGender(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var filter = new ClientItemsFactory().CreateNewEmptyFilter();
                filter.Condition("ClietntLegalType", SearchSign.NotEqual, (long)ClientLegalStatusTypes.Legal);
                var clientList = new ClientItemsFactory().GetByFilter(filter, t);
                foreach (var client in clientList)
                {
                    var fio = client.FIO;
                    client.FIO = fio;
                    new ClientItemsFactory().Modify(client, t);
                }
            }, transaction);
        }

        public static void InitReverseContactPersons(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var clientFactory = new ClientItemsFactory();
                var clientFilter = clientFactory.CreateNewEmptyFilter();
                // Both the empty string and the exact empty-list JSON are excluded, so only
                // clients with at least one serialized entry are loaded.
                clientFilter.Condition("ContactPersons", SearchSign.NotEqual, "");
                clientFilter.Condition("ContactPersons", SearchSign.NotEqual, "{\"List\":[]}");
                var clientList = new ClientItemsFactory().GetByFilter(clientFilter, t);

                //обходим всех, у кого есть контакные лица
                var contactPersonOwnerDictionary = new Dictionary<long, ContactPersons>();
                foreach (var client in clientList)
                {
                    var principalContactPersonList = new List<ContactPerson>();
                    foreach (var contactPerson in client.ContactPersons.List)
                    {
                        // An entry with a negative ClientCode points at no client record. It gets
                        // no back-link and is collected for removal.
                        if (contactPerson.ClientCode < 0)
                        {
                            principalContactPersonList.Add(contactPerson);
                            continue;
                        }
                        if (!contactPersonOwnerDictionary.ContainsKey(contactPerson.ClientCode))
                            contactPersonOwnerDictionary.Add(contactPerson.ClientCode, new ContactPersons());

                        // For example, if client 10 lists client 20 with type "director", key 20
                        // gets an entry with ClientCode 10, client 10's display name and first
                        // phone, and type "director".
                        contactPersonOwnerDictionary[contactPerson.ClientCode].List.Add(new ContactPerson()
                        {
                            ClientCode = client.ID,
                            ClientName = client.DisplayName,
                            FirstPhone = client.Phones.FirstPhone,
                            Type = contactPerson.Type
                        });
                    }
                    //удаляем контактных лиц, которые от имени ООО
                    if (principalContactPersonList.Count > 0)
                    {
                        // Removes the exact entry objects collected above and saves the owner,
                        // leaving only the entries that link to clients.
                        var contactPersons = client.ContactPersons;
                        foreach (var contactPerson in principalContactPersonList)
                        {
                            contactPersons.List.Remove(contactPerson);
                        }
                        client.ContactPersons = contactPersons;
                        clientFactory.Modify(client, t);
                    }
                }

                //добавляем каждому контрагенту его контактных лиц
                foreach (var reverseClientIds in contactPersonOwnerDictionary.Keys)
                {
                    // Each referenced client that still exists gets the collected list as
                    // ReverseContactPersons, replacing whatever it held before.
                    var client = clientFactory.GetById(reverseClientIds, t);
                    if (client == null)
                    {
                        //если сотрудник был удален, то нужно удалить и ссылки на него из контактных лиц
                        foreach (var contactPerson in contactPersonOwnerDictionary[reverseClientIds].List)
                        {
                            // Here ClientCode is the owner's id, so the owner is loaded and every
                            // entry pointing at the missing client is removed from its list.
                            var relatedClient = clientFactory.GetById(contactPerson.ClientCode, t);
                            //удаляем все со всеми возможными ссылками
                            var contractPersons = relatedClient.ContactPersons;
                            contractPersons.List.RemoveAll(c => { return c.ClientCode == reverseClientIds; });
                            relatedClient.ContactPersons = contractPersons;

                            clientFactory.Modify(relatedClient, t);
                        }
                        continue;
                    }
                    client.ReverseContactPersons = contactPersonOwnerDictionary[reverseClientIds];
                    clientFactory.Modify(client, t);
                }
            }, transaction);
        }

        public static void FixDoubleInnProperty(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // The first statement copies the INN column into property_1_35 wherever the INN is
                // set and property_1_35 is empty. The second statement widens
                // a2_tasks.dogovorClientFio to VARCHAR(2500). Both run as one batch on t.
                var urINNId = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "INN");

                using (SqlCommand cmd =
                    new SqlCommand(
                        $@"update items_15 set property_1_35 = property_1_{urINNId} where property_1_{urINNId} <> '' and property_1_35 = '' ; " + @"alter table a2_tasks alter column dogovorClientFio VARCHAR (2500)",
                        t.Connection as SqlConnection)
                    { Transaction = t as SqlTransaction })
                    cmd.ExecuteNonQuery();
            }, transaction);
        }

        public static void UpdateClientAgreements(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var clientFactory = new ClientItemsFactory();
                var clientFilter = clientFactory.CreateNewEmptyFilter();
                clientFilter.Condition("AgreementJson", SearchSign.NotEqual, "");
                var clientList = new ClientItemsFactory().GetByFilter(clientFilter, t);
                foreach (var client in clientList)
                {
                    // Each agreement's title is regenerated from the view text of its type, and
                    // the client is saved through DBItem.Update within t.
                    var agreements = client.Agreements;
                    agreements.ForEach(x =>
                    {
                        x.AgreementTitle = x.TypeAgreement.ToBaseViewRepresentation();
                    });
                    client.Agreements = agreements;

                    var updSucces = client.DBItem.Update(t);
                    if (!updSucces)
                        throw new Exception("ошибка обновления согласия");
                }
                var agrObjs = new List<TypeAgreementObject>();
                // c counts only the values kept, so SortIndex has no gaps. With enum values None,
                // A and B, the list is A with 0 and B with 1.
                long c = 0;
                foreach (TypeAgreement o in Enum.GetValues(typeof(TypeAgreement)))
                {
                    if (o != TypeAgreement.None)
                    {
                        agrObjs.Add(new TypeAgreementObject { Title = o.ToBaseViewRepresentation(), SortIndex = c });
                        c++;
                    }
                }
                // Stores the list of agreement types as JSON in the TypesAgreement configuration
                // value, using the shared date format settings.
                Base.Config.SetConfigurationValue("TypesAgreement", JsonConvert.SerializeObject(agrObjs, Base.Config.JsonDateFormatSettings));
            }, transaction);
        }

        public static void UpdateClientPrimaryPhoneColumn(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var p_ClearedPrimaryPhone = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ClearedPrimaryPhone");
                // Reads the phones JSON of rows whose ClearedPrimaryPhone is still empty.
                var cmd = new SqlCommand($"select id, property_1_23 from items_15 where property_1_23 <> '' and property_1_{p_ClearedPrimaryPhone} = ''", t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

                var items = new List<KeyValuePair<long, string>>();

                // All rows are buffered and the reader is closed before any update runs, because
                // SqlCommand cannot run on a connection that still has an open SqlDataReader
                // unless MARS is enabled.
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var itemId = Convert.ToInt64(reader[0]);
                            var phonesJson = reader[1].ToString();
                            items.Add(new KeyValuePair<long, string>(itemId, phonesJson));
                        }
                    }

                    reader.Close();
                }

                var sqlUpdate = $"update items_15 set property_1_{p_ClearedPrimaryPhone} = @Phone where id = @ItemId";
                foreach (var item in items)
                {
                    // Rows whose JSON deserializes to null are skipped.
                    var phones = item.Value.Deserialize<Classes.Phones>();
                    if (phones != null)
                    {
                        using (var cmdUpdate = new SqlCommand(sqlUpdate, t.Connection as SqlConnection) { Transaction = t as SqlTransaction })
                        {
                            // A null MainClearingNumber is stored as an empty string, so that row
                            // still matches the select filter on a later run.
                            cmdUpdate.Parameters.AddWithValue("@Phone", phones.MainClearingNumber ?? string.Empty);
                            cmdUpdate.Parameters.AddWithValue("@ItemId", item.Key);
                            cmdUpdate.ExecuteNonQuery();
                        }
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Resolves the three property ids once, outside any transaction. The first InTransaction
        /// call fills the three cleared-phone columns for rows where all three are still 0. The
        /// second call creates one index per column.
        /// </summary>
        public static void UpdateClientThreePhoneColumns(IDbTransaction transaction = null)
        {
            var propIdClearedPhone1 = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ClearedPhone1");
            var propIdClearedPhone2 = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ClearedPhone2");
            var propIdClearedPhone3 = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ClearedPhone3");

            TransactionHelper.InTransaction(t =>
            {
                var cmd = new SqlCommand($@"
                    select id, property_1_23 
                    from items_15 
                    where property_1_23 <> '' 
                        and property_1_{propIdClearedPhone1} = 0
                        and property_1_{propIdClearedPhone2} = 0
                        and property_1_{propIdClearedPhone3} = 0
                    ", t.Connection as SqlConnection) { Transaction = t as SqlTransaction };

                var items = new List<KeyValuePair<long, string>>();

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var itemId = Convert.ToInt64(reader[0]);
                            var phonesJson = reader[1].ToString();
                            items.Add(new KeyValuePair<long, string>(itemId, phonesJson));
                        }
                    }

                    reader.Close();
                }

                var sqlUpdate = $@"
                    update items_15 
                    set property_1_{propIdClearedPhone1} = @Phone1, 
                        property_1_{propIdClearedPhone2} = @Phone2, 
                        property_1_{propIdClearedPhone3} = @Phone3 
                    where id = @ItemId";

                foreach (var item in items)
                {
                    // Each row's phones JSON is parsed; rows that yield null are left at 0.
                    var phones = item.Value.Deserialize<Classes.Phones>();
                    if (phones != null)
                    {
                        using (var cmdUpdate = new SqlCommand(sqlUpdate, t.Connection as SqlConnection) { Transaction = t as SqlTransaction })
                        {
                            cmdUpdate.Parameters.AddWithValue("@ItemId", item.Key);
                            // A missing first, second or third phone is written as 0. A client
                            // with a single phone therefore gets its number in the first column
                            // and 0 in the other two.
                            cmdUpdate.Parameters.AddWithValue("@Phone1", phones.FirstPhone?.PhoneAsNumber ?? 0);
                            cmdUpdate.Parameters.AddWithValue("@Phone2", phones.SecondPhone?.PhoneAsNumber ?? 0);
                            cmdUpdate.Parameters.AddWithValue("@Phone3", phones.ThirdPhone?.PhoneAsNumber ?? 0);
                            cmdUpdate.ExecuteNonQuery();
                        }
                    }
                }
            }, transaction);

            TransactionHelper.InTransaction(t =>
            {
                // {0} is the index suffix and {1} the property id. Formatting with 1 and a
                // property id of 812 gives an index named IndexByPhoneNumber-1 on Property_1_812,
                // sorted descending.
                var createIndexScript = @"
                    CREATE NONCLUSTERED INDEX [IndexByPhoneNumber-{0}]
                    ON [dbo].[Items_15]
                    (
                      [Property_1_{1}] DESC
                    )
                    WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
                    ON [PRIMARY]
                    ";

                using (SqlCommand cmdCreateIndexes1 = new SqlCommand(string.Format(createIndexScript, 1, propIdClearedPhone1), t.Connection as SqlConnection) { Transaction = t as SqlTransaction })
                    cmdCreateIndexes1.ExecuteNonQuery();

                using (SqlCommand cmdCreateIndexes2 = new SqlCommand(string.Format(createIndexScript, 2, propIdClearedPhone2), t.Connection as SqlConnection) { Transaction = t as SqlTransaction })
                    cmdCreateIndexes2.ExecuteNonQuery();

                using (SqlCommand cmdCreateIndexes3 = new SqlCommand(string.Format(createIndexScript, 3, propIdClearedPhone3), t.Connection as SqlConnection) { Transaction = t as SqlTransaction })
                    cmdCreateIndexes3.ExecuteNonQuery();
            }, transaction);
        }

        public static void InitCountRequest(IDbTransaction transaction = null)
        {
            // CountRequest is the target column in items_15, and the property id is resolved for
            // dealTypeId on table id 14.
            var propRequestCount = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "CountRequest");
            var p_client14Id = CoreValues.GetPropertyId(14, "dealTypeId");
            // This variable holds a literal column name, not a property id. The CTE reads that
            // column from items_14 and joins it to items_15.id.
            var p_client15Id = "property_1_23";
            // Counts the items_14 rows with dealTypeId above 0, grouped by their property_1_23
            // value. For example, three such rows with value 7 set CountRequest of items_15 row 7
            // to 3. The join is an inner join, so rows without matches keep their old value.
            string cmdText =
                $@"
                WITH Counts AS (
                    SELECT {p_client15Id}, COUNT(1) AS countRequest
                    FROM items_14
                    WHERE Property_1_{p_client14Id} > 0
                    GROUP BY {p_client15Id}
                )
                UPDATE items_15
                SET property_1_{propRequestCount} = ct.countRequest
                FROM items_15 c
                INNER JOIN Counts ct ON c.id = ct.{p_client15Id}
                ";
            TransactionHelper.InTransaction(t =>
           {
               using (var cmd = new SqlCommand(cmdText, t.Connection as SqlConnection) { Transaction = t as SqlTransaction })
                   cmd.ExecuteNonQuery();
           }, transaction);
        }

        public static void UpdateClientCountPhoneColumn(IDbTransaction transaction = null)
        {
            // Both column ids are resolved before the single statement runs.
            var propCountPhone = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "CountPhone");
            var propClearingPhonesRedundancy = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ClearingPhonesRedundancy");
            // Sets the phone count to the number of colons in ClearingPhonesRedundancy minus one.
            // For example, ":111:222:" has three colons and gives 2, and an empty value gives -1.
            // This runs through Exec.ExecuteNoQuery with the transaction cast to SqlTransaction,
            // not through InTransaction.
            OBBELOR.Libs.DB.Exec.ExecuteNoQuery($"update items_15 set property_1_{propCountPhone} = (LEN(property_1_{propClearingPhonesRedundancy}) - LEN(REPLACE(property_1_{propClearingPhonesRedundancy}, ':', '')) - 1)", transaction as SqlTransaction);
        }
    }
}
