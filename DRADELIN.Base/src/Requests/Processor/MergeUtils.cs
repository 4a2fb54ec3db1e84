/*
 * Moves client data between a request's sales steps (lists of field groups) and a client's merge
 * properties. MergeRequestToRequest copies saved step values onto another deal type's template
 * steps. MergeToClient and MergeToRequest both run GetRequestMerdgeItems to turn steps into a
 * dictionary of merge items keyed by names such as "Fio" or "PassportNumber". They combine that
 * dictionary with the client's properties through MixInTo and MeanfullChanges. MergeToClient
 * returns the combined dictionary, while MergeToRequest writes it back onto cloned steps through
 * ApplyChangesToRequest and SetPassport. The GetItems region holds the paired getters and setters
 * that read and write each client value in a GroupsList, by field type or by complex JSON type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Events;
using DRADELIN.Base.FieldSteps;
using DRADELIN.Base.MergeUtils;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Modules.Configs.Requests;
using DRADELIN.Base.Common.BaseObjects;
using Address = DRADELIN.Base.Classes.Address;
using Field = LANBEREX.Fields.Field;

namespace DRADELIN.Base.Requests.Processor
{
    /// <summary>
    /// The dictionary keys added in GetRequestMerdgeItems are the same strings that
    /// ApplyChangesToRequest and SetPassport look up with ContainsKey. A key renamed on one side is
    /// silently skipped on the other rather than raising an error.
    /// </summary>
    public static class MergeUtils
    {
        /// <summary>
        /// Returns the request's saved steps unchanged when dealTypeId equals the request's own
        /// deal type. Otherwise it returns the editable template steps of the given deal type,
        /// filled with the saved values. The optional tran is handed to
        /// TransactionHelper.InTransaction, and the lambda uses the transaction t it receives for
        /// every load.
        /// </summary>
        public static  List<FieldGroup> MergeRequestToRequest(long requestId, long dealTypeId, System.Data.IDbTransaction tran = null)
        {
            // Declared outside the lambda so the value assigned inside InTransaction can be
            // returned after the call completes.
            List<FieldGroup> result = null;
            TransactionHelper.InTransaction((t) =>
            {
                // A missing request throws here instead of producing an empty result.
                Request request = new RequestItemsFactory().GetById(requestId, t);
                if (request == null) { throw new Exception("переданная заявка не найдена"); }

                // This is the default result, returned as loaded (not cloned) when the deal type
                // does not change.
                List<FieldGroup> fgs = request.GetSalesSteps(t, null).Steps;                                                            
                result = fgs;

                if (dealTypeId != request.DealTypeId)
                {
                    // Only deal types whose base type is None or Request qualify. If several
                    // buffered entries share the ItemID, LastOrDefault picks the last one in
                    // buffer order.
                    DealType dealType = Config.DealTypesBuffer.Values.LastOrDefault(x => (x.DealTypeBaseType == BaseObjectTypes.None || x.DealTypeBaseType == BaseObjectTypes.Request) && x.ItemID == dealTypeId);
                    if (dealType == null) { throw new Exception("Переданный тип услуги не найден"); }

                    List<FieldGroup> groups = dealType.SalesSteps?.GetStepsForEdit(null)?.ToList();//предполагается, что передаются апдэйтнутые стэпы, а то получается муть с ридонли полями
                    // The saved steps are wrapped as clones in a GroupsList so they can be
                    // searched with the GroupsList lookup helpers while the template groups
                    // receive the values.
                    GroupsList dtoSteps = new GroupsList() { Steps = fgs.Select(x => x.CloneGroup(false)).ToList() };// сохранённые стэпы, объединить с шаблоном

                    foreach (FieldGroup g in groups)
                    {
                        foreach (Field f in g.Fields)
                        {
                            // A template field takes the value of the saved field with the same
                            // field type and code. For example, a template field of type "email"
                            // gets the saved email value, while a template field with no saved
                            // counterpart keeps its template value.
                            Field dto = dtoSteps.GetUsualFieldDatasByType(f.FieldType, f.Code)?.Item2;
                            if (dto != null)
                                f.Value = dto.Value;
                        }
                    }

                    // When the deal type changes, the filled template replaces the saved steps as
                    // the result.
                    result = groups;
                }
            },
            tran);

            return result;
        }

        /// <summary>
        /// Builds the filtered merge dictionary that shows how request data would change the
        /// client. A positive clientId loads that client. Zero or a negative id builds empty
        /// properties from clientName and contactPersons. Steps come from the request when
        /// requestId is positive, otherwise from the deal type template. Returns null when the
        /// loaded client has contracts.
        /// </summary>
        public static Dictionary<string, IMergeItem> MergeToClient(User currentUser, long requestId, long dealTypeId, long clientId, string clientName,
            List<ContactPersonDto> contactPersons, List<FieldGroupDTO> groups, System.Data.IDbTransaction tran = null)
        {
            Dictionary<string, IMergeItem> result = null;
            TransactionHelper.InTransaction((t) =>
            {
                Dictionary<string, IMergeItem> merge = null;

                if (clientId > 0)
                {
                    var client = new ClientItemsFactory().GetById(clientId, t);
                    if (client == null) { throw new Exception("переданный клиент не найден"); }
                    // This return only leaves the lambda, so result stays null and MergeToClient
                    // returns null for such a client.
                    if (client.CountContracts > 0)  //Предполагаемый клиент, указанный в заявке, но не найденный в базе.При оформлении договора будет создан новый клиент.Попытка объединения изменений со старым клиентом - ошибка.
                        return;
                    merge = client.GetMergeProperties("RequestClient", true);
                }
                else
                {
                    // Without a stored client, the display name is parsed into a Fio with unknown
                    // gender as the base for the merge.
                    Fio clientFio = Fio.CreateFromString(clientName, Gender.Unknown);
                    
                    // contactPersons must not be null on this path, because Enumerable.Select
                    // throws ArgumentNullException for a null source.
                    merge = MergeClientUtils.CreateEmptyMergeProperties("RequestClient", true, clientFio, readOnly: false, notExists: false, contactPersons: contactPersons.Select(x => ContactPerson.FromDto(x)));
                }

                List<FieldGroup> fgs = null;

                // dealTypeId is used only when requestId is not positive. An existing request
                // supplies its own saved steps instead.
                if (requestId > 0)
                {
                    Request request = new RequestItemsFactory().GetById(requestId, t);
                    if (request == null) { throw new Exception("переданная заявка не найдена"); }

                    fgs = request.GetSalesSteps(t, null).Steps;                                                            
                                        
                }
                else
                {
                    DealType dealType = Config.DealTypesBuffer.Values.LastOrDefault(x =>(x.DealTypeBaseType == BaseObjectTypes.None || x.DealTypeBaseType == BaseObjectTypes.Request)  && x.ItemID == dealTypeId);
                    if (dealType == null) { throw new Exception("Переданный тип услуги не найден"); }

                    fgs = dealType.SalesSteps?.GetStepsForEdit(null)?.ToList();//предполагается, что передаются апдэйтнутые стэпы, а то получается муть с ридонли полями
                }

                // source is false here and true in MergeToRequest, and GetRequestMerdgeItems
                // passes it unchanged to every CreateItem call. The realSteps output is not used
                // further in this method.
                var dto = GetRequestMerdgeItems(currentUser, fgs, groups, false, out List<FieldGroup> realSteps);//новые стэпы, объединить с текущими

                // The request-side items are mixed into the client-side properties here, the
                // opposite direction from MergeToRequest, which calls merge.MixInTo(dto).
                result = dto.MixInTo(merge, "RequestClient", false);
                // Only a negative clientId runs FixContactPersons. A clientId of 0 also takes the
                // empty-properties branch above but skips this step.
                if(clientId < 0)
                    result = result.FixContactPersons();
                // The null-conditional calls keep a null result null. Otherwise the filtered pairs
                // are copied into a new dictionary with the same keys.
                result = result?.MeanfullChanges(false, false, false, false, false, true, true)?.ToDictionary(x => x.Key, x => x.Value);//объединяем, чтоб остались нужные нам поля
            },
            tran);

            return result;
        }

        /// <summary>
        /// Returns the request's real steps, optionally with the client's data applied to clones of
        /// them. Unlike MergeToClient, clientId must name an existing client here because there is
        /// no positive-id check.
        /// </summary>
        public static List<FieldGroup> MergeToRequest(User currentUser, long requestId, long dealTypeId, long clientId, List<FieldGroupDTO> groups, System.Data.IDbTransaction tran = null)
        {
            List<FieldGroup> result = null;
            TransactionHelper.InTransaction((t) =>
            {
                // Whether client data is written into the steps. The configuration check below may
                // clear it.
                bool applyChanges = true;

                var client = new ClientItemsFactory().GetById(clientId, t);
                if (client == null) { throw new Exception("переданный клиент не найден"); }

                // The second argument is false here and true in MergeToClient.
                var merge = client.GetMergeProperties("RequestClient", false);

                List<FieldGroup> fgs = null;

                if (requestId > 0)
                {
                    Request request = new RequestItemsFactory().GetById(requestId, t);
                    if (request == null) { throw new Exception("переданная заявка не найдена"); }

                    fgs = request.GetSalesSteps(t, null).Steps;

                }
                else
                {
                    DealType dealType = Config.DealTypesBuffer.Values.LastOrDefault(x => (x.DealTypeBaseType == BaseObjectTypes.None || x.DealTypeBaseType == BaseObjectTypes.Request) && x.ItemID == dealTypeId);
                    if (dealType == null) { throw new Exception("Переданный тип услуги не найден"); }

                    fgs = dealType.SalesSteps?.GetStepsForEdit(null)?.ToList();//предполагается, что передаются апдэйтнутые стэпы, а то получается муть с ридонли полями
                }

                // The out parameter sets result to the real steps built by GetRealSteps. This is
                // the returned value when applyChanges ends up false.
                var dto = GetRequestMerdgeItems(currentUser, fgs, groups, true, out result);//новые стэпы, объединить с текущими

                // The operation type is compared as an int. Above 50000 changes are never applied.
                // From 1 to 50000 they apply only to a new request (requestId <= 0). At 0 or below
                // they always apply. For example, a value of 10 with requestId 7 gives false, and
                // with requestId 0 gives true.
                if ((int)RequestsConfig.Instance.ToClientMergeOperationType > 50000)
                    applyChanges = false;
                else if ((int)RequestsConfig.Instance.ToClientMergeOperationType > 0)
                    applyChanges &= requestId <= 0;

                if (applyChanges)
                {
                    // The client properties are the base here and the request items are mixed into
                    // them, and FixContactPersons runs for every client.
                    merge = merge.MixInTo(dto, "RequestClient", false)?.FixContactPersons();

                    merge = merge?.MeanfullChanges(false, false, false, false, false, true, true)?.ToDictionary(x => x.Key, x => x.Value);//объединяем, чтоб остались нужные нам поля

                    // Changes are applied to clones of the real steps, and those cloned steps
                    // become the returned result.
                    GroupsList grl = new GroupsList() { Steps = result.Select(x => x.CloneGroup(false)).ToList() };

                    // If the merge chain above produced null, ApplyChangesToRequest throws
                    // ArgumentNullException for changes.
                    grl.ApplyChangesToRequest(currentUser, merge);

                    result = grl.Steps;
                }

            },
            tran);

            return result;
        }


        /// <summary>
        /// GetRealSteps combines the current groups with the incoming DTO groups into realSteps.
        /// Its other outputs are discarded. Every value is then read from clones of those steps.
        /// Each dictionary entry is made by CreateItem from the value, its read-only and not-exists
        /// flags, source and a display label. Every key is added at most once per call, so Add
        /// never meets a duplicate.
        /// </summary>
        public static Dictionary<string, IMergeItem> GetRequestMerdgeItems(User currentUser,
            List<FieldGroup> currentGroups, List<FieldGroupDTO> groups, bool source, out List<FieldGroup> realSteps)
        {
                         
            realSteps = RequestUtilsOperations.GetRealSteps(currentUser, currentGroups, groups, out List<string> clientItems, out List<FieldChange> fieldChange, out Dictionary<string, string> sourceValues, out List<Field> readonlyFields);

            // Reads go through a clone so getters such as GetPassportContainerFull, which can
            // replace a passport's register address, work on copies and not on realSteps itself.
            GroupsList gs = new GroupsList() { Steps = realSteps.Select(x => x.CloneGroup(false)).ToList() };

            var result = new Dictionary<string, IMergeItem>();

            // readonlyF and noExistsF are reused. Each getter call overwrites both before its
            // CreateItem call reads them.
            result.Add("Fio", GetFio(gs, currentUser, out bool readonlyF, out bool noExistsF).CreateItem(readonlyF, noExistsF, source, "Имя"));
            result.Add("Birthday", GetBirthDate(gs, currentUser, out readonlyF, out noExistsF).CreateItem(readonlyF, noExistsF, source, "Дата рождения"));
            result.Add("LivingPlace", GetLivingPlace(gs, currentUser, out readonlyF, out noExistsF).CreateItem(readonlyF, noExistsF, source, "Место проживания"));

            bool? passportExist;
            bool addressNotExists, passportReadonly, addressReadonly, fullPassport;

            // passportExist is tri-state: true when a full passport container field exists, false
            // when only a simple container exists, and null when neither exists. fullPassport is
            // true only in the first case.
            var pass = GetPassportContainerFull(gs, currentUser, out passportExist, out addressNotExists, out passportReadonly, out addressReadonly, out fullPassport);
            var passport = pass?.RealPassport;

            string str = "";
            // The type is stored as its base view text. SetPassport matches this same text against
            // every PassportType value when the "PassportType" change is read back.
            str = passport == null || passport.IsEmpty
                ? null
                : passport.DocumentType.ToBaseViewRepresentation();


            // The type item is never flagged as not existing, even when no passport field is
            // present.
            result.Add("PassportType", str.CreateItem(passportReadonly, false, source, "Тип паспорта"));
            str = string.IsNullOrEmpty(passport?.Number)
                ? null
                : passport.Number;

            // notExists is true only when passportExist is null, that is, when neither kind of
            // passport container is present. The same rule applies to most passport items below.
            result.Add("PassportNumber", str.CreateItem(passportReadonly, 
                notExists: !passportExist.HasValue
                , source: source, displayName: "Номер паспорта"));

            // With no passport object the fullPassport flag decides. Otherwise the passport's own
            // IsFullData decides, so a simple container holding a full-data passport still adds
            // the birth place and issue place items.
            if (passport?.IsFullData ?? fullPassport)
            {
                str = string.IsNullOrEmpty(passport?.Birthplace)
                ? null
                : passport.Birthplace;
                result.Add("PassportBirthPlace", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Место рождения"));

                str = string.IsNullOrEmpty(passport?.IssuedPlace)
                ? null
                :passport.IssuedPlace;
                result.Add("PassportIssuePlace", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Место выдачи паспорта"));
            }

            // An empty register address is reported as null, so the item holds either a non-empty
            // address or nothing.
            var regAddress = passport?.RegisterAddress != null && !passport.RegisterAddress.IsEmpty? passport.RegisterAddress : null;
            result.Add("RegistryAddress", regAddress.CreateItem(addressReadonly, notExists: addressNotExists, source: source,
                        displayName: "Адрес регистрации"));

            // Without a passport object the type-specific keys are still added with null values,
            // so consumers see the same keys. The issue-place code key is included only when
            // fullPassport is set.
            if (passport == null)
            {
                str = null;
                result.Add("PassportSeries", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Серия паспорта"));
                result.Add("PassportIssueDate", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Дата выдачи паспорта"));
                result.Add("PassportCitizenship", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Гражданство"));
                result.Add("PassportExpirationDate", str.CreateItem(passportReadonly, notExists: false, source: source, displayName: "Дата окончания паспорта"));
                if (fullPassport)
                {
                    result.Add("PassportIssuePlaceNo", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source,  
                        displayName: "Код подразделения паспорта"));
                }
            }
            else if (passport is PassportFull)
            {
                // For a full passport, an IssuedDate at or before DateTime2.MinSystemDate counts
                // as unset. A set date is formatted with Base.Config.DefaultDateFormat, the format
                // SetPassport parses when reading dates back.
                var fpass = passport as PassportFull;
                str = string.IsNullOrEmpty(fpass?.Series)
                    ? null
                    : fpass.Series;
                result.Add("PassportSeries", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Серия паспорта"));
                str = fpass == null || DateTime2.MinSystemDate >= fpass.IssuedDate
                    ? null
                    : fpass.IssuedDate.ToString(Base.Config.DefaultDateFormat);
                result.Add("PassportIssueDate", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Дата выдачи паспорта"));
                // The department code item is added only for full-data passports.
                if (fpass?.IsFullData == true)
                {
                    str = string.IsNullOrEmpty(fpass?.IssuedPlaceNo)
                        ? null
                        : fpass.IssuedPlaceNo;
                    result.Add("PassportIssuePlaceNo", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source,    
                        displayName: "Код подразделения паспорта"));
                }
                // Unlike the other strings, an empty Citizenship is passed through as an empty
                // string instead of being turned into null.
                str = passport == null || passport.IsEmpty
                    ? null
                    : fpass?.Citizenship;
                result.Add("PassportCitizenship", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, displayName: "Гражданство"));
                // A full passport has no expiration date, so this item is always null with
                // notExists false.
                str = null;
                result.Add("PassportExpirationDate", str.CreateItem(passportReadonly, notExists: false, source: source, displayName: "Дата окончания паспорта"));
            }
            else if (passport is PassportResidence)
            {
                // A residence passport reports its RegistryDate under the "PassportIssueDate" key
                // and adds no "PassportSeries" or department code items.
                var rpass = passport as PassportResidence;
                str = rpass == null || DateTime2.MinSystemDate >= rpass.ExpirationDate
                    ? null
                    : rpass.ExpirationDate.ToString(Base.Config.DefaultDateFormat);
                result.Add("PassportExpirationDate", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Дата окончания паспорта"));
                str = string.IsNullOrEmpty(rpass?.Citizenship)
                    ? null
                    : rpass.Citizenship;
                result.Add("PassportCitizenship", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Гражданство"));
                // As with every date here, a value at or before DateTime2.MinSystemDate is treated
                // as unset and reported as null.
                str = rpass == null || DateTime2.MinSystemDate >= rpass.RegistryDate
                    ? null
                    : rpass.RegistryDate.ToString(Base.Config.DefaultDateFormat);
                result.Add("PassportIssueDate", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Дата выдачи паспорта"));
            }
            else if (passport is PassportForegin)
            {
                // A foreign passport is mapped exactly like a residence passport: expiration date,
                // citizenship, and RegistryDate under "PassportIssueDate".
                var fpass = passport as PassportForegin;
                str = fpass == null || DateTime2.MinSystemDate >= fpass.ExpirationDate
                    ? null
                    : fpass.ExpirationDate.ToString(Base.Config.DefaultDateFormat);
                result.Add("PassportExpirationDate", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Дата окончания паспорта"));
                str = string.IsNullOrEmpty(fpass?.Citizenship)
                    ? null
                    : fpass.Citizenship;
                result.Add("PassportCitizenship", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Гражданство"));
                str = fpass == null || DateTime2.MinSystemDate >= fpass.RegistryDate
                    ? null
                    : fpass.RegistryDate.ToString(Base.Config.DefaultDateFormat);
                result.Add("PassportIssueDate", str.CreateItem(passportReadonly, notExists: !passportExist.HasValue, source: source, 
                    displayName: "Дата выдачи паспорта"));
            }

            // The remaining values each come from a single getter and carry that getter's own
            // read-only and not-exists flags.
            result.Add("Email", GetEmail(gs, currentUser, out readonlyF, out noExistsF).CreateItem(readonlyF, noExistsF, source, "Электронная почта"));
            result.Add("DriverLicence", GetDriverLicence(gs, currentUser, out readonlyF, out noExistsF).CreateItem(readonlyF, noExistsF, source, "Водительское удостоверение"));
            result.Add("JobPlace", GetJobPlace(gs, currentUser, out readonlyF, out noExistsF).CreateItem(readonlyF, noExistsF, source, "Место работы"));
            result.Add("ContactPersons", GetContactPersons(gs, currentUser, out readonlyF, out noExistsF).CreateItem(readonlyF, noExistsF, source, "Контактные лица"));

            return result;
        }



        /// <summary>
        /// Writes the merge targets back into the groups. FilterNotEquals first narrows the
        /// changes, and then each key present is applied through its setter. Targets must have the
        /// cast types: Fio, string, Address, DriverLicence or JobPlace. A different type throws
        /// InvalidCastException. Only contact persons check the field's read-only and existence
        /// flags. The other setters write regardless.
        /// </summary>
        public static void ApplyChangesToRequest(this GroupsList instance, User currentUser, Dictionary<string, IMergeItem> changes)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            if (changes == null)
                throw new ArgumentNullException(nameof(changes));

            changes = changes.FilterNotEquals();

            string key = "Fio";
            if (changes.ContainsKey(key))
            {
                // When NotExistsTarget is set, the setters write an empty value, which is a new
                // empty object or an empty string, in place of the target.
                instance.SetFio((Fio)changes[key].Target, changes[key].NotExistsTarget);
            }
            key = "Birthday";
            if (changes.ContainsKey(key))
            {
                instance.SetBirthDate((string)changes[key].Target, changes[key].NotExistsTarget);
            }
            key = "LivingPlace";
            if (changes.ContainsKey(key))
            {
                instance.SetLivingPlace((Address)changes[key].Target, changes[key].NotExistsTarget);
            }

            // All passport keys, including "RegistryAddress", are handled together by SetPassport.
            instance.SetPassport(currentUser, changes);

            key = "Email";
            if (changes.ContainsKey(key))
            {
                instance.SetEmail((string)changes[key].Target, changes[key].NotExistsTarget);
            }
            key = "DriverLicence";
            if (changes.ContainsKey(key))
            {
                instance.SetDriverLicence((DriverLicence)changes[key].Target, changes[key].NotExistsTarget);
            }
            key = "JobPlace";
            if (changes.ContainsKey(key))
            {
                instance.SetJobPlace((JobPlace)changes[key].Target, changes[key].NotExistsTarget);
            }

            // Contact persons are read first because the change is applied to the stored list, not
            // written from the target directly.
            var cps = instance.GetContactPersons(currentUser, out bool readonlyF, out bool noExistsF);


            // Contact persons are updated only when the field exists and the current user may edit
            // it.
            if (!readonlyF && !noExistsF)
            {
                cps = cps.ApplyContactPersonsNewObject(changes);

                instance.SetContactPersons(cps, false);//нельзя изменить экземпляр внутри, добавили новый, поэтому вызываем
            }
        }



        #region GetItems

        /// <summary>
        /// Извлечь комплексное значение из группы
        /// </summary>
        /// <typeparam name="T">Тип извлекаемого комплексного значения</typeparam>
        /// <param name="fieldCode">код конкретного поля, если обрабатываются поля нескольких групп</param>
        /// <param name="readonly">Признак, обозначающий, что значение поля недоступно для изменения</param>
        /// <param name="notExists">Признак, обозначающий, что значение поля не существует</param>
        /// <param name="isChanged">Признак, обозначающий, что значение поля было изменено</param>
        public static T GetComplexValue<T>(this GroupsList instance, User currentUser, string fieldCode,
            out bool @readonly, out bool notExists, out bool isChanged) where T : JsonObject
        {
            // Looks up the first field holding a complex JSON value of type T, optionally narrowed
            // by fieldCode, and reports its flags. An absent field and an empty value both return
            // null. Callers can tell them apart only through notExists.
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            // fieldCode is passed on, so a given code selects that field; with a null code the
            // first field of type T is returned.
            var t = instance.GetFieldDatasByComplexType<T>(fieldCode);
            // With no matching field, the value counts as read-only and not existing, and
            // unchanged.
            if (t == null)
            {
                @readonly = true;
                notExists = true;
                isChanged = false;
                return null;
            }

            T complexValue = t.Item1;
            // A value counts as changed when the field's stored Value text differs from the parsed
            // object's Json, or when the field itself is flagged as changed.
            // GetPassportContainerFull uses this to decide whether a separate address field
            // overrides the passport's address.
            isChanged = t.Item2.Value != complexValue.Json || t.Item2.IsChanged;
            // Read-only means the current user lacks edit rights on the tuple's third element, as
            // reported by CanCurrentUserEdit.
            @readonly = !t.Item3.CanCurrentUserEdit(currentUser);
            notExists = false;

            // An empty object is returned as null while notExists stays false.
            return complexValue?.IsEmpty == false ? complexValue : null;
        }
        /// <summary>
        /// Записать комплексное значение в набор групп
        /// </summary>
        /// <typeparam name="T">Тип комплексного значения</typeparam>
        /// <param name="value">Устанавливаемое значение</param>
        /// <param name="fieldCode">код конкретного поля, если обрабатываются поля нескольких групп</param>
        /// <param name="notExists">Признак, обозначающий, что значение поля не существует</param>
        public static void SetComplexValue<T>(this GroupsList instance, T value, string fieldCode, bool notExists) where T : JsonObject, new()
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            // Nothing null is ever written. Both notExists and a null value store a fresh new T(),
            // and otherwise the given value is stored.
            instance.SetFieldDatasByComplexType(notExists ? new T() : (value ?? new T()), fieldCode);
        }
        /// <param name="fieldCode">код конкретного поля, если обрабатываются поля нескольких групп</param>
        public static string GetUsualValue(this GroupsList instance, User currentUser, string fieldType, string fieldCode, out bool @readonly, out bool notExists)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            // Unlike complex values, fieldCode is not passed on; the lookup is by field type
            // only.
            var t = instance.GetUsualFieldDatasByType(fieldType, null);
            // With no field of that type, the value counts as read-only and not existing.
            if (t == null)
            {
                @readonly = true;
                notExists = true;
                return null;
            }


            string value = t.Item1;
            @readonly = !t.Item3.CanCurrentUserEdit(currentUser);
            notExists = false;

            // An empty string is normalized to null, so callers get either a non-empty value or
            // null.
            return !string.IsNullOrEmpty(value) ? value : null;
        }

        /// <param name="fieldCode">код конкретного поля, если обрабатываются поля нескольких групп</param>
        public static void SetUsualValue(this GroupsList instance, string fieldType, string fieldCode, string value, bool notExists)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            // notExists stores an empty string in place of value. A null value is passed on as it
            // is.
            instance.SetUsualFieldDatasByType(fieldType, notExists ? "" : value, fieldCode);
        }




        /// <summary>
        /// Извлечь значение ФИО из группы
        /// </summary>
        /// <param name="readonly">Признак, обозначающий, что значение поля недоступно для изменения</param>
        /// <param name="notExists">Признак, обозначающий, что значение поля не существует</param>
        public static Fio GetFio(this GroupsList instance, User currentUser, out bool @readonly, out bool notExists)
        {
            // The complex Fio field takes priority. If that field exists, its value is returned
            // even when it is null because it is empty. Only when no Fio field exists does the
            // plain "client-fio" text field get read, formatted with DRADELIN.Validator.Fio.Format
            // and parsed. In that case the flags come from the second lookup.
            Fio fio = instance.GetComplexValue<Fio>(currentUser, null, out @readonly, out notExists, out _);
            if(!notExists)
                return fio;

            var result = instance.GetUsualValue(currentUser, "client-fio", null, out @readonly, out notExists);

            return notExists || string.IsNullOrEmpty(result)
                ? null
                : Fio.CreateFromStringArray(DRADELIN.Validator.Fio.Format(result), Gender.Unknown);
        }
        /// <summary>
        /// Записать ФИО в набор групп
        /// </summary>
        /// <param name="value">Устанавливаемое значение</param>
        /// <param name="notExists">Признак, обозначающий, что значение поля не существует</param>
        public static void SetFio(this GroupsList instance, Fio value, bool notExists)
        {
            // Both the complex Fio field and the plain "client-fio" field are written so either
            // representation can be read back by GetFio. A null value stores an empty Fio and
            // passes null as the text.
            instance.SetComplexValue(value, null, notExists);
            instance.SetUsualValue("client-fio", null, value?.Result, notExists);
        }


        public static string GetBirthDate(this GroupsList instance, User currentUser, out bool @readonly, out bool notExists)
        {
            // The field type string is matched exactly, spelling included, so it must equal the
            // configured field type.
            return instance.GetUsualValue(currentUser, "client-birtday", null, out @readonly, out notExists);
        }
        public static void SetBirthDate(this GroupsList instance, string value, bool notExists)
        {
            instance.SetUsualValue("client-birtday", null, value, notExists);
        }

        public static string GetEmail(this GroupsList instance, User currentUser, out bool @readonly, out bool notExists)
        {
            return instance.GetUsualValue(currentUser, "email", null, out @readonly, out notExists);
        }
        public static void SetEmail(this GroupsList instance, string value, bool notExists)
        {
            instance.SetUsualValue("email", null, value, notExists);
        }

        public static DriverLicence GetDriverLicence(this GroupsList instance, User currentUser, out bool @readonly, out bool notExists)
        {
            return instance.GetComplexValue<DriverLicence>(currentUser, null, out @readonly, out notExists, out _);
        }
        public static void SetDriverLicence(this GroupsList instance, DriverLicence value, bool notExists)
        {
            instance.SetComplexValue(value, null, notExists);
        }

        public static JobPlace GetJobPlace(this GroupsList instance, User currentUser, out bool @readonly, out bool notExists)
        {
            return instance.GetComplexValue<JobPlace>(currentUser, null, out @readonly, out notExists, out _);
        }
        public static void SetJobPlace(this GroupsList instance, JobPlace value, bool notExists)
        {
            instance.SetComplexValue(value, null, notExists);
        }

        public static ContactPersons GetContactPersons(this GroupsList instance, User currentUser, out bool @readonly, out bool notExists)
        {
            return instance.GetComplexValue<ContactPersons>(currentUser, null, out @readonly, out notExists, out _);
        }
        public static void SetContactPersons(this GroupsList instance, ContactPersons value, bool notExists)
        {
            instance.SetComplexValue(value, null, notExists);
        }

        public static Address GetLivingPlace(this GroupsList instance, User currentUser, out bool @readonly, out bool notExists)
        {
            // Living place and registry address are both Address fields. The codes
            // "client-address-leaving" and "client-address-register" select which one is meant.
            return instance.GetComplexValue<Address>(currentUser, "client-address-leaving", out @readonly, out notExists, out _);
        }
        public static void SetLivingPlace(this GroupsList instance, Address value, bool notExists)
        {
            instance.SetComplexValue(value, "client-address-leaving", notExists);
        }

        public static PassportContainerFull GetPassportContainerFull(this GroupsList instance, User currentUser, out bool @readonly, out bool notExists)
        {
            // The change flag is not needed by callers of this overload and is discarded.
            return instance.GetComplexValue<PassportContainerFull>(currentUser, null, out @readonly, out notExists, out bool isChanged);
        }
        public static void SetPassportContainerFull(this GroupsList instance, PassportContainerFull value, bool notExists)
        {
            instance.SetComplexValue(value, null, notExists);
        }

        public static Address GetRegistryAddress(this GroupsList instance, User currentUser, out bool @readonly, out bool notExists, out bool isChanged)
        {
            return instance.GetComplexValue<Address>(currentUser, "client-address-register", out @readonly, out notExists, out isChanged);
        }
        public static void SetRegistryAddress(this GroupsList instance, Address value, bool notExists)
        {
            instance.SetComplexValue(value, "client-address-register", notExists);
        }

        public static PassportContainer GetPassportContainer(this GroupsList instance, User currentUser, out bool @readonly, out bool notExists)
        {
            return instance.GetComplexValue<PassportContainer>(currentUser, null, out @readonly, out notExists, out _);
        }
        public static void SetPassportContainer(this GroupsList instance, PassportContainer value, bool notExists)
        {
            instance.SetComplexValue(value, null, notExists);
        }
        
        /// <summary>
        /// Combines the passport field with the separate registry address field into one full
        /// container for GetRequestMerdgeItems. It prefers the full passport container. Otherwise
        /// it falls back to the simple container, and failing that to a blank full passport. When
        /// the address field was changed and shows a different display address, that address
        /// replaces the passport's register address.
        /// </summary>
        public static PassportContainerFull GetPassportContainerFull(this GroupsList instance, User currentUser, 
            out bool? passportExist, out bool addressNotExtists, out bool passportReadonly, out bool addressReadonly, out bool isFullPassport)
        {
            PassportContainerFull pf = instance.GetPassportContainerFull(currentUser, out bool readonlyPf, out bool notExistsPf);
            Address address = instance.GetRegistryAddress(currentUser, out addressReadonly, out addressNotExtists, out bool isChanged);

            // When a full container field exists, its flags override those of the separate address
            // field. The address is then reported as existing, with the passport's read-only
            // state.
            if (!notExistsPf)
            {
                passportExist = true;
                addressNotExtists = false;

                passportReadonly = readonlyPf;
                addressReadonly = readonlyPf;

                isFullPassport = true;

                // The address field wins only if it was changed and its DisplayAddress differs.
                // For example, passport address "A" and an edited address field "B" give a
                // passport with address "B". An unedited field leaves "A" in place.
                if (!addressNotExtists && address != null && pf.RealPassport != null && pf.RealPassport.RegisterAddress.DisplayAddress != address.DisplayAddress && isChanged)
                {
                    pf.RealPassport.RegisterAddress = address;
                }

                return pf;
            }

            isFullPassport = false;

            // The result of Clone() is used, so the register address change below is made on that
            // object and not on the container returned by the lookup.
            var password = (PassportContainer)instance.GetPassportContainer(currentUser, out passportReadonly, out notExistsPf)?.Clone();

            // false means only a simple container exists, and null means no passport field exists
            // at all.
            passportExist = !notExistsPf ? false: null as bool?;

            // With no stored simple passport, a blank full-data PassportFull is used. In this
            // branch the returned container therefore always has a RealPassport, even though
            // isFullPassport is false.
            IPassport pass = password?.RealPassport ?? new PassportFull() { IsFullData = true };

            if (!addressNotExtists && address != null && pass.RegisterAddress.DisplayAddress != address.DisplayAddress && isChanged)
            {
                pass.RegisterAddress = address;
            }

            // Even a simple container's passport is returned wrapped in a new full container, so
            // callers handle one container type.
            return new PassportContainerFull() { RealPassport = pass };
        }
        /// <summary>
        /// Applies the passport-related merge keys. The registry address field is written first.
        /// Then the target container is chosen: the full container if it exists and is editable,
        /// otherwise the simple container under the same conditions, otherwise none, in which case
        /// only the address field was updated. Common values are written onto the existing or new
        /// passport, type-specific ones by passport class, and the container is rewritten only if
        /// something changed.
        /// </summary>
        public static void SetPassport(this GroupsList instance, User currentUser, Dictionary<string, IMergeItem> changes)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            if (changes == null)
                throw new ArgumentNullException(nameof(changes));

            string key;

            key = "RegistryAddress";
            if (changes.ContainsKey(key))
            {
                // The address field is written before the passport is read below, so the separate
                // field and the passport's own address are both kept in step with the change.
                instance.SetRegistryAddress(changes[key].NotExistsTarget ? null : (Address)changes[key].Target, changes[key].NotExistsTarget);
            }

            IPassport passportTemplate = null, passOldReal = null;
            bool isFullPass = false;
            // This is the three-flag overload, which reads only the full container field and not
            // the separate address field.
            var t = instance.GetPassportContainerFull(currentUser, out bool readonlyPf, out bool notExistsPf);
            bool hasChanges = false;

            if (!notExistsPf && !readonlyPf)
            {
                isFullPass = true;
                passOldReal = t?.RealPassport;
                // The template is used only when no passport object exists yet, or when the
                // passport type changes.
                passportTemplate = new PassportFull() { IsFullData = true }; // complete pass
            }
            else
            {
                var passcon = instance.GetPassportContainer(currentUser, out readonlyPf, out notExistsPf);
                if (!notExistsPf && !readonlyPf)
                {
                    passOldReal = passcon?.RealPassport;
                    passportTemplate = new PassportFull() { IsFullData = false }; // simple pass
                }
            }

            if (passportTemplate != null)
            {
                key = "PassportType";
                if (changes.ContainsKey(key))
                {
                    // The target text is compared with each PassportType's base view text. If
                    // nothing matches, the type stays Rf. Only Residence and Foregin replace the
                    // PassportFull template.
                    PassportType type = PassportType.Rf;
                    foreach (PassportType pt in Enum.GetValues(typeof(PassportType)))
                    {
                        if (changes[key].Target.ToString() == PassportHelper.ToBaseViewRepresentation(pt))
                        {
                            type = pt;
                            break;
                        }
                    }

                    switch (type)
                    {
                        case PassportType.Residence:
                            passportTemplate = new PassportResidence() { IsFullData = isFullPass };
                            break;
                        case PassportType.Foregin:
                            passportTemplate = new PassportForegin() { IsFullData = isFullPass };
                            break;
                    }

                    // An existing full-container passport of the same type is edited in place. A
                    // different type is replaced by the new empty template, so old values not
                    // carried in the changes are dropped. For example, an Rf passport changed to
                    // Foregin starts as a blank PassportForegin.
                    if (t?.RealPassport != null)
                        passOldReal = t.RealPassport.DocumentType == type ? t.RealPassport : passportTemplate;
                    else
                        passOldReal = passOldReal ?? passportTemplate;
                }
                else
                {
                    // Without a type change, the stored passport is edited, or the template when
                    // none is stored.
                    passOldReal = passOldReal ?? passportTemplate;
                }

                // Address, issue place and birth place are written only to full-data passports. A
                // null or not-existing target becomes an empty Address or an empty string.
                if (passOldReal.IsFullData)
                {
                    key = "RegistryAddress";
                    if (changes.ContainsKey(key))
                    {
                        passOldReal.RegisterAddress = (changes[key].NotExistsTarget ? null : (Address)changes[key].Target) ?? new Address();
                        hasChanges = true;
                    }
                    key = "PassportIssuePlace";
                    if (changes.ContainsKey(key))
                    {
                        passOldReal.IssuedPlace = (changes[key].NotExistsTarget ? null : (string)changes[key].Target) ?? "";
                        hasChanges = true;
                    }
                    key = "PassportBirthPlace";
                    if (changes.ContainsKey(key))
                    {
                        passOldReal.Birthplace = (changes[key].NotExistsTarget ? null : (string)changes[key].Target) ?? "";
                        hasChanges = true;
                    }
                }
                key = "PassportNumber";
                if (changes.ContainsKey(key))
                {
                    passOldReal.Number = (changes[key].NotExistsTarget ? null : (string)changes[key].Target) ?? "";
                    hasChanges = true;
                }
                key = "PassportIssueDate";
                string tempString;
                if (changes.ContainsKey(key))
                {
                    tempString = (string)changes[key].Target;
                    // The date must match Base.Config.DefaultDateFormat exactly under the
                    // invariant culture. A missing, unparsable or not-existing value stores
                    // DateTime2.MinSystemDate, which GetRequestMerdgeItems reports as unset. This
                    // key always sets RegistryDate, whatever the passport type.
                    passOldReal.RegistryDate = (!changes[key].NotExistsTarget
                        && tempString != null && DateTime.TryParseExact(tempString, Base.Config.DefaultDateFormat,
                        System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dt) ? dt as DateTime? : null) ?? DateTime2.MinSystemDate;
                    hasChanges = true;
                }
                // A full passport additionally takes the department code and series. It is written
                // back into the same kind of container it came from, and only when some change,
                // common or specific, was applied.
                var passportFull = passOldReal as PassportFull;

                if (passportFull != null)
                {
                    key = "PassportIssuePlaceNo";
                    if (changes.ContainsKey(key))
                    {
                        passportFull.IssuedPlaceNo = (changes[key].NotExistsTarget ? null : (string)changes[key].Target) ?? "";
                        hasChanges = true;
                    }
                    key = "PassportSeries";
                    if (changes.ContainsKey(key))
                    {
                        passportFull.Series = (changes[key].NotExistsTarget ? null : (string)changes[key].Target) ?? "";
                        hasChanges = true;
                    }

                    if (hasChanges)
                        if (isFullPass)
                            instance.SetPassportContainerFull(new PassportContainerFull() { RealPassport = passportFull }, false);
                        else
                            instance.SetPassportContainer(new PassportContainer() { RealPassport = passportFull }, false);
                    return;
                }
                
                else if (passOldReal is PassportForegin passportForeign)
                {
                    key = "PassportExpirationDate";
                    if (changes.ContainsKey(key))
                    {
                        tempString = (string)changes[key].Target;
                        passportForeign.ExpirationDate = (!changes[key].NotExistsTarget 
                            && tempString != null && DateTime.TryParseExact(tempString, Base.Config.DefaultDateFormat, 
                            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dt) ? dt as DateTime? : null) ?? DateTime2.MinSystemDate;
                        hasChanges = true;
                    }
                    key = "PassportCitizenship";
                    if (changes.ContainsKey(key))
                    {
                        passportForeign.Citizenship = (changes[key].NotExistsTarget ? null : (string)changes[key].Target) ?? "";
                        hasChanges = true;
                    }

                    if (hasChanges)
                        if (isFullPass)
                            instance.SetPassportContainerFull(new PassportContainerFull() { RealPassport = passportForeign }, false);
                        else
                            instance.SetPassportContainer(new PassportContainer() { RealPassport = passportForeign }, false);
                    return;
                }
                // A residence passport is handled exactly like a foreign passport.
                if (passOldReal is PassportResidence passportResidence)
                {
                    key = "PassportExpirationDate";
                    if (changes.ContainsKey(key))
                    {
                        tempString = (string)changes[key].Target;
                        passportResidence.ExpirationDate = (!changes[key].NotExistsTarget &&
                            tempString != null && DateTime.TryParseExact(tempString, Base.Config.DefaultDateFormat,
                            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None,
                            out DateTime dt) ? dt as DateTime? : null) ?? DateTime2.MinSystemDate;
                        hasChanges = true;
                    }
                    key = "PassportCitizenship";
                    if (changes.ContainsKey(key))
                    {
                        passportResidence.Citizenship = (changes[key].NotExistsTarget ? null : (string)changes[key].Target) ?? "";
                        hasChanges = true;
                    }

                    if (hasChanges)
                        if (isFullPass)
                            instance.SetPassportContainerFull(new PassportContainerFull() { RealPassport = passportResidence }, false);
                        else
                            instance.SetPassportContainer(new PassportContainer() { RealPassport = passportResidence }, false);
                    return;
                }

                // Reached only for a passport of none of the three classes above. Any changes are
                // then always saved into a full container, regardless of isFullPass.
                if (hasChanges)
                    instance.SetPassportContainerFull(new PassportContainerFull() { RealPassport = passOldReal }, false);
            }
        }
        #endregion
    }
}
