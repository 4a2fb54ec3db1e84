/*
 * One-off data migrations that backfill and repair request records, their clients, imprest payment
 * categories, deal-type settings and big-data rows. Every public method wraps its work in
 * TransactionHelper.InTransaction and passes on the optional caller transaction, so the methods
 * can run alone or share one outer transaction. Some methods write raw SQL against the items_14
 * table, looking up the dynamic column suffix with CoreValues.GetPropertyId. Others load typed
 * objects through the item factories, change properties and save each object, throwing on the
 * first failed save. The methods share no state and do not depend on one another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs;
using OBBELOR.Libs.DB;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Money;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Requests;
using DRADELIN.Phone;

namespace DRADELIN.Base.DbMigrations.Requests
{
    public static class Actual
    {
        public static void ResetFlagSendToExternalServices(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // The column is named property_1_<id>, so the id is resolved at run time. Only
                // rows currently at 1 are reset, which makes a second run touch nothing.
                long propertyId = CoreValues.GetPropertyId(14, "UploadedToExternalSystem");
                new SqlCommand($"update items_14 set property_1_{propertyId} = 0 where property_1_{propertyId} = 1", t.Connection as SqlConnection)
                { Transaction = t as SqlTransaction }.ExecuteNonQuery();
            }, transaction);
        }

        /// <summary>
        /// Collects every request in id batches and sets each client's LastRequestClosedDateTime
        /// from the states of that client's requests.
        /// </summary>
        public static void InitClientsLastRequestClosedTime(IDbTransaction transaction = null)
        {
            // Both values are filled inside the first transaction lambda and read after it
            // returns. If the table is empty or max(id) is not positive, the rest of the method is
            // skipped.
            long maxId = 0;
            long currentId = 0;
            TransactionHelper.InTransaction(t =>
            {
                var maxIdCommand = new SqlCommand($"select max(id) from items_14", t.Connection as SqlConnection);
                maxIdCommand.Transaction = t as SqlTransaction;
                maxId = Exec.ExecuteScalar(maxIdCommand);

                var minIdCommand = new SqlCommand($"select min(id) from items_14", t.Connection as SqlConnection);
                minIdCommand.Transaction = t as SqlTransaction;
                currentId = Exec.ExecuteScalar(minIdCommand);
            }, transaction);

            // Batch width. With min id 1 the first batch covers ids 1 to 1000, since the upper
            // bound is exclusive.
            long limit = 1000;

            if (maxId > 0)
            {
                var allRequest = new List<Request>();
                var clientIds = new Dictionary<long, long>();
                // The bound is maxId + limit, so the last batch still starts at or before maxId.
                // With min 1 and max 2500, batches start at 1, 1001, 2001 and 3001, and the last
                // of these reads nothing.
                while (currentId < maxId + limit)
                {
                    // Each batch is a separate InTransaction call with the same optional outer
                    // transaction. allRequest and clientIds keep growing across calls, so all
                    // requests stay in memory until the client pass.
                    TransactionHelper.InTransaction(t =>
                    {
                        RequestItemsFactory factory = new RequestItemsFactory();
                        var query = factory.CreateNewEmptyFilter()
                            .Condition(DbItemField.ID, SearchSign.GreaterOrEqual, currentId)
                            .Condition(DbItemField.ID, SearchSign.Lower, currentId + limit);

                        var requests = factory.GetByFilter(query, t);
                        allRequest.AddRange(requests);

                        foreach (var request in requests)
                        {
                            // Every request of a client adds the same key, so the dictionary
                            // serves as a set of distinct client ids.
                            if (!clientIds.ContainsKey(request.ClientId))
                            {
                                clientIds.Add(request.ClientId, request.ClientId);
                            }
                        }

                    }, transaction);

                    currentId += limit;
                }

                TransactionHelper.InTransaction(t =>
                {
                    var clientFactory = new ClientItemsFactory();
                    var clients = clientFactory.GetByIds(clientIds.Values.ToList(), t);
                    int index = clients.Count();
                    foreach (var client in clients)
                    {
                        // Newest state change comes first, so FirstOrDefault on closed requests
                        // below picks the most recent closing time.
                        var requests = allRequest.Where(x => x.ClientId == client.ID).OrderByDescending(x => x.WorkingStateChangedTime);
                        // A client with no loaded requests gets MinSystemDate. The guard below
                        // then skips the save for that client.
                        if (requests.Count() == 0)
                        {
                            client.LastRequestClosedDateTime = DateTime2.MinSystemDate;
                        }
                        else if (requests.Count(x => x.State == RequestState.Process || x.State == RequestState.New) > 0)
                        {
                            client.LastRequestClosedDateTime = DateTime2.MaxSystemDate;
                        }
                        else if (requests.Count(x => x.State == RequestState.Closed) > 0)
                        {
                            client.LastRequestClosedDateTime = requests.FirstOrDefault(x => x.State == RequestState.Closed)?.WorkingStateChangedTime
                                ?? DateTime2.MinSystemDate;
                        }

                        // Saves only when the value differs from MinSystemDate. A failed save
                        // aborts the whole pass with the client id.
                        if (client.LastRequestClosedDateTime != DateTime2.MinSystemDate && !client.Update(t))
                        {
                            throw new Exception($"ошибка обновления клиента: {client.ID}");
                        }
                    }
                }, transaction);
            }
        }

        /// <summary>
        /// Makes sure one payment category with alias paysCategoryImprest exists, then moves all
        /// imprest-flagged payments into it while keeping their old category in the description.
        /// </summary>
        public static void FixImprestPayments(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Matching lowercases the title, so differently cased titles are treated as the
                // same category. If several match, only the first is used.
                var existingCategory = CategoriesFactory.GetCategories(t)
                    .Where(x => x.Title.ToLower() == "подотчет")
                    .FirstOrDefault();

                if (existingCategory != null)
                {
                    // Alias and profit type are rewritten only when the alias differs, so a repeat
                    // run makes no save here.
                    if (existingCategory.DBItem.Alias != "paysCategoryImprest")
                    {
                        existingCategory.ProfitType = ProfitTypes.None;
                        existingCategory.DBItem.Alias = "paysCategoryImprest";

                        if (!existingCategory.Update(t))
                        {
                            throw new Exception($"ошибка задания алиаса для категории");
                        }
                    }
                }
                else
                {
                    // The created category needs the same alias and profit type as the reused one,
                    // and it gets a separate Update call to store them.
                    existingCategory = CategoriesFactory.AddCategory("Подотчет", t);
                    existingCategory.ProfitType = ProfitTypes.None;
                    existingCategory.DBItem.Alias = "paysCategoryImprest";
                    
                    if (!existingCategory.Update(t))
                    {
                        throw new Exception($"ошибка задания алиаса для категории");
                    }
                }

                // The shared in-memory CategoriesBuffer is keyed by item id. Adding only when the
                // key is missing avoids a duplicate-key exception on reruns.
                if (!DRADELIN.Base.PaymentCategories.Config.CategoriesBuffer.ContainsKey(existingCategory.ItemID))
                {
                    DRADELIN.Base.PaymentCategories.Config.CategoriesBuffer.Add(existingCategory.ItemID, existingCategory);
                }
                
                var factory = new PaymentItemsFactory();
                var filter = factory.CreateFilter();
                // Raw SQL fragments choose payments with objectType 0 and the imprest flag set,
                // newest by factCreationDate first.
                filter.AdditionalFilter = $"objectType = 0 and imprestFlag = 1";
                filter.OrderQuery = "order by factCreationDate desc";
                filter.OrderColumnType = "datetime";

                // This read passes null for the transaction instead of t. A null result becomes an
                // empty list, so the loop simply does nothing.
                var payments = factory.GetByFilter(filter, null)?.ToList() ?? new List<PayTask>();
                foreach (var payment in payments)
                {
                    // Example: description "A", category "B", subcategory "C", employee "U"
                    // becomes "A Категория: B, C сотрудник: U". A payment already in the imprest
                    // category only gets the employee suffix.
                    string description = payment.MoneyDescription;

                    if (payment.CategoryTitle.ToLower() != "подотчет")
                    {
                        description += " Категория: " + payment.CategoryTitle;
                        
                        if (payment.SubCategory != "")
                        {
                            description += ", " + payment.SubCategory;
                        }
                    }

                    // ImprestUserName is compared with "" and not tested for null.
                    if (payment.ImprestUserName != "")
                    {
                        description += " сотрудник: " + payment.ImprestUserName;
                    }

                    payment.MoneyDescription = description;
                    // The category id and title are replaced after the old title has been copied
                    // into the description.
                    payment.CategoryId = existingCategory.ItemID;
                    payment.CategoryTitle = existingCategory.Title;

                    if (!payment.Update(t))
                    {
                        throw new Exception($"ошибка обновления платежа подотчета");
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Sets the LastActionDate column to the later of CreationDate and property_1_9.
        /// </summary>
        public static void InitLastActionTime(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                long lastActionPropertyId = CoreValues.GetPropertyId(14, "LastActionDate");
                // The first statement must run first, so every row has a base value. The second
                // only raises it where property_1_9 is later, for example CreationDate Jan 1 and
                // property_1_9 Mar 3 give Mar 3.
                new SqlCommand($"update items_14 set property_1_{lastActionPropertyId} = CreationDate", t.Connection as SqlConnection)
                { Transaction = t as SqlTransaction }.ExecuteNonQuery();

                new SqlCommand($"update items_14 set property_1_{lastActionPropertyId} = property_1_9 where property_1_9 > property_1_{lastActionPropertyId}", t.Connection as SqlConnection)
                { Transaction = t as SqlTransaction }.ExecuteNonQuery();

            }, transaction);
        }

        public static void FixLastManagerId(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Copies property_1_7 into property_1_10 wherever the latter is zero or negative,
                // so rows that already hold a positive value are left alone.
                new SqlCommand($"update items_14 set property_1_10 = property_1_7 where property_1_10 <= 0", t.Connection as SqlConnection)
                { Transaction = t as SqlTransaction }.ExecuteNonQuery();
            }, transaction);
        }

        /// <summary>
        /// For requests matching condition 34 = 2, derives CloseRequestTime and
        /// WorkingStateChangedTime from the working state and LastManagerActivityTime.
        /// </summary>
        public static void FixStatesTime(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new RequestItemsFactory();
                var query = factory.CreateNewEmptyFilter().Condition(34, 2L);
                var requests = factory.GetByFilter(query, t);
                foreach (var request in requests)
                {
                    switch (request.WorkingState)
                    {
                        // Unknown only clears the close time. WorkingStateChangedTime is kept as
                        // it is.
                        case RequestWorkingState.Unknown:
                            request.CloseRequestTime = DateTime2.MinSystemDate;
                            break;
                        // The three final outcomes and ProcessingCancel all take the close time
                        // from the last manager activity and copy it into the state-change time.
                        case RequestWorkingState.ClientFailure:
                        case RequestWorkingState.CompanyFailure:
                        case RequestWorkingState.Success:
                            request.CloseRequestTime = request.LastManagerActivityTime;
                            request.WorkingStateChangedTime = request.CloseRequestTime;
                            break;
                        // Still in work: no close time, but the state-change time moves to the
                        // last manager activity.
                        case RequestWorkingState.InProcess:
                            request.CloseRequestTime = DateTime2.MinSystemDate;
                            request.WorkingStateChangedTime = request.LastManagerActivityTime;
                            break;
                        case RequestWorkingState.ProcessingCancel:
                            request.CloseRequestTime = request.LastManagerActivityTime;
                            request.WorkingStateChangedTime = request.CloseRequestTime;
                            break;
                        // Any other enum value stops the migration with the item id, so no partial
                        // set of rows is saved.
                        default:
                            throw new Exception($"неизвестный статус обработки: {request.DBItem.ID}");
                    }

                    if (!request.Update(t))
                    {
                        throw new Exception($"ошибка обновления: {request.DBItem.ID}");
                    }
                }

            }, transaction);
        }

        /// <summary>
        /// Rebuilds the phone list of each request whose property 5 does not deserialize to a
        /// Phones object, splitting the raw text into separate numbers.
        /// </summary>
        public static void UpdatePhones(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new RequestItemsFactory();
                var requests = factory.GetAll(t);
                // ToList takes a snapshot of the results before any item is changed inside the
                // loop.
                foreach (var request in requests.ToList())
                {
                    var item = request.DBItem;
                    if (item == null)
                        continue;

                    bool update = false;

                    bool needToCreateNew = false;
                    // A parse error and a JSON null both mark the value as needing conversion.
                    // Valid JSON is left untouched.
                    try
                    {
                        var converted = Newtonsoft.Json.JsonConvert.DeserializeObject<Classes.Phones>(item.Properties[5].StringValue);
                        if (converted == null)
                        {
                            needToCreateNew = true;
                        }
                    }
                    catch (Newtonsoft.Json.JsonException)
                    {
                        needToCreateNew = true;
                    }

                    if (needToCreateNew)
                    {
                        // Commas, semicolons, pipes, colons and dots all count as separators, and
                        // empty pieces are dropped. So "111;;222" yields two pieces.
                        var splitted = item.Properties[5].StringValue
                            .Split(new[] { ',', ';', '|', ':', '.' }, StringSplitOptions.RemoveEmptyEntries);

                        var phones = new Classes.Phones();
                        int counter = 0;
                        // counter is incremented as ToList runs the lambda, so titles follow split
                        // order: Контактный1, Контактный2, and so on. A piece later dropped as a
                        // duplicate still uses up its number, which leaves a gap in the titles.
                        var phonesList = splitted.Select(p => new PhoneInfo
                        {
                            Title = $"Контактный{++counter}",
                            OriginalPhone = p,
                            International = PhoneNumberUtils.ParseNumber(p)?.Item2 ?? false,
                            Comment = ""
                        }).ToList();

                        foreach (var phone in phonesList)
                        {
                            // A phone is skipped only when a kept phone has the same non-empty
                            // ClearingPhone. Entries with an empty ClearingPhone are never treated
                            // as duplicates.
                            if (!phones.List.Any(p => !string.IsNullOrEmpty(p.ClearingPhone) && p.ClearingPhone == phone.ClearingPhone))
                            {
                                phones.Add(phone);
                            }
                        }
                        
                        request.Phones = phones;
                        update = true;
                    }

                    // Only converted requests are saved, through CoreValues.UpdateCoreItem on the
                    // raw item.
                    if (update && !CoreValues.UpdateCoreItem(request.DBItem, t))
                    {
                        throw new Exception($"ошибка обновления: {request.DBItem.ID}");
                    }
                }

            }, transaction);
        }

        /// <summary>
        /// For requests where field 41 equals 0, copies sum, start date and string number from the
        /// linked contract.
        /// </summary>
        public static void InitDealDateAndSum(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new RequestItemsFactory();
                var query = factory.CreateNewEmptyFilter().Condition(41, SearchSign.Equal, 0);
                var requests = factory.GetByFilter(query, t);
                foreach (var request in requests)
                {
                    // The empty catch also swallows the exception thrown for a failed save, and a
                    // null or missing contract. Such a request is skipped without any report and
                    // the loop goes on.
                    try
                    {
                        var dogovor = new ContractItemsFactory().GetById(request.DogovorId, t);
                        request.DealSum = (decimal)dogovor.ContractSum;
                        request.DealDate = dogovor.StartContractDateTime;
                        request.ContractStringNumber = dogovor.StringNumber;

                        if (!request.Update(t))
                        {
                            throw new Exception($"ошибка обновления: {request.DBItem.ID}");
                        }
                    }
                    catch { }
                }
            }, transaction);
        }

        /// <summary>
        /// Uses the same filter as FixStatesTime, but only sets CloseRequestTime from the last
        /// manager activity, whatever the working state.
        /// </summary>
        public static void InitCloseDate(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new RequestItemsFactory();
                var query = factory.CreateNewEmptyFilter().Condition(34, 2L);
                var requests = factory.GetByFilter(query, t);
                foreach (var request in requests)
                {
                    request.CloseRequestTime = request.LastManagerActivityTime;
                    if (!CoreValues.UpdateCoreItem(request.DBItem, t))
                    {
                        throw new Exception($"ошибка обновления: {request.DBItem.ID}");
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Changes working-state codes in properties 27 and 38 of every request: codes 30, 40 and
        /// 45 become 28, and codes 0, 5 and 25 become 23.
        /// </summary>
        public static void ChangeRequestWorkingState(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new RequestItemsFactory();
                var query = factory.CreateNewEmptyFilter();
                var requests = factory.GetByFilter(query, t);
                foreach (var request in requests)
                {
                    bool update = false;

                    // The old value is read from property 38 as an IntegerProperty, and the new
                    // one through WorkingStateNumber. Each is remapped into its own property: the
                    // new one into 27, the old one into 38.
                    long oldWorkingState = (request.DBItem.Properties[38] as IntegerProperty).TypedValue;
                    long newWorkingState = request.WorkingStateNumber;
                    if (newWorkingState == 30 || newWorkingState == 40 || newWorkingState == 45)
                    {
                        request.DBItem.Properties[27].ObjectValue = 28L;
                        update = true;
                    }
                    if (oldWorkingState == 30 || oldWorkingState == 40 || oldWorkingState == 45)
                    {
                        request.DBItem.Properties[38].ObjectValue = 28L;
                        update = true;
                    }

                    // Before the code is collapsed to 23, the specific reason is kept as refuse
                    // text. For example, a new state 5 sets RefuseState "дубликат" and property 27
                    // to 23.
                    if (newWorkingState == 0 || newWorkingState == 5 || newWorkingState == 25)
                    {
                        request.RefuseState = newWorkingState == 0 ? "мусор" :
                            newWorkingState == 5 ? "дубликат" :
                            newWorkingState == 25 ? "непрофильная услуга" : "";
                        request.DBItem.Properties[27].ObjectValue = 23L;
                        update = true;
                    }
                    if (oldWorkingState == 0 || oldWorkingState == 5 || oldWorkingState == 25)
                    {
                        request.DBItem.Properties[38].ObjectValue = 23L;
                        update = true;
                    }

                    // Requests whose codes match neither group are not saved.
                    if (update && !CoreValues.UpdateCoreItem(request.DBItem, t))
                    {
                        throw new Exception($"ошибка обновления: {request.DBItem.ID}");
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Requests that have left the New state and still have the minimal feedback reminder get
        /// the maximal date instead.
        /// </summary>
        public static void InitFeedBackDateMax(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new RequestItemsFactory();
                var requests = factory.GetAll(t);
                foreach (var request in requests)
                {
                    if (request.State != RequestState.New && request.FeedBackReminderTime == DateTime2.MinSystemDate)
                    {
                        // Rebuilt from the ticks so the stored value carries DateTimeKind.Utc.
                        request.FeedBackReminderTime = new DateTime(DateTime2.MaxSystemDate.Ticks, DateTimeKind.Utc);
                        if (!CoreValues.UpdateCoreItem(request.DBItem, t))
                        {
                            throw new Exception($"ошибка обновления: {request.DBItem.ID}");
                        }
                    }
                }

            }, transaction);
        }

        /// <summary>
        /// Converts each deal type's summary views from a single Codes array to a CodesList holding
        /// that array.
        /// </summary>
        public static void InitSummaryInfoCodesList(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Looks up the group of type 17 with alias requestsSettings. If it is missing, the
                // else branch throws and the migration stops.
                var dealGroup = new Tortalor.Aquilon2.Core.Query(BaseInfo.ConfigSettings.DefaultLanguage, 17) { Transaction = t }
                    .Condition(DbItemField.Alias, "requestsSettings")
                    .QueryGroup(0);

                if (dealGroup != null)
                {
                    var query = new Tortalor.Aquilon2.Core.Query(BaseInfo.ConfigSettings.DefaultLanguage, 17);
                    query.Transaction = t;
                    // Every item in that group is wrapped as a DealType and saved, even if none of
                    // its views needed changing.
                    var dealTypes = query.QueryItems(dealGroup.ID);
                    foreach (var item in dealTypes.Values)
                    {
                        var dealType = new DealType(item);
                        // Views that already have a CodesList or have no codes are excluded, so a
                        // second run changes no views.
                        var summaryViews = dealType.SalesSteps.SummaryInfo.Where(i => i.Codes != null && i.Codes.Length != 0 && i.CodesList == null);
                        foreach (var summaryView in summaryViews)
                        {
                            summaryView.CodesList = new List<string[]>();
                            summaryView.CodesList.Add(summaryView.Codes);
                            // Codes is cleared after the move, so the old and new fields never
                            // both hold the data.
                            summaryView.Codes = null;
                        }

                        if (!dealType.Update(t))
                            throw new Exception();
                    }
                }
                else
                    throw new Exception();
            }, transaction);        
        }

        /// <summary>
        /// For requests where field 7 equals 0 and a first activity time is set, resets
        /// FirstManagerActivityTime to the creation date.
        /// </summary>
        public static void FixFirstActivity(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new RequestItemsFactory();
                var filter = factory.CreateNewFilter();
                filter.Condition(7, SearchSign.Equal, 0);
                filter.Condition("FirstManagerActivityTime", SearchSign.NotEqual, DateTime2.MinSystemDate);
                var requests = factory.GetByFilter(filter, t);
                foreach (var request in requests)
                {
                    request.FirstManagerActivityTime = request.CreationDate;
                    // The result of Modify is not checked, unlike the Update calls in other
                    // methods.
                    factory.Modify(request, t);
                }
            }, transaction);
        }

        /// <summary>
        /// Passes every request unchanged through factory.Modify, so any fields Modify derives when
        /// saving are rewritten for all rows.
        /// </summary>
        public static void FixDealParams(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new RequestItemsFactory();
                var filter = factory.CreateNewFilter();
                var requests = factory.GetByFilter(filter, t);
                foreach (var request in requests)
                {
                    factory.Modify(request, t);
                }
            }, transaction);
        }


        /// <summary>
        /// Fills the ResponsibleManagerIds string from the single ResponsibleManagerId for requests
        /// of type 14 that have a non-zero id.
        /// </summary>
        public static void UpdateRequestResponsibleManagerIds(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var query = new Tortalor.Aquilon2.Core.Query(BaseInfo.ConfigSettings.DefaultLanguage, 14);
                query.Condition("ResponsibleManagerId", SearchSign.NotEqual, 0);
                var requests = new RequestItemsFactory().GetByFilter(query, t);
                foreach (var request in requests)
                {
                    // The id is wrapped in pipes, so 42 becomes "|42|". A lookup for "|42|" then
                    // cannot match an id such as 142.
                    request.ResponsibleManagerIds = $"|{request.ResponsibleManagerId}|";
                    if (!request.DBItem.Update(t))
                    {
                        throw new Exception($"ошибка обновления заявки: {request.ItemID}");
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Keeps request_bigData in step with items_14: fills empty salesSteps, creates missing
        /// rows, then links them back to the requests.
        /// </summary>
        public static void UpdateBigDataSalesSteps(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {

                string clientID = Settings.ClientId.ToString();
                var bigDataIdPropertyId = CoreValues.GetPropertyId(14, "BigDataId");
                var checkInfoPropertyId = CoreValues.GetPropertyId(14, "CheckInfo");
                var salesStepsPropertyId = CoreValues.GetPropertyId(14, "deal_steps");

                // Runs first and touches only requests already linked to a big-data row with an
                // empty salesSteps. The WHERE on b means unmatched requests are excluded despite
                // the LEFT JOIN.
                Exec.ExecuteNoQuery($@"
                    UPDATE request_bigData 
                    SET salesSteps = r.property_1_{salesStepsPropertyId}
                    FROM items_14 r 
                    LEFT JOIN request_bigData b ON (r.property_1_{bigDataIdPropertyId} = b.id) 
                    WHERE CAST(b.salesSteps as varchar(max)) = ''
                        AND r.property_1_{salesStepsPropertyId} <> ''", t as SqlTransaction);

                // Creates one big-data row per request whose link column is zero or negative. The
                // client id is passed as a parameter, and ownerid stores the request id.
                var insertCommand = new SqlCommand($@"
                    INSERT INTO request_bigData (clientid, ownerid, checkInfo, salesSteps)
                    SELECT @clientId, r.id, property_1_{checkInfoPropertyId}, property_1_{salesStepsPropertyId}
                    FROM items_14 r
                    WHERE r.property_1_{bigDataIdPropertyId} <= 0", t.Connection as SqlConnection)
                { Transaction = t as SqlTransaction };
                insertCommand.Parameters.AddWithValue("@clientId", clientID);
                insertCommand.ExecuteNonQuery();

                // Must follow the insert: it finds each new row by ownerid and writes its id back
                // into the request. Requests that already had a positive link are not changed.
                Exec.ExecuteNoQuery($@"
                    UPDATE items_14 
                    SET property_1_{bigDataIdPropertyId} = big.id
                    FROM request_bigData big
                    LEFT JOIN items_14 r ON r.id = big.ownerid 
                    WHERE r.property_1_{bigDataIdPropertyId} <= 0", t as SqlTransaction);
            }, transaction);
        }
    }
}
