/*
 * Imports a bank statement in two calls, and ProcessFile must run before LoadPayments because it
 * fills the rule list, client buffer, contragents and payment lists that LoadPayments reads.
 * ProcessFile parses the lines, matches each contragent to an existing client by Inn, gives each
 * payment a category from the first matching rule or from its contragent, and sorts payments into
 * duplicates and ones to process by their unique number. LoadPayments works inside one transaction
 * callback. It creates or updates clients for the contragents, finds clients by full name for
 * name-search rules, then creates a payment for each payment to process and adds flags to it.
 * LocalClientsBuffer, keyed by client ID, is shared by both calls so a client is loaded at most
 * once into it.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Payments;
using DRADELIN.Base.UtilsContainer;
using DRADELIN.Services.C1;
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using System.Data;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Money;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Money.ImportPayments
{
    public class ImportDocument
    {
        /// <summary>
        /// Enabled rules from configuration, with SearchByClientFio rules moved to the end.
        /// SetPaymentCategory takes the first rule that matches, so this order decides which rule
        /// wins.
        /// </summary>
        private List<ImportPaymentRule> _rules;

        /// <summary>
        /// буфер клиентов, в котором сохранение в БД не происходит
        /// </summary>
        public Dictionary<long, ClientInfo> LocalClientsBuffer { get; set; }

        /// <summary>
        /// Payments with no stored payment of the same unique number. ProcessFile sorts them by
        /// date, and LoadPayments saves them.
        /// </summary>
        public List<ImportPaymentInfo> ToProcessPayment { get; set; }
        /// <summary>
        /// Payments whose unique number already exists as a stored payment. They keep a reference
        /// to that payment and are not saved again.
        /// </summary>
        public List<ImportPaymentInfo> DublicatesPayments { get; set; }
        public List<ImportPaymentInfo> ExcludedPayments { get; set; }
        public List<ContragentInfo> Contragents { get; set; }
        /// <summary>
        /// Set from the statement's account field. ProcessFile throws when the statement has none.
        /// </summary>
        public string AccountNumber { get; set; } = "";

        /// <summary>
        /// Moves name-search rules to the end while keeping the relative order within each group.
        /// For example, rules [A(FIO), B, C(FIO), D] become [B, D, A, C], so a name search is tried
        /// only after every other enabled rule has failed to match.
        /// </summary>
        protected void InitRulesList()
        {
            _rules = Config.MoneyImportPaymentsRules.Where(x => !x.IsDisabled).ToList();

            List<ImportPaymentRule> tmpRules   = _rules.Where(x => x.Action == ImportPaymentRuleAction.SearchByClientFio).ToList();
            foreach (ImportPaymentRule tmpRule in tmpRules)
            {
                _rules.Remove(tmpRule);
            }

            _rules.AddRange(tmpRules);
        }

        /// <summary>
        /// Every list and the buffer are rebuilt on each call, so a second call throws away the
        /// results of the first.
        /// </summary>
        public void ProcessFile(List<string> documentLines)
        {
            //инициализируем список правил
            InitRulesList();

            LocalClientsBuffer = new Dictionary<long, ClientInfo>();

            ImportInfo res = null;
            ToProcessPayment        = new List<ImportPaymentInfo>();
            DublicatesPayments      = new List<ImportPaymentInfo>();
            ExcludedPayments        = new List<ImportPaymentInfo>();

            // The parse result gives the account number, the payments and the contragents used
            // below.
            res = ImportInfo.Parse(documentLines);

            if (string.IsNullOrEmpty(res.РасчСчет))
            {
                throw new Exception("в выписке не обнаружен номер расчетного счета");
            }

            AccountNumber = res.РасчСчет;

            List<ImportPaymentInfo> tmpPayments = res.Payments;
            Contragents = res.Contragents;

            //разберемся с контрагентами
            ClientItemsFactory factory = new ClientItemsFactory();
            // Only contragents with an Inn are looked up, and only the first client found is used.
            // A contragent left without a match keeps an InternalId of zero or less, and
            // LoadPayments creates a new client for it.
            foreach (ContragentInfo tmpContragent in Contragents)
            {
                if (!string.IsNullOrEmpty(tmpContragent.Inn))
                {
                    Query clientQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, ClientItemsFactory.ClientsTableId);
                    clientQuery.Condition(35, tmpContragent.Inn);

                    ClientInfo existsClient = factory.GetByFilter(clientQuery).FirstOrDefault();
                    if (existsClient != null)
                    {
                        tmpContragent.InternalId             = existsClient.ItemID;
                        tmpContragent.InternalObject         = existsClient;

                        // Several contragents can share an Inn and resolve to the same client, so
                        // the key check keeps Add from throwing on a repeated ID.
                        if (!LocalClientsBuffer.ContainsKey(existsClient.ID))
                        {
                            LocalClientsBuffer.Add(existsClient.ID, existsClient);
                        }

                        // The client's default category and subcategory become the contragent's.
                        // SetPaymentCategory and LoadPayments use them as a fallback. The title is
                        // filled only when the category id is found in the buffer.
                        tmpContragent.InternalPaymentCategoryId   = existsClient.DefaultPaymentCategoryId;
                        tmpContragent.InternalSubCategory         = existsClient.DefaultPaymentSubCategory;
                        FinCategory finCategory = CategoriesFactory.GetCategoryByIdFromBuffer(existsClient.DefaultPaymentCategoryId);
                        if (finCategory != null)
                        {
                            tmpContragent.InternalCategoryTitle = finCategory.Title;
                        }
                    }
                }
            }

            //теперь проверим, может уже были платежи с такими данными?
            PaymentItemsFactory paymentFactory = new PaymentItemsFactory();
            foreach (var tmpPayment in tmpPayments)
            {
                // The category is chosen before the duplicate check. A duplicate's title and
                // subcategory are then replaced with those of the stored payment below, but its
                // rule and match value stay.
                SetPaymentCategory(tmpPayment);

                //запросим платеж с таким же самым кодом
                StringBuilder tmpFilterText    = new StringBuilder();
                TaskFilter    paymentFilter     = paymentFactory.CreateFilter();
                // Builds an equality condition on externalCode against the payment's unique
                // number. Only the first stored payment found is used.
                DefaultTaskItemsFactory<PayTask>.AppendFilter(paymentFilter, tmpFilterText, tmpPayment.PaymentUniqNumber,
                    null, Conditions.Equal, "externalCode", new[] { "externalCode" });

                paymentFilter.AdditionalFilter = tmpFilterText.ToString();
                PayTask tmpExistsPayment = paymentFactory.GetByFilter(paymentFilter).FirstOrDefault();
                // The stored payment's category wins over the one just chosen, and the reactor
                // type records that the category came from the existing payment.
                if (tmpExistsPayment != null)
                {
                    tmpPayment.PaymentCategoryTitle     = tmpExistsPayment.CategoryTitle;
                    tmpPayment.PaymentSubCategory       = tmpExistsPayment.SubCategory;

                    tmpPayment.CategoryReactorType      = CategoryReactorTypes.CurrentPayment;

                    tmpPayment.AlreadyLoadedPayment     = tmpExistsPayment;
                    tmpPayment.AlreadyLoadedPaymentId   = tmpExistsPayment.Id;

                    DublicatesPayments.Add(tmpPayment);
                }
                else
                {
                    ToProcessPayment.Add(tmpPayment);
                }
            }

            //отсортируем платежи по дате
            ToProcessPayment     = ToProcessPayment.OrderBy(x => x.PaymentDate).ToList();
            // OrderBy is stable, so payments with the same date keep the order they had in the
            // statement.
            DublicatesPayments   = DublicatesPayments.OrderBy(x => x.PaymentDate).ToList();
            ExcludedPayments     = ExcludedPayments.OrderBy(x => x.PaymentDate).ToList();
        }

        /// <summary>
        /// All result fields are cleared first, so running it again on a payment gives a fresh
        /// answer. A Skip rule records the rule but sets no category. AppendToClientAccount and
        /// SearchByClientFio map to the client deposit category. Any other rule takes its own
        /// titles. If the title is still empty, the contragent's category is used, and then the
        /// deposit category when the contragent is a client with at least one contract.
        /// </summary>
        private void SetPaymentCategory(ImportPaymentInfo payment)
        {
            payment.CategoryReactorType = CategoryReactorTypes.None;
            payment.PaymentCategoryTitle = "";
            payment.PaymentSubCategory = "";
            payment.Rule = null;
            payment.RuleMatchValue = "";
            string weigth = "";

            // Match receives the payment purpose, Inn and Kpp, and returns a match value through
            // weigth. That value is stored as RuleMatchValue, and LoadPayments parses it as a full
            // name for SearchByClientFio rules.
            ImportPaymentRule rule = _rules.FirstOrDefault(x => x.Match(payment.НазначениеПлатежа, payment.ContragentInn, payment.ContragentKpp, out weigth));

            if (rule != null)
            {
                payment.Rule = rule;
                payment.RuleMatchValue = weigth;

                // The rule's group codes are copied into a new list on the contragent.
                // LoadPayments later writes them to an existing client when they differ from the
                // client's codes.
                if (payment.Contragent != null && rule.ClientGroupCodes != null && rule.ClientGroupCodes.Count > 0)
                {
                    payment.Contragent.ClientGroupCodes = new List<string>();
                    payment.Contragent.ClientGroupCodes.AddRange(rule.ClientGroupCodes);
                }

                if (rule.Action != ImportPaymentRuleAction.Skip)
                {
                    if (rule.Action == ImportPaymentRuleAction.AppendToClientAccount || rule.Action == ImportPaymentRuleAction.SearchByClientFio)
                    {
                        // The title is empty when the deposit category is missing from the buffer.
                        // The reactor type then stays None, and the fallback below is tried.
                        payment.PaymentCategoryTitle = CategoriesFactory.GetCategoryByIdFromBuffer(DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientsDeposit)?.Title ?? "";
                        payment.PaymentSubCategory = "";
                    }
                    else
                    {
                        payment.PaymentCategoryTitle = rule.CategoryTitle;
                        payment.PaymentSubCategory = rule.SubCategoryTitle;
                    }

                    // Rule is recorded as the source only when a title resulted. A rule with an
                    // empty CategoryTitle falls through to the contragent fallback.
                    if (!string.IsNullOrEmpty(payment.PaymentCategoryTitle))
                    {
                        payment.CategoryReactorType = CategoryReactorTypes.Rule;
                    }
                }
            }

            // Also reached after a Skip rule, so a skipped payment can still show the contragent's
            // category. LoadPayments still skips it by the rule's action.
            if (string.IsNullOrEmpty(payment.PaymentCategoryTitle))
            {
                if (payment.Contragent != null)
                {
                    payment.PaymentCategoryTitle = payment.Contragent.InternalCategoryTitle;
                    payment.PaymentSubCategory = payment.Contragent.InternalSubCategory;

                    if (!string.IsNullOrEmpty(payment.PaymentCategoryTitle))
                    {
                        payment.CategoryReactorType = CategoryReactorTypes.Contragent;
                    }
                    else
                    {
                        if (payment.Contragent.InternalObject != null)
                        {
                            // A client with one or more contracts defaults to the deposit
                            // category. When CountContracts is 0, the title stays empty.
                            if (payment.Contragent.InternalObject is ClientInfo client && client.CountContracts > 0)
                            {
                                payment.PaymentCategoryTitle = CategoriesFactory.GetCategoryByIdFromBuffer(DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientsDeposit)?.Title ?? "";

                                payment.CategoryReactorType = CategoryReactorTypes.Contragent;
                            }
                        }

                    }

                }
                else
                {
                    payment.PaymentCategoryTitle = "";
                    payment.PaymentSubCategory = "";
                }
            }
        }

        /// <summary>
        /// Needs ProcessFile to have run first. ignoreEmptyCategory makes payments with no resolved
        /// category be passed over. Otherwise defaultCategory fills the gap, and when both are
        /// absent an exception is thrown. Every exception below is raised inside the transaction
        /// callback.
        /// </summary>
        public void LoadPayments(Filial filial, Company company, SourceObject source, bool ignoreEmptyCategory, FinCategory defaultCategory)
        {
            // всё в транзакции
            TransactionHelper.InTransaction(t =>
            {
                // флаг разноса по клиентскому счету
                FlagInfo clientAccountFlag = null;
                // Both flag templates must exist in the flags cache. They are checked before any
                // client or payment is written, so a missing flag stops the load before anything
                // is saved.
                FlagTemplate tmpFlag = DRADELIN.Base.Flags.Config.FlagsCache.Values.FirstOrDefault(x => x.ItemID == DRADELIN.Base.Flags.Config.PaymentImportClientAccountFlagCode);
                if (tmpFlag != null)
                {
                    clientAccountFlag = tmpFlag.GetFlagInfo();
                }

                if (clientAccountFlag == null)
                {
                    throw new Exception("флаг разнесения клиентского счета не найден в конфигурации");
                }

                // флаг, указывающий, что платеж был загружен автоматически (я не спрашиваю, почему они не сделали одним флагом)
                FlagInfo autoLoadFlag = null;
                FlagTemplate atmpFlag = DRADELIN.Base.Flags.Config.FlagsCache.Values.FirstOrDefault(x => x.ItemID == DRADELIN.Base.Flags.Config.PaymentImportPaymentFlagCode);
                if (atmpFlag != null)
                {
                    autoLoadFlag = atmpFlag.GetFlagInfo();
                }

                if (autoLoadFlag == null)
                {
                    throw new Exception("флаг признака автоматической загрузки не найден в конфигурации");
                }

                PaymentItemsFactory paymentFactory = new PaymentItemsFactory();
                ClientItemsFactory clientFactory = new ClientItemsFactory();

                // загружаем и сохраняем клиентов
                foreach (ContragentInfo tmpContract in Contragents)
                {
                    // если такого контрагента еще нет, то добавляем его
                    if (tmpContract.InternalId <= 0)
                    {
                        // создаем и заполняем объект клиента
                        ClientInfo tmpClient = clientFactory.Create(t);

                        // если КПП равен 0 или не указан - то у нас физик, иначе юрик
                        if (tmpContract.Kpp?.Trim() == "0" || string.IsNullOrEmpty(tmpContract.Kpp))
                        {
                            // если у нас ип, то обрабатываем так
                            if (CompanyUtils.IsIndividual(tmpContract.Name))
                            {
                                tmpClient.ClientLegalStatus = ClientLegalStatusTypes.Individual;

                                string newCompanyName = tmpContract.Name;
                                string tmpVal = "";
                                // GetCompanyInfo returns the reduced name through newCompanyName.
                                // This branch keeps only that name and parses it as a full name,
                                // while the legal branch also stores tmpVal as CompanyType.
                                CompanyUtils.GetCompanyInfo(ref tmpVal, ref newCompanyName);

                                // When the name can't be split into name parts, Result is empty.
                                // The whole name is then kept as Result so the client still gets a
                                // name.
                                Fio tmpFio = Fio.CreateFromString(newCompanyName, Gender.Unknown);
                                // если это полное наименование
                                if (string.IsNullOrEmpty(tmpFio.Result))
                                {
                                    tmpFio.Result = newCompanyName;
                                }

                                tmpClient.FIO = tmpFio;
                            }
                            else
                            {
                                tmpClient.ClientLegalStatus = ClientLegalStatusTypes.Person;

                                Fio tmpFio = Fio.CreateFromString(tmpContract.Name, Gender.Unknown);
                                // если это полное наименование
                                if (string.IsNullOrEmpty(tmpFio.Result))
                                {
                                    tmpFio.Result = tmpContract.Name;
                                }

                                tmpClient.FIO = tmpFio;
                            }

                            // Both the individual and the person branch store the Inn and leave
                            // the Kpp blank.
                            tmpClient.INN = tmpContract.Inn;
                            tmpClient.CompanyKpp = "";
                        }
                        else
                        {
                            // A Kpp that is present and not "0" makes the client legal. The Kpp is
                            // trimmed before it is saved.
                            tmpClient.LegalClientType = ClientLegalStatusTypes.Legal;

                            string newCompanyName = tmpContract.Name;
                            string tmpVal = "";
                            CompanyUtils.GetCompanyInfo(ref tmpVal, ref newCompanyName);
                            tmpClient.CompanyType = tmpVal;

                            tmpClient.CompanyName = newCompanyName;

                            tmpClient.INN = tmpContract.Inn;
                            tmpClient.CompanyKpp = tmpContract.Kpp.Trim();
                        }

                        tmpClient.ClientObjectType = DRADELIN.Base.Model.Clients.ClientObjectTypes.Contractor;
                        
                        // The category id becomes -1 when the contragent has no category title or
                        // the title isn't in the buffer.
                        FinCategory tmpCategory = CategoriesFactory.GetCategoryByTitleFromBuffer(tmpContract.InternalCategoryTitle);

                        tmpClient.DefaultPaymentCategoryId = tmpCategory == null ? -1 : tmpCategory.ItemID; 
                        tmpClient.DefaultPaymentSubCategory = tmpContract.InternalSubCategory;

                        // сохраняем  клиента
                        clientFactory.Modify(tmpClient, t);

                        // Linking the new client back lets payments without a rule attach it at
                        // the no-rule branch below. It also gives AppendToClientAccount a positive
                        // InternalId to load the client by.
                        tmpContract.InternalObject = tmpClient;
                        tmpContract.InternalId = tmpClient.ItemID;

                        if (!LocalClientsBuffer.ContainsKey(tmpClient.ID))
                        {
                            LocalClientsBuffer.Add(tmpClient.ID, tmpClient);
                        }
                    }
                    else
                    {
                        if (tmpContract.InternalObject != null)
                        {
                            if (tmpContract.InternalObject is ClientInfo existsClientByContract)
                            {
                                // Changes are gathered first so each existing client is saved once
                                // at most.
                                bool needSave = false;
                                // если у контрагента указана категория по умолчанию и у клиента категория по умолчанию не установлена, 
                                // то устанавливаем категорию по умолчанию в карточке клиента
                                if (!string.IsNullOrEmpty(tmpContract.InternalCategoryTitle))
                                {
                                    FinCategory tmpCategory = CategoriesFactory.GetCategoryByTitleFromBuffer(tmpContract.InternalCategoryTitle);

                                    if (tmpCategory != null)
                                    {
                                        // The client's default is overwritten whenever the
                                        // category or the subcategory differs, and only when the
                                        // contragent's category title resolves in the buffer.
                                        if (existsClientByContract.DefaultPaymentCategoryId != tmpCategory.ItemID || existsClientByContract.DefaultPaymentSubCategory != tmpContract.InternalSubCategory)
                                        {
                                            needSave = true;
                                            existsClientByContract.DefaultPaymentCategoryId = tmpCategory.ItemID;
                                            existsClientByContract.DefaultPaymentSubCategory = tmpContract.InternalSubCategory;
                                        }
                                    }
                                }

                                //если в контрагенте указаны группы, то сохраняем их
                                if (tmpContract.ClientGroupCodes != null && tmpContract.ClientGroupCodes.Count > 0)
                                {
                                    // The comparison ignores order. For example, [b, a] equals [a,
                                    // b], so reordering alone causes no save. A repeated code
                                    // still makes the lists differ.
                                    if (!existsClientByContract.ClientGroupCodes.OrderBy(x => x).SequenceEqual(tmpContract.ClientGroupCodes.OrderBy(x => x)))
                                    {
                                        needSave = true;
                                        existsClientByContract.ClientGroupCodes = tmpContract.ClientGroupCodes;
                                    }
                                }

                                if (needSave)
                                {
                                    clientFactory.Modify(existsClientByContract, t);
                                }
                            }
                        }
                    }
                }

                //достанем ФИО клиентов для поиска и сгруппируем их по 50 штук в группе
                List<List<string>> groupedclientsMatch = ToProcessPayment.Where(x => x.Rule != null && !string.IsNullOrEmpty(x.RuleMatchValue) && (x.Rule is ImportPaymentRule irule && irule.Action == ImportPaymentRuleAction.SearchByClientFio))
                                                                        .Select(x => Fio.CreateFromString(x.RuleMatchValue, Gender.Unknown))
                                                                        .Where(x => !string.IsNullOrEmpty(x.LastName) && !string.IsNullOrEmpty(x.FirstName) && !string.IsNullOrEmpty(x.MiddleName))
                                                                        .Select(x => x.Result)
                                                                        .ToList()
                                                                        .SplitArray(50);

                //отсутствующие в локальном буфере клиенты
                long PropertyDisplayNameStId = DRADELIN.Base.Common.CoreLink.CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "DisplayNameSt");
                // The property id is put into the column name of the query text, so it must be
                // found. The names themselves are passed as parameters.
                if (PropertyDisplayNameStId <= 0)
                {
                    throw new Exception("свойство DisplayNameSt не найдено в конфигурации");
                }

                // Only names that parse with a last, first and middle name are queried. Each group
                // becomes one command, and a group of three names gives "in (@fio0,@fio1,@fio2)".
                List<long> ids = new List<long>();
                foreach (List<string> ClientFios in groupedclientsMatch)
                {
                    List<string> paramNames = ClientFios.Select((x, i) => "@fio" + i).ToList();
                    // The command runs on the transaction's connection and transaction, so the
                    // query runs inside the same transaction as the client saves above.
                    SqlCommand comm = new SqlCommand($"select id from items_15 where Property_1_{PropertyDisplayNameStId} in (" + string.Join(",", paramNames) + ")", t.Connection as SqlConnection){ Transaction = t as SqlTransaction};
                    for (int i = 0; i < ClientFios.Count; i++)
                    {
                        comm.Parameters.AddWithValue(paramNames[i], ClientFios[i]);
                    }
                    // The reader is closed after each group, before the next command runs on the
                    // same connection.
                    SqlDataReader reader = comm.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // The same id can come from more than one group. The buffer's key
                            // check below skips repeats.
                            ids.Add(Convert.ToInt64(reader[0]));
                        }
                    }
                    reader.Close();
                }

                //догрузим в локальный буфер этих клиентов
                if (ids.Count > 0)
                {
                    // Clients found by name join the buffer. The SearchByClientFio lookup below
                    // searches only the buffer.
                    foreach (ClientInfo tmpClient in new ClientItemsFactory().GetByIds(ids, t))
                    {
                        if (!LocalClientsBuffer.ContainsKey(tmpClient.ID))
                        {
                            LocalClientsBuffer.Add(tmpClient.ID, tmpClient);
                        }
                    }
                }

                // загружаем и сохраняем платежи
                foreach (ImportPaymentInfo tmpPayment in ToProcessPayment)
                {
                    // Stays null for payments that no rule matched. Those take their client from
                    // the contragent.
                    ImportPaymentRule rule = null;
                    if (tmpPayment.Rule != null && tmpPayment.Rule is ImportPaymentRule)
                    {
                        rule = tmpPayment.Rule as ImportPaymentRule;
                    }

                    // если правило предполагает скип платежа, то скипаем
                    if (rule == null || rule.Action != ImportPaymentRuleAction.Skip)
                    {
                        // Deposit-type rules always get the deposit category, whatever title
                        // ProcessFile set. For other payments, an empty title is filled from the
                        // contragent and then resolved by title in the buffer.
                        FinCategory tmpCategory = null;
                        if (rule != null && (rule.Action == ImportPaymentRuleAction.AppendToClientAccount || rule.Action == ImportPaymentRuleAction.SearchByClientFio))
                        {
                            tmpCategory = CategoriesFactory.GetCategoryByIdFromBuffer(DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientsDeposit);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(tmpPayment.PaymentCategoryTitle) && tmpPayment.Contragent != null)
                            {
                                tmpPayment.PaymentCategoryTitle = tmpPayment.Contragent.InternalCategoryTitle;
                                tmpPayment.PaymentSubCategory = tmpPayment.Contragent.InternalSubCategory;
                            }

                            tmpCategory = CategoriesFactory.GetCategoryByTitleFromBuffer(tmpPayment.PaymentCategoryTitle);
                        }

                        // The order matters here. ignoreEmptyCategory passes over the payment
                        // first. Next, a missing default throws and ends the whole load. Only then
                        // does the default fill in.
                        if (tmpCategory == null && ignoreEmptyCategory)
                        {
                            continue;
                        }

                        if (tmpCategory == null && defaultCategory == null)
                        {
                            throw new Exception("для платежа не определена категория по умолчанию");
                        }

                        // если категория не определилась, то ставим категорию по умолчанию
                        if (tmpCategory == null && defaultCategory != null)
                        {
                            tmpCategory = defaultCategory;
                        }

                        // A positive DirectionSum is incoming. Zero or a negative value is
                        // outgoing.
                        MoneyDirection direction = tmpPayment.DirectionSum > 0 ? MoneyDirection.In : MoneyDirection.Out;
                        ClientInfo cli = null;
                        if (rule != null)
                        {
                            // The client is found in one of three ways, tried in order: by matched
                            // name for SearchByClientFio, by the contragent's id for
                            // AppendToClientAccount, or by the client fixed on the rule. A rule
                            // that fits none of these leaves cli null.
                            if (rule.Action == ImportPaymentRuleAction.SearchByClientFio && !string.IsNullOrEmpty(tmpPayment.RuleMatchValue))
                            {
                                // Names are compared without regard to case. If no buffered client
                                // matches, the payment falls back to defaultCategory, and is left
                                // out when that is null and ignoreEmptyCategory is set.
                                cli = LocalClientsBuffer.Values.FirstOrDefault(x => x.DisplayNameSt.ToLower() == tmpPayment.RuleMatchValue.ToLower());
                                if (cli == null)
                                {
                                    //не нашли клиента, значит ставим категорию по умолчанию
                                    tmpCategory = defaultCategory;
                                    if (tmpCategory == null && ignoreEmptyCategory)
                                    {
                                        continue;
                                    }
                                }
                            }
                            else if (rule.Action == ImportPaymentRuleAction.AppendToClientAccount && tmpPayment.Contragent != null && tmpPayment.Contragent.InternalId > 0)
                            {
                                // A client missing from the buffer is loaded by id inside the
                                // transaction and buffered for later payments.
                                if (!LocalClientsBuffer.ContainsKey(tmpPayment.Contragent.InternalId))
                                {
                                    cli = clientFactory.GetById(tmpPayment.Contragent.InternalId, t);
                                    LocalClientsBuffer.Add(cli.ID, cli);
                                }
                                else
                                {
                                    cli = LocalClientsBuffer[tmpPayment.Contragent.InternalId];
                                }
                            }
                            else if (rule.ClientId > 0)
                            {
                                // Same caching as above, using the client id set on the rule.
                                if (!LocalClientsBuffer.ContainsKey(rule.ClientId))
                                {
                                    cli = clientFactory.GetById(rule.ClientId, t);
                                    LocalClientsBuffer.Add(cli.ID, cli);
                                }
                                else
                                {
                                    cli = LocalClientsBuffer[rule.ClientId];
                                }
                            }
                        }
                        else if (tmpPayment.Contragent != null)
                        {
                            // Without a rule, the contragent's client is used, whether it was
                            // matched in ProcessFile or created above.
                            cli = tmpPayment.Contragent.InternalObject as ClientInfo;
                        }

                        // создаем и сохраняем платеж
                        PayTask paymentI = paymentFactory.AddPayment(direction, tmpPayment.PaymentUniqNumber, null, null, cli, tmpPayment.PaymentDate.AddSeconds(1), null, tmpCategory.ItemID,
                                                    tmpPayment.PaymentSubCategory, ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName, tmpPayment.НазначениеПлатежа,
                                                    Convert.ToDouble(tmpPayment.Сумма), 1, "", source, filial.ID, company.ItemID, true, null, false, -1, -1, t);

                        // определяем флаги и пометки, которые будут добавлять в платеж
                        List<FlagInfo> NewFlags = new List<FlagInfo>();

                        // установим какие-то флаги?
                        if (rule != null)
                        {
                            // Each flag entry is read as a template id. Entries that don't parse
                            // to a positive number, or that aren't in the cache, are left out.
                            if (rule.Flags.Count > 0)
                            {
                                // идем по всем 
                                foreach (string flagTemplateId in rule.Flags)
                                {
                                    // если не указан флаг, то ничего не делаем
                                    long tmpValueId = flagTemplateId.GetLong(0);
                                    if (tmpValueId <= 0)
                                    {
                                        continue;
                                    }

                                    // т.к. загружать флаги через фабрику не вариант, тащим из кешу объект шаблона и из него получаем флаг
                                    FlagTemplate tmpTemplate = DRADELIN.Base.Flags.Config.FlagsCache.Values.FirstOrDefault(x => x.ItemID == tmpValueId);
                                    if (tmpTemplate != null)
                                    {
                                        FlagInfo tmpFlagInfo = tmpTemplate.GetFlagInfo();
                                        NewFlags.Add(tmpFlagInfo);
                                    }
                                }
                            }
                        }

                        // указываем, что этот платеж был загружен автоматически
                        if (autoLoadFlag != null)
                        {
                            // проверим, нади мы этот флаг добавлять автоматом, не установлен ли он уже где-то постороним?
                            if (NewFlags.Count(x => x.TemplateId == autoLoadFlag.TemplateId) == 0)
                            {
                                // The auto-load flag is added only if no rule flag already uses
                                // the same template, so the payment never gets it twice.
                                NewFlags.Add(autoLoadFlag);
                            }
                        }

                        // если платеж разнесен на клиентский счет, указываем соответствующий флаг
                        if (clientAccountFlag != null && tmpCategory != null && tmpCategory.ItemID == DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientsDeposit)
                        {
                            // Compared against the final category, so a default category whose id
                            // equals the deposit category also gets the client-account flag.
                            NewFlags.Add(clientAccountFlag);
                        }

                        // если есть флаги для сохранения
                        if (NewFlags.Count > 0)
                        {
                            // autoLoadFlag is non-null by this point, so NewFlags always has an
                            // entry and every created payment is saved a second time to store its
                            // flags.
                            paymentI.Flags = NewFlags;
                            paymentFactory.Modify(paymentI, t);
                        }
                    }
                }
            });
        }
    }
}
