/*
 * Serves the client-facing methods of a JSON-RPC integration API: looking up and creating clients,
 * reading contracts, operations, calculations and requests, taking payments, storing e-signature
 * data and generating documents. Most methods follow one path: validate the input DTO, resolve the
 * calling client with Helpers.GetDomClient, check that the requested contract, operation or
 * request belongs to that client, do the work inside TransactionHelper.InTransaction, and map the
 * domain objects to DTOs through ToDto. The class keeps no state between calls, and each method
 * creates the factories it needs. The three payment methods share the same checks on source code,
 * sum and contract before handing off to ExternalAddPaymentOperations or
 * ExternalAddContractPrepayment. GetVoidValidationProcessors names the public methods as plain
 * strings, so renaming a method here does not update that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Operations;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.DtoHelpers;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Requests;
using static DRADELIN.Base.Filials.Config;
using DRADELIN.Base.Filials;
using static DRADELIN.Base.Companies.Config;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Users;
using DRADELIN.Phone;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.UserLogs;
using Newtonsoft.Json;
using DRADELIN.Base.Money.Processor;
using DRADELIN.Base.Print;
using DRADELIN.Base.WebHelpers.Requests;
using OBBELOR.Libs;
using DRADELIN.Base.Money;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0
{
    /// <summary>
    /// Has no fields, so every method is independent and can run on any instance.
    /// </summary>
    public class ClientsApi
    {
        /// <summary>
        /// метод получения списка клиентов по телефону
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public GetClientsOutputDto GetClients(GetClientsInputDto parameters)
        {
            // The Select is lazy, so ToDto runs only when Clients is enumerated, usually while the
            // response is serialized. If GetDomClients returns null, Select throws
            // ArgumentNullException instead of giving an empty list.
            return new GetClientsOutputDto()
            {
                Clients = this.GetDomClients(parameters).Select(x => x.ToDto())
            };
        }

        /// <summary>
        /// метод get-запроса на получение начислений по контрактам клиента 
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public GetClientCalculationsOutputDto GetClientNonPaidCalculations(BasicClientInputDto parameters)
        {
            GetClientCalculationsOutputDto result = new GetClientCalculationsOutputDto();
            ClientInfo client = Helpers.GetDomClient(parameters);
            // Loads every calculation of the client, keyed by client.ItemID rather than client.ID.
            // The nulls, the two DateTime2.MinSystemDate values and false fill the factory's
            // remaining parameters.
            var dbItems = new CalculationItemsFactory().GetCalculationsForClient(client.ItemID, null, null, DateTime2.MinSystemDate, DateTime2.MinSystemDate, false);
            // Keeps every state except Payd and NotNeedPay. Any other PaymentResultState,
            // including one added to the enum later, is reported as unpaid.
            result.Calculations = dbItems.Where(x => (x.PaymentResultState != PaymentResultStates.Payd) && (x.PaymentResultState != PaymentResultStates.NotNeedPay))
                .Select(x => x.ToDto()).ToList();
            return result;
        }

        /// <summary>
        /// получить информацию об операции
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public OperationDto GetOperationInfo(SimpleObjectInputDto parameters)
        {
            // Resolves the client from the whole DTO through the object overload of GetDomClient.
            // Other methods pass only the integration id string.
            ClientInfo client = Helpers.GetDomClient(parameters);

            Operation op = new OperationItemsFactory().GetById(parameters.ObjectId);
            // Ownership is checked on the operation's DogovorClientId, so a client can read only
            // operations made under its own id.
            if (op.DogovorClientId != client.ID)
            {
                throw new Exception("указанная операция не принадлежит текущему клиенту");
            }

            var result = op.ToDto();
            // Acquiring-commission payments are left out of the payment list, but calculations are
            // returned unfiltered. null is passed where other methods pass the open transaction.
            result.Payments = op.GetPayments(null)
                .Where(x => x.CategoryId != PaymentCategories.Config.PaysCategoryAcquiringCommission)
                .Select(x => x.ToDto()).ToList();
            result.Calculations = op.GetCalculations(null).Select(x => x.ToDto()).ToList();

            return result;
        }

        /// <summary>
        /// метод для отмены операции
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public BooleanResponse CancelOperation(SimpleObjectInputDto parameters)
        {
            ClientInfo client = Helpers.GetDomClient(parameters);
            Operation op = new OperationItemsFactory().GetById(parameters.ObjectId);

            // The null test must come before the ownership test, because op.DogovorClientId would
            // throw on a missing operation.
            if (op == null)
            {
                throw new Exception("операция с указанным кодом не найдена");
            }
            if (op.DogovorClientId != client.ID)
            {
                throw new Exception("указанная операция не принадлежит текущему клиенту");
            }

            // The cancellation runs inside its own transaction, so all its changes are committed
            // together or not at all.
            TransactionHelper.InTransaction(t =>
            {
                op.CancelOperation(t, false);
            });
            // The result is always true; a failure shows up only as an exception thrown above.
            return new BooleanResponse() { OperationResult = true };
        }

        /// <summary>
        /// метод для получения информации по договору
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public GetContractOperationsOutputDto GetContractMoneyInfo(SimpleObjectInputDto parameters)
        {
            // Rejects zero and negative ids before any database lookup or client resolution.
            if (parameters.ObjectId <= 0)
            {
                throw new Exception("id объекта не задан");
            }

            ClientInfo client = Helpers.GetDomClient(parameters);

            var result = new GetContractOperationsOutputDto();

            // The contract is loaded outside the transaction opened below, and its ClientId must
            // match the caller's client.
            BaseDogovor contract = new ContractItemsFactory().GetById(parameters.ObjectId);
            if (contract.ClientId != client.ID)
            {
                throw new Exception("указанный договор не принадлежит данному клиенту");
            }

            // Operations, payments and money info are all read through the same transaction t, so
            // the parts of the response are consistent with one another.
            TransactionHelper.InTransaction(t =>
            {
                //выберем все операции по договору для выбранного клиента
                List<Operation> operations = contract.GetContractOperations(false, t)
                    .Where(x => x.DogovorClientId == client.ID).ToList();
                // Operation DTOs are created first; the loop below fills their Payments and
                // Calculations lists in place.
                result.Operations = operations.Select(x => x.ToDto()).ToList();

                //выберем все начисления и оплаты для всех операций договора
                List<Payments.PayTask> payments = new Payments.PaymentItemsFactory().GetPaymentsForOperationsList(
                    operations.Select(x => x.Id).ToList(), t).Where(x => x.CategoryId != PaymentCategories.Config.PaysCategoryAcquiringCommission).ToList();
                // GetMoneyInfo covers the whole contract; only the calculation list on the next
                // line is narrowed to this client.
                var allcalcs = contract.GetMoneyInfo(t);
                var calcs = allcalcs.AllCalculations.Where(x => x.CalculationClientId == client.ID).ToList();

                //распределим начисления и операции по операциям
                foreach (var operation in result.Operations)
                {
                    // Each operation DTO gets the payments whose PaymentOperationId equals its
                    // OperationId after Convert.ToInt64. For example, with operations 10 and 11, a
                    // payment carrying operation id 12 is attached to neither.
                    operation.Payments = payments
                        .Where(x => x.PaymentOperationId == Convert.ToInt64(operation.OperationId))
                        .Select(x => x.ToDto()).ToList();
                    // Calculations are matched to operations in the same way, by
                    // CalculationOperationId.
                    operation.Calculations = calcs
                        .Where(x => x.CalculationOperationId == Convert.ToInt64(operation.OperationId))
                        .Select(x => x.ToDto()).ToList();
                }

                //заполним свойства по договору
                result.ContractCalculations = new List<CalculationDto>();
                // ContractCalculations repeats every client calculation, so a calculation tied to
                // an operation appears both there and under its operation.
                result.ContractCalculations.AddRange(calcs.Select(x => x.ToDto()).ToList());
                // MoneyInfo is mapped from the unfiltered allcalcs, so its totals can include
                // other clients' calculations on the same contract.
                result.MoneyInfo = allcalcs.ToDto();
            });

            return result;
        }

        /// <summary>
        /// метод для установки данных рекуррентного платежа для клиента
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public VoidRequestParams SetRequrentPaymentInfo(SetRequrentInfoInputDto parameters)
        {
            VoidRequestParams result = new VoidRequestParams();
            try
            {
                // Writes the serialized input to the user log before any checks, so even rejected
                // calls leave a trace.
                UserLogManager.Instance.AddMessageLog("SetRequrentPaymentInfo", UserActionType.Action, "",
                    JsonConvert.SerializeObject(parameters), "", "");

                // Resolves the client from the integration id alone. A missing client becomes an
                // exception that the catch block below logs.
                ClientInfo client = Helpers.GetDomClient(parameters?.ClientIntegrationId);
                if (client == null)
                {
                    throw new Exception("клиент с указанным кодом не найден");
                }
                // A null token is rejected before the processor is called.
                if (parameters.TokenInfo == null)
                {
                    throw new Exception("токен рекурентного платежа NULL");
                }

                // Called without a transaction argument here. The payment methods pass their open
                // transaction to the same processor.
                Clients.Processor.SetClientRequrentPaymentInfo.Execute(client, parameters.TokenInfo);
            }
            catch (Exception e)
            {
                // Every failure in the try block, including the validation exceptions above, is
                // written to the error log with the serialized input and then rethrown to the
                // caller.
                UserLogManager.Instance.AddErrorLog("SetRequrentPaymentInfo", e,
                JsonConvert.SerializeObject(parameters), "", false);
                throw e;
            }
            return result;
        }

        /// <summary>
        /// метод добавления клиента
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public ClientDto AddClient(AddClientInputDto parameters)
        {
            // The phone number is the only required field; the client name and external code may
            // be empty.
            if (string.IsNullOrEmpty(parameters.PhoneNumber))
            {
                throw new Exception("client phone empty");
            }

            // International is taken from the second item of the ParseNumber tuple and falls back
            // to false when parsing returns null.
            PhoneInfo phoneInfo = new PhoneInfo()
            {
                Title = "Основной",
                OriginalPhone = parameters.PhoneNumber,
                International = PhoneNumberUtils.ParseNumber(parameters.PhoneNumber)?.Item2 ?? false,
                Comment = "добавлен через ЛК"
            };

            // IsValid is checked before the transaction opens, so an invalid number never reaches
            // the database.
            if (!phoneInfo.IsValid)
            {
                throw new Exception("client phone is not valid");
            }

			// Set inside the transaction lambda and read after it, so it shows whether this call
			// created the client or found an existing one.
			bool created = false;

            //попробуем получить существующего, если не найдем, создадим
            ClientInfo client = TransactionHelper.InTransaction(t =>
            {
                var phones = new Phones();
                phones.Add(phoneInfo);

                // Looks up the last client whose primary phone matches the clearing form of the
                // number. A match is returned as is, so the ClientName and ExternalCode from the
                // request are ignored for existing clients.
                var existingClient = ClientItemsFactory.GetLastClientByClearingPrimaryPhoneNumber(phoneInfo.ClearingPhone, "", "", t);
                if (existingClient == null)
				{
					created = true;

                    // Creates the client inside the same transaction as the lookup, with the
                    // one-phone list built above. sendSmsInfo is true.
                    return ClientItemsFactory.CreateClientInfo(parameters.ClientName,
                                                            phones,
                                                            "",
                                                            "",
                                                            "",
                                                            parameters.ExternalCode,
                                                            sendSmsInfo: true,
                                                            transaction: t);
				}

                return existingClient;
            });

            // Covers both a lookup and a creation that gave no client.
            if (client == null)
            {
                throw new Exception("не удалось создать профиль клиента");
            }

            var result = client.ToDto();
			// ClientCreated lets the caller tell a newly created client from one that already
			// existed.
			result.ClientCreated = created;
	
			return result;
        }

        public RequestDto GetRequestInfo(SimpleObjectInputDto parameters)
        {
            // The request id is checked before the client is resolved.
            if (parameters.ObjectId <= 0)
            {
                throw new Exception("не задан код заявки");
            }

            // GetDomClient may return null here; the null check below turns that into an error
            // message.
            ClientInfo client = Helpers.GetDomClient(parameters?.ClientIntegrationId);
            if (client == null)
            {
                throw new Exception("клиент с указанным кодом не найден");
            }

            Request request = new RequestItemsFactory().GetById(parameters.ObjectId);
            if (request == null)
            {
                throw new Exception("заявка с указанным кодом не найдена");
            }
            // Loads the request's big-data part before mapping, which GetClientRequests does in
            // bulk. This happens before the ownership check, so the data is loaded even for a
            // request of another client.
            request.InitBigDataItem(null);

            // A request of another client is refused after loading, so the response never reveals
            // its content.
            if (request.ClientId != client.ID)
            {
                throw new Exception("указанная заявка не принадлежит текущему клиенту");
            }

            return request.ToDto();
        }

        public SimpleOutputDto AddRequest(AddRequestInputDto parameters)
        {
            ClientInfo client = null;
            // The client is optional: without an integration id the request is added with whatever
            // client data InputData already holds.
            if (!string.IsNullOrEmpty(parameters.ClientIntegrationId))
            {
                client = Helpers.GetDomClient(parameters.ClientIntegrationId);
            }

            if (parameters.InputData == null)
            {
                throw new Exception("объект данных заявки NULL");
            }

            // When a client is found, its id always overwrites InputData.ClientId, but a phone
            // sent by the caller is kept.
            if (client != null)
            {
                parameters.InputData.ClientId = client.ID;
                if (string.IsNullOrEmpty(parameters.InputData.ClientPhone))
                {
                    // Uses the main clearing number when there is one, else the clearing form of
                    // the first phone. Either may end up null if the client has no phones.
                    if (!string.IsNullOrEmpty(client.Phones?.MainClearingNumber))
                    {
                        parameters.InputData.ClientPhone = client.Phones?.MainClearingNumber;
                    }
                    else
                    {
                        parameters.InputData.ClientPhone = client.Phones?.FirstPhone?.ClearingPhone;
                    }
                }
            }

            SimpleOutputDto result = new SimpleOutputDto();
            string resMess;
            // Methods.AddRequest reports failure through resMess. An empty message together with a
            // non-null request means success.
            var newRequest = Methods.AddRequest(parameters.InputData, "", Common.BaseObjects.ObjectCreationMethods.FromApi, null, out resMess);
            if (string.IsNullOrEmpty(resMess))
            {
                if (newRequest != null)
                {
                    // Only the new request's ItemID is returned, in LongParamValue.
                    result.LongParamValue = newRequest.ItemID;
                }
                else
                {
                    throw new Exception("ошибка добавления заявки, результирующий объект NULL");
                }
            }
            else
            {
                // The text from AddRequest becomes the exception message unchanged.
                throw new Exception(resMess);
            }
            return result;
        }

        /// <summary>
        /// метод получения списка заявок клиента
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public GetClientRequestsOutputDto GetClientRequests(BasicClientInputDto parameters)
        {
            ClientInfo client = Helpers.GetDomClient(parameters);

            // Requests come back newest first, by request date. A null result from the factory
            // becomes an empty list.
            var dbItems =  new RequestItemsFactory().GetClientRequests(client.ID, null, null, null, RequestsOrderColumns.RequsetDate, SortModes.DESC) ?? new List<Request>();

            //нам нужно еще инициализировать данные из большого объекта. чтоб не делать кучу запросов к базе - заюзаем хак:
            var bigDataItems = new RequestBigDataFactory().GetByIds(dbItems.Select(x => x.BigDataId).ToList(), null);
            // ToDictionary throws ArgumentException if two returned big-data items share an Id.
            // When GetByIds returns null, dictBigData is null too.
            var dictBigData = bigDataItems?.ToDictionary(x => x.Id);
            foreach (var i in dbItems)
            {
                // Passing the dictionary lets each request take its big data from memory instead
                // of running its own query.
                i.InitBigDataItem(null, dictBigData);
            }

            GetClientRequestsOutputDto result = new GetClientRequestsOutputDto();
            // The DTO sequence is lazy, so ToDto runs when Requests is enumerated.
            result.Requests = dbItems?.Select(x => x.ToDto()) ?? Enumerable.Empty<RequestDto>();

            return result;
        }

        /// <summary>
        /// оплата задолженности по договору
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public PayClientCalculationsOutputDto PayContractSum(PayClientCalculationsInputDto parameters)
        {
            // The checks run in a fixed order, so the caller gets the first failing rule's error
            // code: client id, source, sum present, sum positive, contract present, contract
            // positive.
            if (string.IsNullOrEmpty(parameters.ClientIntegrationId))
            {
                throw new InteractionApiException(ErrorCodes.ClientIdNotFound, "не задан код клиента");
            }

            if (parameters.SourceCode == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "не задан код источника оплаты");
            }

            if (parameters.Sum == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "сумма для оплаты не задана");
            }

            if (parameters.Sum <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "сумма для оплаты меньше либо равна 0");
            }

            if (parameters.ContractId == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора не задан");
            }

            if (parameters.ContractId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            //получим информацию о источнике
            SourceObject source = SourcesManager.GetSourceByCode(parameters.SourceCode.Value);
            if (source == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "source == null");
            }

            // The client is resolved outside the transaction and captured by the lambda below.
            ClientInfo client = Helpers.GetDomClient(parameters.ClientIntegrationId);
            var result = TransactionHelper.InTransaction(t =>
            {
                //выберем код операции выполнения для каждого клиента
                var contractFactory = new ContractItemsFactory();
                // The contract is read within transaction t so that its money info and the payment
                // see the same state.
                var contract = contractFactory.GetById(parameters.ContractId.Value, t);
                if (contract == null)
                {
                    throw new Exception($"не удалось выбрать контракт по кода: {parameters.ContractId.Value}");
                }
                if (contract.ClientId != client.ID)
                {
                    throw new InteractionApiException(ErrorCodes.ContractNotFound, "у заданного клиента нет договора с указанным кодом");
                }

                //выберем все начисления контракта на оплату для выбранного клиента
                var contractMoneyInfo = contract.GetMoneyInfo(t);
                // Only calculations that GetMoneyInfo lists as due for payment are paid; the ids
                // are taken lazily and materialized with ToList at the call below.
                var calculationIds = contractMoneyInfo.CalculationsToPayment.Select(x => x.Id);

                //проверим, что у каждого клиента начисления на текущую сумму платежа
                if (contractMoneyInfo.NotPaydCalculationsSumTotal != (double)parameters.Sum.Value)
                {
                    throw new Exception($"сумма начисления для оплаты не соответствует оплачиваемой сумме");
                }

                long requestId = -1; //код заявки не задаем
                string requestData = ""; //архивные данные заявки не задаем
                // Missing default filial or company ids are passed on as 0.
                long filialId = parameters.DefaultFilialId ?? 0;
                long companyId = parameters.DefaultCompanyId ?? 0;

                //выполним оплату
                var operations = ExternalAddPaymentOperations
                    .Execute(requestId, requestData, filialId, companyId, client, source,
                            calculationIds.ToList(), parameters.Sum.Value, "", parameters.ExternalSource ?? "", parameters.ExternalSourceTransactionCode ?? "",
                            parameters.CommissionPercent ?? decimal.Zero, t);

                //данные по токену рекуррентного платежа
                if (parameters.TokenInfo != null &&
                    (!string.IsNullOrEmpty(parameters.TokenInfo.RecurentCode)))
                {
                    Clients.Processor.SetClientRequrentPaymentInfo.Execute(client, parameters.TokenInfo, t);
                }

                return operations;
            });

            // Operations come back as DTOs created by ExternalAddPaymentOperations.
            return new PayClientCalculationsOutputDto()
            {
                Operations = result.Select(x => x.ToDto()).ToList()
            };
        }

        /// <summary>
        /// добавление предоплаты по контракту по идентификаторам контрактов
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public PayClientCalculationsOutputDto AddContractPrepayment(PayClientCalculationsInputDto parameters)
        {
            if (string.IsNullOrEmpty(parameters.ClientIntegrationId))
            {
                throw new InteractionApiException(ErrorCodes.ClientIdNotFound, "не задан код клиента");
            }

            if (parameters.SourceCode == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "не задан код источника оплаты");
            }

            if (parameters.Sum == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "сумма для оплаты не задана");
            }
            // Only a missing or zero sum is refused here; unlike PayContractSum there is no check
            // that the sum is positive or that it matches the debt.
            if (parameters.Sum == 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "сумма для оплаты равна 0");
            }

            if (parameters.ContractId == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора не задан");
            }

            if (parameters.ContractId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            //получим информацию о источнике
            SourceObject source = SourcesManager.GetSourceByCode(parameters.SourceCode.Value);
            if (source == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "source == null");
            }

            ClientInfo client = Helpers.GetDomClient(parameters.ClientIntegrationId);

            // The explicit List<Operation> type argument fixes the lambda's return type for the
            // InTransaction overload.
            var result = TransactionHelper.InTransaction<List<Operation>>(t =>
            {
                BaseDogovor contract = new ContractItemsFactory().GetById(parameters.ContractId.Value, t);
                // The missing-contract case returns ContractNotFound here, while PayContractSum
                // throws a plain Exception for the same case.
                if (contract == null)
                {
                    throw new InteractionApiException(ErrorCodes.ContractNotFound, "договор с заданным кодом не найден");
                }
                if (contract.ClientId != client.ID)
                {
                    throw new InteractionApiException(ErrorCodes.ContractNotFound, "у заданного клиента нет договора с указанным кодом");
                }

                const long requestId = -1; //код заявки не задаем
                const string requestData = ""; //архивные данные заявки не задаем
                long filialId = parameters.DefaultFilialId ?? 0;
                long companyId = parameters.DefaultCompanyId ?? 0;

                // The ?? fallbacks never apply, because ContractId and Sum were already checked
                // for null above.
                return ExternalAddContractPrepayment
                            .Execute(requestId, requestData,
                                    filialId, companyId,
                                    client, source, parameters.ContractId ?? 0, parameters.Sum ?? decimal.Zero, "",
                                    parameters.ExternalSource ?? "", parameters.ExternalSourceTransactionCode ?? "",
                                    parameters.CommissionPercent ?? decimal.Zero, t);
            });

            return new PayClientCalculationsOutputDto()
            {
                Operations = result.Select(x => x.ToDto()).ToList()
            };
        }

        /// <summary>
        /// метод выполнения оплаты клиента произвольный набор его начислений
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public PayClientCalculationsOutputDto PayClientCalculations(PayClientCalculationsInputDto parameters)
        {
            if (string.IsNullOrEmpty(parameters.ClientIntegrationId))
            {
                throw new InteractionApiException(ErrorCodes.ClientIdNotFound, "не задан код клиента");
            }

            if (parameters.SourceCode == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "не задан код источника оплаты");
            }

            if (parameters.Sum == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "сумма для оплаты не задана");
            }

            if (parameters.Sum <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "сумма для оплаты меньше либо равна 0");
            }

            // Null and empty lists are refused separately so that the caller gets a distinct
            // message for each.
            if (parameters.Calculations == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "массив начислений не задан");
            }

            if (parameters.Calculations.Count() == 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "массив начислений пуст");
            }

            //получим информацию о источнике
            SourceObject source = SourcesManager.GetSourceByCode(parameters.SourceCode.Value);
            if (source == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "source == null");
            }

            ClientInfo client = Helpers.GetDomClient(parameters?.ClientIntegrationId);

            var result = TransactionHelper.InTransaction(t =>
            {
                long requestId = -1; //код заявки не задаем
                string requestData = ""; //архивные данные заявки не задаем
                long filialId = parameters.DefaultFilialId ?? 0;
                long companyId = parameters.DefaultCompanyId ?? 0;

                // The caller's list of calculations is passed as is. The sum is not compared with
                // the calculations' total here; that is left to ExternalAddPaymentOperations.
                return ExternalAddPaymentOperations
                            .Execute(requestId, requestData, filialId, companyId, client, source,
                                    parameters.Calculations.ToList(), parameters.Sum ?? decimal.Zero,
                                    "", parameters.ExternalSource ?? "", parameters.ExternalSourceTransactionCode ?? "",
                                    parameters.CommissionPercent ?? decimal.Zero, t);
            });

            return new PayClientCalculationsOutputDto()
            {
                Operations = result.Select(x => x.ToDto()).ToList()
            };
        }

        /// <summary>
        /// получение списка клиентов
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private IEnumerable<ClientInfo> GetDomClients(GetClientsInputDto data)
        {
            // A phone number is required even when other filters such as passport, INN or
            // integration id are given.
            if (data == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "null == data");
            }

            if (string.IsNullOrEmpty(data.PhoneNumber))
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "string.IsNullOrEmpty(data.PhoneNumber)");
            }

            //получим список договоров
            List<BaseDogovor> dogs = new List<BaseDogovor>();
            // A contract number is turned into the list of its contracts' client ids, which is
            // passed to the client query below as one more filter.
            if ((data.ContractNumber != null))
            {
                dogs.AddRange(new ContractItemsFactory().GetByStringNumber(data.ContractNumber, null));
            }

            //выберем всех клиентов согласно параметрам
            var clients = new ClientItemsFactory().GetItems
                (data.PhoneNumber,
                data.MainPhoneOnly,
                data.ClientTypes?.Select(t => t.ToClientLegalStatusTypes()), 
                data.PassportSeries,
                data.PassportNumber,
                data.Inn,
                data.Ogrn,
                dogs.Select(c => c.ClientId),
                integrationId : data.IntegrationId,
                birthDate     : data.BirthDate);

            // null is passed straight back to the caller rather than turned into an empty
            // sequence.
            if (clients == null)
            {
                return null;
            }

            // Clients flagged APIDisabled are never returned through the API.
            return clients.Where(x => x.APIDisabled == false);
        }

        /// <summary>
        /// добавление внесения на лицевой счет
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public VoidRequestParams AddClientAccountSum(AddClientAccountSumInputDto parameters)
        {
            // Serialized once and reused for both the call log and the error log.
            var jsonparams = JsonConvert.SerializeObject(parameters);
            UserLogManager.Instance.AddMessageLog("Вызов API", UserActionType.Action, "AddClientAccountSum", jsonparams, "", "");
            VoidRequestParams result = new VoidRequestParams();
            
            // These checks run outside TryCallDefault, so their exceptions reach the caller
            // directly and are not written to the error log.
            if (!parameters.SourceCode.HasValue)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, $"не задан код источника оплаты");
            }
            // A sum of zero or less counts as not given. For example, -5 gets the same message as
            // a missing sum.
            if ((!parameters.Sum.HasValue) || (parameters.Sum.HasValue && (parameters.Sum.Value <= 0)))
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, $"сумма для внесения на лицевой счет клиента не задана");
            }
            if ((!parameters.DefaultFilialId.HasValue) || (parameters.DefaultFilialId.HasValue && (parameters.DefaultFilialId.Value <= 0)))
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, $"не задан код филиала");
            }
            if ((!parameters.DefaultCompanyId.HasValue) || (parameters.DefaultCompanyId.HasValue && (parameters.DefaultCompanyId.Value <= 0)))
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, $"не задан код компании");
            }
            
            Exception error;
            // Runs the body and hands back any exception it throws through error instead of
            // letting it propagate, so the check after the call can log it first.
            ExceptionsEater.TryCallDefault(() => 
            {
                //получим источник
                SourceObject source = SourcesManager.GetSourceByCode(parameters.SourceCode.Value);
                if (source == null)
                {
                    throw new InteractionApiException(ErrorCodes.ValidationError, $"source == null");
                }

                //получим филиал
                Filial filial = FilialsBuffer.ContainsKey(parameters.DefaultFilialId.Value) ? FilialsBuffer[parameters.DefaultFilialId.Value] : null;
                if (filial == null)
                {
                    throw new InteractionApiException(ErrorCodes.ValidationError, $"filial == null");
                }

                //получим компанию
                Company company = CompaniesBuffer.ContainsKey(parameters.DefaultCompanyId.Value) ? CompaniesBuffer[parameters.DefaultCompanyId.Value] : null;
                if (company == null)
                {
                    throw new InteractionApiException(ErrorCodes.ValidationError, $"company == null");
                }

                ClientInfo client = null;

                //попробуем выбрать клиента
                if (!string.IsNullOrEmpty(parameters.ClientIntegrationId))
                {
                    client = Helpers.GetDomClient(parameters.ClientIntegrationId);
                }
                else if (!string.IsNullOrEmpty(parameters.ClientPhone))
                {
                    //попробуем получить существующего, если не найдем, создадим
                    TransactionHelper.InTransaction(t =>
                    {
                        var clientPhone = new PhoneInfo()
                        {
                            Title = "Основной",
                            OriginalPhone = parameters.ClientPhone,
                            International = PhoneNumberUtils.ParseNumber(parameters.ClientPhone)?.Item2 ?? false,
                            Comment = "Добавление клиента через API системы"
                        };

                        if (clientPhone.IsValid == false)
                        {
                            throw new Exception("client phone is not valid");
                        }

                        // Looks up the last client with this clearing primary number, with an
                        // empty string in place of a null ClearingPhone.
                        client = ClientItemsFactory.GetLastClientByClearingPrimaryPhoneNumber(clientPhone.ClearingPhone ?? "", "", "", t);
                        if (client == null)
                        {
                            var phones = new Phones();
                            phones.Add(clientPhone);

                            // A new client is named after the raw phone string, because no name is
                            // passed to this method.
                            client = ClientItemsFactory.CreateClientInfo(parameters.ClientPhone,
                                                                    phones,
                                                                    "",
                                                                    "",
                                                                    "",
                                                                    "",
                                                                    sendSmsInfo: true,
                                                                    transaction: t);
                        }
                    });
                }

                //проверим, что клиент получен
                if (client == null)
                {
                    throw new Exception("Не удалось получить клиента: client == null");
                }

                // Client creation above commits in its own transaction before this one opens, so a
                // client created there remains even if the payment below fails.
                TransactionHelper.InTransaction(t =>
                {
                    //выполним внесение на лицевой счет клиента
                    Money.Processor.AddClientAccountPayment.Execute(-1, "system", client.ID, "", filial, company, source,
                                                                                    (double)parameters.Sum.Value, null, parameters.Comment ?? "",
                                                                                    true, t);

                    //данные по токену рекуррентного платежа
                    if (parameters.TokenInfo != null &&
                        (!string.IsNullOrEmpty(parameters.TokenInfo.RecurentCode)))
                    {
                        Clients.Processor.SetClientRequrentPaymentInfo.Execute(client, parameters.TokenInfo, t);
                    }
                });
            }, out error);

            // Exceptions caught by TryCallDefault are written to the error log with the request
            // JSON and then rethrown.
            if (error != null)
            {
                var message = "Ошибка при работе метода AddClientAccountSum";
                UserLogManager.Instance.AddErrorLog(message, error, jsonparams, "", false);
                throw error;
            }

            return result;
        }

        /// <summary>
        /// добавление информации об ЭЦП по договору
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public VoidRequestParams AddContractESignInfo(AddContractESignInfoInputDto parameters)
        {
            if (string.IsNullOrEmpty(parameters.ClientIntegrationId))
            {
                throw new InteractionApiException(ErrorCodes.ClientIdNotFound, "не задан код клиента");
            }
            if (parameters.ContractId == null)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора не задан");
            }

            if (parameters.ContractId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            if (string.IsNullOrEmpty(parameters.SignDate))
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "дата подписания не задана");
            }

            // CompanyId is optional; when positive it must exist in CompaniesBuffer.
            if (parameters.CompanyId > 0 && !CompaniesBuffer.ContainsKey(parameters.CompanyId))
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "юр.лицо с заданным кодом не найдено");
            }

            // The client is resolved before the transaction, and the contract's ClientId is then
            // checked against it.
            ClientInfo client = Helpers.GetDomClient(parameters?.ClientIntegrationId);
            TransactionHelper.InTransaction(t =>
            {
                BaseDogovor contract = new ContractItemsFactory().GetById(parameters.ContractId.Value, t);
                if (contract == null)
                {
                    throw new InteractionApiException(ErrorCodes.ContractNotFound, "договор с заданным кодом не найден");
                }
                if (contract.ClientId != client.ID)
                {
                    throw new InteractionApiException(ErrorCodes.ContractNotFound, "у заданного клиента нет договора с указанным кодом");
                }

                // A CompanyId of zero or less is stored as -1. The list of documents goes into
                // ContractUrl.
                ESign eSignInfo = new ESign()
                {
                    SignDate = parameters.SignDate,
                    ContractVersion = parameters.ContractVersion,
                    ContractUrl = parameters.Documents,
                    KeyTransport = parameters.KeyTransport,
                    UserSignKey = parameters.UserSignKey,
                    UserSignHash = parameters.UserSignHash,
                    CompanyId  = parameters.CompanyId > 0 ? parameters.CompanyId : -1
                };

                // The signature is added to the contract's ESigns before SetESign is called.
                // Nothing is saved until DBItem.Update succeeds.
                contract.ESigns.Add(eSignInfo);
                contract.SetESign();
                // Update reports failure with false rather than an exception, so it is turned into
                // UnknownError here and the transaction does not complete normally.
                if (!contract.DBItem.Update(t))
                {
                    throw new InteractionApiException(ErrorCodes.UnknownError, "ошибка обновления договора");
                }
            });

            return new VoidRequestParams();
        }

        /// <summary>
        /// добавление информации об ЭЦП по клиенту
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public VoidRequestParams AddClientESignInfo(ESignInfoInputDto parameters)
        {
            if (string.IsNullOrEmpty(parameters.ClientIntegrationId))
            {
                throw new InteractionApiException(ErrorCodes.ClientIdNotFound, "не задан код клиента");
            }

            if (string.IsNullOrEmpty(parameters.SignDate))
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "дата подписания не задана");
            }

            // Same company rule as in AddContractESignInfo: optional, but it must exist when
            // given.
            if (parameters.CompanyId > 0 && !CompaniesBuffer.ContainsKey(parameters.CompanyId))
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "юр.лицо с заданным кодом не найдено");
            }

            ClientInfo client = Helpers.GetDomClient(parameters?.ClientIntegrationId);
            TransactionHelper.InTransaction(t =>
            {
                // Built the same way as the contract signature, including the -1 company fallback,
                // but stored on the client itself.
                ESign eSignInfo = new ESign()
                {
                    SignDate = parameters.SignDate,
                    ContractVersion = parameters.ContractVersion,
                    ContractUrl = parameters.Documents,
                    KeyTransport = parameters.KeyTransport,
                    UserSignKey = parameters.UserSignKey,
                    UserSignHash = parameters.UserSignHash,
                    CompanyId = parameters.CompanyId > 0 ? parameters.CompanyId : -1
                };

                client.ESigns.Add(eSignInfo);
                client.SetESign();
                // A failed client update is reported as UnknownError, as for contracts.
                if (!client.DBItem.Update(t))
                {
                    throw new InteractionApiException(ErrorCodes.UnknownError, "ошибка обновления клиента");
                }
            });

            return new VoidRequestParams();
        }

        /// <summary>
        /// получение информации по документы
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public GenerateDocumentDto GenerateDocument(GenerateDocumentInputDto parameters)
        {
            if (string.IsNullOrEmpty(parameters.ClientIntegrationId))
            {
                throw new InteractionApiException(ErrorCodes.ClientIdNotFound, "не задан код клиента");
            }

            ClientInfo client = Helpers.GetDomClient(parameters?.ClientIntegrationId);

            BaseDogovor dog = null;
            // The contract is optional. When given, it must exist and belong to the client, and it
            // then supplies the contract id, number and default signer.
            if (parameters.ContractId != null)
            {
                if (parameters.ContractId <= 0)
                {
                    throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
                }
                dog = new ContractItemsFactory().GetById(parameters.ContractId.Value);
                if (dog == null)
                {
                    throw new InteractionApiException(ErrorCodes.ContractNotFound, "договор с заданным кодом не найден");
                }

                if (dog.ClientId != client.ID)
                {
                    throw new InteractionApiException(ErrorCodes.ContractNotFound, "у заданного клиента нет договора с указанным кодом");
                }
            }

            // DocumentId is checked after the client and contract lookups, so a bad contract is
            // reported before a missing document type.
            if (parameters.DocumentId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "Тип документа не задан");
            }

            // A positive CurrentUserId must name an existing user; the loaded user is used only
            // for that check.
            if (parameters.CurrentUserId > 0)
            {
                var user = UserItemsFactory.Instance.GetUser(parameters.CurrentUserId, true);
                if (user == null)
                {
                    throw new InteractionApiException(ErrorCodes.ValidationError, "Не найден пользователь с заданным кодом");
                }
            }
            else
            {
                // Without a given user, the default signer of the contract's company is used. When
                // there is no contract, company or signer, -1 is looked up instead, and a failed
                // lookup gives the "user not set" error.
                var dogovorSign = dog?.Company?.GetCurrentDefaultSigner();
                var user = UserItemsFactory.Instance.GetUser(dogovorSign?.UserId ?? -1, true);
                if (user == null)
                {
                    throw new InteractionApiException(ErrorCodes.ValidationError, "Код пользователя не задан");
                }
                // Writes the resolved user back into parameters, which is where PrintArgs reads
                // CurrentUserId from.
                parameters.CurrentUserId = user.ID;
            }

            try
            {
                // Most fields are copied from the input unchanged. Client and contract fields come
                // from the verified objects, so the caller cannot supply them.
                var args = new PrintArgs(parameters.DocumentId)
                {
                    AdditionalType = parameters.AdditionalType,
                    DocumentObjectId = parameters.DocumentObjectId,
                    DocumentId = parameters.DocumentId,
                    DocumentTitle = parameters.DocumentTitle,
                    Summ = parameters.Summ,
                    Text1 = parameters.Text1,
                    Text2 = parameters.Text2,
                    AdditionalParams = parameters.AdditionalParams,
                    PaymentCategories = parameters.PaymentCategories,
                    OperationId = parameters.OperationId,
                    CalcOperationId = parameters.CalcOperationId,
                    ClientId = client?.ID ?? 0,
                    ClientName = client?.DisplayShortName ?? "",
                    Date = parameters.Date,
                    Date2 = parameters.Date2,
                    OperationDate = parameters.OperationDate,
                    CurrentUserId = parameters.CurrentUserId,
                    DocumentNumber = parameters.DocumentNumber,
                    DogovorId = dog?.ID ?? 0,
                    DogovorSignUserId = parameters.DogovorSignUserId,
                    ClientLegalType = parameters.ClientLegalType,
                    LongAttribute_1 = parameters.LongAttribute_1,
                    LongAttribute_2 = parameters.LongAttribute_2,
                    BoolAttribute_1 = parameters.BoolAttribute_1,
                    BoolAttribute_2 = parameters.BoolAttribute_2,
                    DateAttribute_1 = parameters.DateAttribute_1,
                    DateAttribute_2 = parameters.DateAttribute_2,
                    DogovorStringNumber = dog?.StringNumber ?? "",
                    FilialId = parameters.FilialId,
                    FilialTitle = parameters.FilialTitle,
                    CompanyId = parameters.CompanyId,
                    CompanyName = parameters.CompanyName,
                    CompanyShortName = parameters.CompanyShortName,
                    StructTitle = parameters.StructTitle,
                    CompanyOkpo = parameters.CompanyOkpo,
                    Director = parameters.Director,
                    Accountant = parameters.Accountant,
                    Kassir = parameters.Kassir,
                    OrderGroupName = parameters.OrderGroupName,
                    BaseObjectId = parameters.BaseObjectId,
                    BaseObjectType = (Common.BaseObjects.BaseObjectTypes)parameters.BaseObjectType,
                    BaseObjectName = parameters.BaseObjectName,
                    IsNds = parameters.IsNds,
                    StringDocumentNumber = parameters.StringDocumentNumber
                };

                // XPrinter receives the contract, which may be null when no ContractId was given.
                var printer = new XPrinter(dog, args).Execute();

                // A None result counts as a failure. Any other result type leads to a response.
                if (printer.ResultType == XPrinter.ResultTypeEnum.None)
                {
                    throw new InteractionApiException(ErrorCodes.UnknownError, $"Принтер вернул результат типа: {printer.ResultType}");
                }

                // File results are reported as "file" and every other non-None type as "html".
                return new GenerateDocumentDto
                {
                    Type = printer.ResultType == XPrinter.ResultTypeEnum.File ? "file" : "html",
                    Url = printer.Url,
                    FileName = printer.FileName
                };
            }
            catch (Exception ex)
            {
                // Every exception from printing, including the InteractionApiException thrown just
                // above, is rewrapped as UnknownError, and only its message is kept.
                throw new InteractionApiException(ErrorCodes.UnknownError, ex.Message);
            }
        }

        /// <summary>
        /// Returns a new list on each call, with one string for each public API method of this
        /// class. A method added or renamed here has to be reflected in this list by hand.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string>()
                {
                        "GetClients",
                        "AddClient",
                        "GetContractMoneyInfo",
                        "GetOperationInfo",
                        "CancelOperation",
                        "SetRequrentPaymentInfo",
                        "GetClientNonPaidCalculations",
                        "GetClientRequests",
                        "GetRequestInfo",
                        "AddRequest",
                        "PayClientCalculations",
                        "AddContractPrepayment",
                        "PayContractSum",
                        "AddClientAccountSum",
                        "AddContractESignInfo",
                        "AddClientESignInfo",
                        "GenerateDocument"
                };
        }
    }
}
