/*
 * Saves a payment inside one database transaction and validates the form input that feeds it. If
 * itemId is positive, an existing payment is edited; otherwise a new one is created. Execute
 * resolves every referenced id and throws on any that cannot be found, then gets optional
 * cash-document print arguments from GetPayOrderArgs and writes the payment and its pay order.
 * After that it recalculates the balances of affected contracts and clients, updates statistics
 * and writes a user log entry. GetFormFields declares the expected fields and their basic types,
 * and ComplexValidation applies cross-field business rules to results whose State is already set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OBBELOR.Libs;

using Tortalor.Aquilon2.Core;

using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.Print;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Users;
using DRADELIN.Base.Validation;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;
using DRADELIN.Images.Dom;
using DRADELIN.Validator.Validation;

using static DRADELIN.Base.Companies.Config;
using static DRADELIN.Base.Filials.Config;
using static DRADELIN.Base.Investors.Config;
using static DRADELIN.Base.PaymentCategories.Config;

using Payment = DRADELIN.Base.Payments.PayTask;
using PaymentsConfigHelper = DRADELIN.Base.Money.Config;

namespace DRADELIN.Base.Payments.Processor
{
    /// <summary>
    /// Payment save processor: a form-field description and cross-field validation, plus the static
    /// Execute routine that performs the save.
    /// </summary>
    public class SavePayment : ValidationProcessor
	{
        /// <summary>
        /// Creates or updates a payment from already validated form values and returns the saved
        /// payment. Ids of zero or less mean "none" for the client, the worker and the payment
        /// request. The company, filial, category and source must resolve, or an exception is
        /// thrown. All lookups and writes receive the transaction t supplied by InTransaction, so
        /// reads see earlier writes of the same save.
        /// </summary>
        public static Payment Execute(long itemId, User currentUser, BaseObjectDto primaryObjectDto, BaseObjectDto secondaryObjectDto, long clientId,
            long companyId, long filialId, long categoryId, string subCategory, string description, string annotation, double summ, long sourceId,
            DateTime dateTimePay, bool createPartnerSum, double partnerPercent, long investorId, long paymentRequestId, bool saveCategoryToClient,
            bool createPayOrder, long workerId, MoneyDirection payDirection, XImagesContainer payImages, System.Data.IDbTransaction transaction = null)
        {

            // Declared outside the lambda so the lambda can assign it and Execute can return it
            // once InTransaction has finished.
            Payment result = null;
            // Runs the whole save as one unit over the caller's transaction, if one is given.
            // Every factory call below receives t.
            TransactionHelper.InTransaction(t =>
            {
                // Becomes true only when the cash-document step has succeeded. It gates the client
                // default-category save, the balance recalculation, the statistics update, the log
                // entry and the SMS event raised in finally.
                var mayAddCategory = false;
                // Set only on the creation path, and only when its cash-document step succeeded.
                // It selects the "adding" log text rather than the "changing" one.
                var refreshCounters = false;

                try
                {
                    // These three are filled only when editing. They keep the objects and client
                    // the payment was linked to before this save, so those balances can be
                    // recalculated after relinking.
                    IBaseObject oldPrimaryBaseObject = null;
                    IBaseObject oldSecondaryBaseObject = null;
                    ClientInfo oldPaymentClient = null;

                    #region Связанные объекты

                    // A null DTO means no linked object. Otherwise the factory loads the object by
                    // its type and id.
                    IBaseObject primaryBaseObject = null;
                    if (primaryObjectDto != null)
                    {
                        primaryBaseObject = new BaseObjectsFactory().GetById(primaryObjectDto.BaseObjectType, primaryObjectDto.BaseObjectId, t);
                    }

                    IBaseObject secondaryBaseObject = null;
                    if (secondaryObjectDto != null)
                    {
                        secondaryBaseObject = new BaseObjectsFactory().GetById(secondaryObjectDto.BaseObjectType, secondaryObjectDto.BaseObjectId, t);
                    }

                    #endregion

                    #region Клиент

                    // A client id of zero or less means no client. A positive id that does not
                    // resolve aborts the save.
                    var client = (ClientInfo)null;
                    if (clientId > 0)
                    {
                        client = new ClientItemsFactory().GetById(clientId, t);
                        if (client == null)
                        {
                            throw new Exception("переданный клиент не найден");
                        }
                    }

                    #endregion

                    #region Компания и филиал

                    // Companies and filials come from in-memory buffers keyed by id. An unknown id
                    // leaves the variable null, which then throws.
                    var company = (Company)null;
                    if (CompaniesBuffer.ContainsKey(companyId))
                    {
                        company = CompaniesBuffer[companyId];
                    }

                    if (company == null)
                    {
                        throw new Exception("переданная компания не найдена");
                    }

                    var filial = (Filial)null;
                    if (FilialsBuffer.ContainsKey(filialId))
                    {
                        filial = FilialsBuffer[filialId];
                    }

                    if (filial == null)
                    {
                        throw new Exception("переданный филиал не найден");
                    }

                    #endregion

                    #region Финансовая категоия

                    // The category is read from the category buffer. It is never null past this
                    // check, which later code relies on when it reads category.ItemID.
                    var category = CategoriesFactory.GetCategoryByIdFromBuffer(categoryId);
                    if (category == null)
                    {
                        throw new Exception("переданная финасовая категория не найдена");
                    }
                    #endregion

                    #region Источник

                    // The source is looked up by code using sourceId. It is also non-null from
                    // here on, and later branches read source.UseInKassaOperations directly.
                    var source = SourcesManager.GetSourceByCode(sourceId);
                    if (source == null)
                    {
                        throw new Exception("переданный источник не найден");
                    }

                    #endregion

                    #region Работник счета

                    // A positive workerId must resolve to a user. Otherwise -1 and an empty name
                    // stand for "no responsible worker".
                    long linkedWorkerId;
                    string linkedWorkerFio;
                    if (workerId > 0)
                    {
                        var worker = new UserItemsFactory().GetUser(workerId, false, t);
                        if (worker != null)
                        {
                            linkedWorkerId = worker.ID;
                            linkedWorkerFio = worker.FIO;
                        }
                        else
                        {
                            throw new Exception("переданный ответственный сотрудник не найден");
                        }
                    }
                    else
                    {
                        linkedWorkerId = -1;
                        linkedWorkerFio = "";
                    }
                    #endregion

                    #region Описание

                    // Description precedence: the explicit description, then the category title
                    // joined with the subcategory (category "Rent" with subcategory "office" gives
                    // "Rent, office"), then the category title alone.
                    string moneyDescription;
                    if (!string.IsNullOrEmpty(description))
                    {
                        moneyDescription = description;
                    }
                    else if (!string.IsNullOrEmpty(subCategory))
                    {
                        moneyDescription = string.Join(", ", category?.Title, subCategory);
                    }
                    else
                    {
                        moneyDescription = category?.Title;
                    }
                    #endregion

                    // Computed before the edit/create split because both paths read it. Null means
                    // no cash document is to be formed.
                    PrintArgs printArgs = GetPayOrderArgs(currentUser, filial, company, category, summ, moneyDescription, sourceId, dateTimePay, createPayOrder, payDirection, t);

                    PayOrder payOrder = null;

                    // For a new payment this stays at the minimum system date. For an edit it
                    // receives the accounting date before the change, and it is passed to the
                    // statistics update.
                    DateTime operationDate = DateTime2.MinSystemDate;

                    // Edit path: the existing payment is loaded and its fields are overwritten
                    // with the new values.
                    if (itemId > 0)
                    {
                        result = new Payment(itemId, t);
                        if (result == null)
                        {
                            throw new Exception("переданный платеж не найден");
                        }

                        #region Меняем старые связанные объекты и клиента, для перерасчета

                        // Capture the current links before SetSlaveObjects replaces them.
                        oldPrimaryBaseObject = result.PrimaryObject;
                        oldSecondaryBaseObject = result.SecondaryObject;

                        if (result.PaymentClientId > 0)
                        {
                            oldPaymentClient = new ClientItemsFactory().GetById(result.PaymentClientId, t);
                        }

                        #endregion

                        operationDate = result.AccountingDate;
                        result.GetPaymentParams(Environment.NewLine);

                        result.Direction = payDirection;
                        result.AccountingDate = dateTimePay;

                        // Replaces both linked objects. Either one may be null.
                        result.SetSlaveObjects(primaryBaseObject, secondaryBaseObject);
                        result.Photos = payImages;

                        // With no client, the payment gets -1 and an empty name.
                        result.PaymentClientId = client?.ItemID ?? -1;
                        result.PaymentClientFio = client?.DisplayName ?? "";

                        // On edit, the owner becomes the user performing the save.
                        result.OwnerId = currentUser.ID;
                        result.OwnerTitle = currentUser.FIO;

                        result.CategoryId = category.ItemID;
                        result.CategoryTitle = category.Title;
                        result.SubCategory = subCategory;

                        // The partner share is used only when a partner sum is requested.
                        double paymentPartnerValue = 0d;
                        if (createPartnerSum)
                        {
                            paymentPartnerValue = partnerPercent;
                        }

                        // With createPartnerSum, the partner is the payment's client (-1 and ""
                        // when there is none) and the share is partnerPercent. Without it, the
                        // partner fields get -1, "" and 0.
                        result.SetPaymentSum(source?.Code ?? -1, summ, createPartnerSum ? client?.ID ?? -1 : -1, createPartnerSum ? client?.DisplayName ?? "" : "", createPartnerSum ? paymentPartnerValue : 0d);

                        result.MoneyDescription = moneyDescription;
                        result.Annotation = annotation;

                        result.LinkedWorkerId = linkedWorkerId;
                        result.LinkedWorkerName = linkedWorkerFio;

                        result.FilialId = Convert.ToInt32(filial.ID);
                        result.CompanyId = company?.ItemID ?? -1;

                        // A cash exchange is attached only for sources used in cash operations
                        // while the cash point is not disabled in config. It is looked up by
                        // filial and by the payment's new accounting date. If none is found, -1 is
                        // stored.
                        if (source.UseInKassaOperations
                            && !PaymentsConfigHelper.DisableCashPoint
                            )
                        {
                            //Если обмена закрыт, то определяем - что обмен уже закрыли можно только при смене учетной даты, 
                            //а т.к. это не возможно - то пока так.
                            bool curCashExchangeIsClosed;

                            result.CashExchangeId = new OperationsExchangeItemsFactory().GetCurrentOperationsExchange(filial.ID, OperationsExchangeTypes.CashPoint,
                                                                                                                 result.AccountingDate, false, t,
                                                                                                                 out curCashExchangeIsClosed)?.Id
                                                    ?? -1;
                        }
                        else
                        {
                            result.CashExchangeId = -1;
                        }

                        #region работник из договора. 

                        // For the two investor categories, investorId must be a key of
                        // InvestorsCache, or the save aborts. A positive investor id then becomes
                        // EmployeeId. For every other category EmployeeId is -1.
                        long linedWorkerIdFromDog = 0;
                        if (categoryId == PaysCategoryInvestorOborotMoney || categoryId == PaysCategoryInvestorPayPercent)
                        {
                            if (!InvestorsCache.Keys.Contains(investorId))
                            {
                                throw new Exception("переданный инвестор не найден");
                            }
                            linedWorkerIdFromDog = investorId;
                        }

                        if (linedWorkerIdFromDog > 0)
                        {
                            result.EmployeeId = linedWorkerIdFromDog;
                        }
                        else
                        {
                            result.EmployeeId = -1;
                        }
                        #endregion

                        #region Формирование кассового документа

                        // Pay-order reconciliation on edit. If printArgs exist, an existing order
                        // is updated or a new one is added and its id stored. If there are no
                        // printArgs, an existing order is deleted. Each successful outcome sets
                        // mayAddCategory.
                        if (printArgs != null)
                        {
                            if (result.PayOrderId > 0)
                            {
                                // The transaction is cast to SqlTransaction, so t must be one, or
                                // an InvalidCastException aborts the save.
                                payOrder = new PayOrderItemsFactory().UpdatePayOrder(result.PayOrderId, printArgs, SourcesManager.GetSourceByCode(result.SourceTypeId), company.ItemID, currentUser.ID, currentUser.FIO, (System.Data.SqlClient.SqlTransaction)t);
                                if (payOrder != null)
                                {
                                    mayAddCategory = true;
                                }
                            }
                            else
                            {
                                // The source is looked up again from result.SourceTypeId rather
                                // than taken from the local source variable.
                                payOrder = new PayOrderItemsFactory().AddPayOrder(printArgs, SourcesManager.GetSourceByCode(result.SourceTypeId), company.ItemID, currentUser.ID, currentUser.FIO, -1, t);
                                if (payOrder != null)
                                {
                                    result.PayOrderId = payOrder.Id;
                                    mayAddCategory = true;
                                }
                            }
                        }
                        else
                        {
                            // No cash document is wanted now. An order attached earlier is
                            // removed, and a payment without one needs no action.
                            if (result.PayOrderId > 0)
                            {
                                payOrder = new PayOrder(result.PayOrderId);
                                // If the delete fails, mayAddCategory stays false, so the payment
                                // is not updated and the save fails below with an exception that
                                // rolls back the transaction.
                                if (payOrder != null && payOrder.DeleteTask((System.Data.SqlClient.SqlTransaction)t))
                                {
                                    result.PayOrderId = -1;
                                    mayAddCategory = true;
                                }
                            }
                            else
                            {
                                mayAddCategory = true;
                            }
                        }
                        #endregion


                        // The payment is persisted only after the cash document is consistent.
                        // Otherwise the save aborts with a cash-document error.
                        if (mayAddCategory)
                        {
                            result.UpdatePayment(false, t);
                        }
                        else
                        {
                            throw new Exception("ошибка формирования кассового документа");
                        }
                    }
                    else
                    {
                        #region Открытый обмен

                        // Creation path: a cash exchange is attached only for cash-operation
                        // sources while the cash point is enabled. It is the exchange currently
                        // open for the filial, not one chosen by date as in the edit path.
                        OperationsExchangeItem cashExchange = null;

                        if (source.UseInKassaOperations
                            && !PaymentsConfigHelper.DisableCashPoint)
                        {
                            cashExchange = new OperationsExchangeItemsFactory().GetOpenedOperationExchangeItem(filial.ID, OperationsExchangeTypes.CashPoint, false, t);
                        }

                        #endregion

                        #region Типы доп. реквизитов

                        // Extra requisite types come from the contract. The primary object is
                        // checked first, either as a BaseDogovor or as a module DTO reloaded by
                        // id. The secondary object is used only when the primary gave none, and
                        // only when it is a BaseDogovor.
                        List<ContractUserTypeInfo> userTypes = null;

                        if (primaryBaseObject != null && primaryBaseObject.BaseObjectType == BaseObjectTypes.Contract)
                        {
                            if (primaryBaseObject is BaseDogovor baseDogovor)
                            {
                                userTypes = baseDogovor.GetUserTypes(t);
                            }
                            else if (primaryBaseObject is BaseContractModuleDto baseContractModuleProxyValue)
                            {
                                baseDogovor = new ContractItemsFactory().GetById(baseContractModuleProxyValue.BaseObjectId, t);
                                userTypes = baseDogovor.GetUserTypes(t);
                            }
                        }

                        if (userTypes == null && secondaryBaseObject != null && secondaryBaseObject.BaseObjectType == BaseObjectTypes.Contract)
                        {
                            if (secondaryBaseObject is BaseDogovor baseDogovor)
                            {
                                userTypes = baseDogovor.GetUserTypes(t);
                            }
                        }

                        #endregion

                        // Creates the payment record. The cash exchange may be null, and the
                        // inline comments describe the empty method text and the counter.
                        result = new PaymentItemsFactory().AddPayment(payDirection, "", //Первый параметр - это способ оплаты, текст на кнопках, заменяем на источник (source)
                             primaryBaseObject, secondaryBaseObject, client, dateTimePay,
                             userTypes,
                             category.ItemID, subCategory, currentUser.ID, currentUser.FIO, moneyDescription, summ, 1, "", //счетчик операции будет присвоен автоматически 
                             source, filial.ID, company.ItemID,
                             false,
                             cashExchange, false, 0, 0, t
                             );

                        // A null result aborts the save with an "unknown error adding payment"
                        // message.
                        if (result == null)
                        {
                            throw new Exception("неизвестная ошибка добавления платежа");
                        }

                        // For a new payment, as when editing, the partner share is the entered
                        // partnerPercent when a partner sum is requested.
                        result.SetPaymentSum(source?.Code ?? -1, summ, createPartnerSum ? client?.ID ?? -1 : -1, createPartnerSum ? client?.DisplayName ?? "" : "", createPartnerSum ? partnerPercent : 0);


                        // These values are set on the in-memory payment and are written by the
                        // UpdatePayment call below.
                        result.Annotation = annotation;
                        result.LinkedWorkerId = linkedWorkerId;
                        result.LinkedWorkerName = linkedWorkerFio;
                        result.Photos = payImages;

                        #region Формирование кассового документа

                        if (printArgs != null)
                        {
                            payOrder = new PayOrderItemsFactory().AddPayOrder(printArgs, source, company.ItemID, currentUser.ID, currentUser.FIO, -1, t);
                            if (payOrder != null)
                            {
                                result.PayOrderId = payOrder.Id;
                                mayAddCategory = true;
                            }
                        }
                        else
                        {
                            mayAddCategory = true;
                        }

                        #endregion

                        #region работник из договора. 

                        // Same investor rule as in the edit path: an unknown investor aborts the
                        // save, and EmployeeId is the investor id or -1.
                        long linkedWorkerIdFromDog = 0;
                        if (categoryId == PaysCategoryInvestorOborotMoney || categoryId == PaysCategoryInvestorPayPercent)
                        {
                            if (!InvestorsCache.Keys.Contains(investorId))
                            {
                                throw new Exception("переданный инвестор не найден");
                            }
                            linkedWorkerIdFromDog = investorId;
                        }
                        if (linkedWorkerIdFromDog > 0)
                        {
                            result.EmployeeId = linkedWorkerIdFromDog;
                        }
                        else
                        {
                            result.EmployeeId = -1;
                        }
                        #endregion

                        #region Заявка на оплату

                        // A positive request id must resolve, and it is stored as CalculationId.
                        // Only the creation path links a payment request.
                        if (paymentRequestId > 0)
                        {
                            var request = new PaymentRequestItemsFactory().GetById(paymentRequestId, t);
                            if (request != null)
                            {
                                result.CalculationId = request.Id;
                            }
                            else
                            {
                                throw new Exception("переданная заявка не найдена");
                            }
                        }
                        #endregion

                        // Persists everything set after AddPayment: the partner sum, annotation,
                        // worker, photos, pay order, employee and request.
                        result.UpdatePayment(false, t);
                        if (mayAddCategory)
                        {
                            refreshCounters = true;
                        }
                    }

                    // Follow-up steps run only when the cash-document step succeeded on either
                    // path.
                    if (mayAddCategory)
                    {
                        // The client's default category and subcategory are overwritten only when
                        // requested and a client exists. A failed update aborts the save.
                        if (saveCategoryToClient && client != null)
                        {
                            client.DefaultPaymentCategoryId = category.ItemID;
                            client.DefaultPaymentSubCategory = subCategory;
                            if (!client.Update(t))
                            {
                                throw new Exception("ошибка сохранение платежной категории клиента");
                            }
                        }

                        #region Баланс

                        var resultContractObject = result.ContractObject;

                        if (resultContractObject != null)
                        {
                            new ContractItemsFactory().GetById(resultContractObject.BaseObjectId, t).RecalcCurrentBalance(t);
                        }
                        else if (result.PaymentClientId > 0)
                        {
                            //клиент
                            new ClientItemsFactory().GetById(result.PaymentClientId, t).RecalcMoneyBalance(t, false);
                        }

                        // Previously linked contracts are recalculated only when they differ from
                        // the current contract, so the same contract is not recalculated twice.
                        if (oldPrimaryBaseObject != null && oldPrimaryBaseObject.BaseObjectType == BaseObjectTypes.Contract && oldPrimaryBaseObject.BaseObjectId != resultContractObject?.BaseObjectId)
                        {
                            new ContractItemsFactory().GetById(oldPrimaryBaseObject.BaseObjectId, t).RecalcCurrentBalance(t);
                        }

                        if (oldSecondaryBaseObject != null && oldSecondaryBaseObject.BaseObjectType == BaseObjectTypes.Contract && oldSecondaryBaseObject.BaseObjectId != resultContractObject?.BaseObjectId)
                        {
                            new ContractItemsFactory().GetById(oldSecondaryBaseObject.BaseObjectId, t).RecalcCurrentBalance(t);
                        }

                        // The former client is recalculated when the edit moved the payment to
                        // another client or removed it.
                        if (oldPaymentClient != null && oldPaymentClient.ID != result.PaymentClientId)
                        {
                            oldPaymentClient.RecalcMoneyBalance(t, false);
                        }
                        #endregion

                        // The linked payment request is recalculated only when the payment is not
                        // tied to an operation (PaymentOperationId of zero or less).
                        if (result.CalculationId > 0 && result.PaymentOperationId <= 0)
                        {
                            new PaymentRequestItemsFactory().GetById(result.CalculationId, t).RecalcCalculation(t);
                        }


                        // Updates the payment statistics. operationDate is the old accounting date
                        // on edit and the minimum date on creation.
                        DRADELIN.Base.Strategy.StrategyHelper.Instance.UpdatePaymentStatisticStrategy(result, null, operationDate, t);

                        // Both entries use UserActionType.Create. Only the text differs: "adding a
                        // payment" for creation and "changing a payment" for edits.
                        if (refreshCounters)
                        {
                            DRADELIN.Base.UserLogs.UserLogManager.Instance.AddLogAction(DRADELIN.Base.UserLogs.UserEventTypes.UserAction, DRADELIN.Base.UserLogs.UserActionType.Create
                                , "Добавление платежа", result.BaseObject, "", currentUser.ID, currentUser.FIO,
                                result.GetPaymentParams(Environment.NewLine), "", "", t);
                        }
                        else
                        {
                            DRADELIN.Base.UserLogs.UserLogManager.Instance.AddLogAction(DRADELIN.Base.UserLogs.UserEventTypes.UserAction, DRADELIN.Base.UserLogs.UserActionType.Create
                                , "Изменение платежа", result.BaseObject, "", currentUser.ID, currentUser.FIO,
                                result.GetPaymentParams(Environment.NewLine), "", "", t);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Clearing the flag keeps finally from raising the SMS event. Only the
                    // original message text is carried into the new exception.
                    mayAddCategory = false;
                    throw new Exception("При сохранении данных возникли ошибки, операция отменена. Оригинальный код ошибки: " + ex.Message);
                }
                finally
                {
                    // Raises the payment SMS event only after a successful save. The explicit
                    // throw in the else branch and any failure of the event call are both
                    // swallowed by the empty catch, so nothing here changes the outcome.
                    try
                    {
                        if (mayAddCategory && result != null)
                        {
                            // This is the current user's filial, not the filial the payment was
                            // saved to.
                            var filial = new Filial(currentUser?.GetUserFilial());

                            new DRADELIN.Base.Smses.Events.SmsesEventManager().RaiseUserPayEvent(currentUser.ID, currentUser.FIO ?? "",
                                                        filial?.ID ?? -1, result, 0, result != null ? false : true, t);
                        }
                        else
                        {
                            throw new Exception("При сохранении данных возникли ошибки, операция отменена.");
                        }
                    }
                    catch
                    {
                    }
                }

            },
            transaction);
            
            // Returns the saved payment, built or reloaded inside the transaction.
            return result;
        }

        /// <summary>
        /// Describes every field the save form posts, with its code, title, basic type and value
        /// type. The linked objects, pay direction and images use custom validators for
        /// deserialization or enum checks. The linked objects are optional here, and
        /// ComplexValidation can mark them required.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>
            {
                new FieldValidResult { FieldCode = "ddlFilials",  FieldTitle = "Филиал", FieldType = FieldType.String, ValidationValueType = ValidationValueType.Int},
                new FieldValidResult { FieldCode = "ddlCompanies",  FieldTitle = "Компания", FieldType = FieldType.String, ValidationValueType = ValidationValueType.Int},
                new FieldValidResult { FieldCode = "pnlLinkedObjectsPayment_PrimaryObject",  FieldTitle = "Связный объект 1", FieldType = FieldType.Object, ValidationValueType = ValidationValueType.Custom, Validator = DtoUtils.ValidateDeserializeObject<BaseObjectDto>, IsRequired = false},
                new FieldValidResult { FieldCode = "pnlLinkedObjectsPayment_SecondaryObject",  FieldTitle = "Связный объект 2", FieldType = FieldType.Object, ValidationValueType = ValidationValueType.Custom, Validator = DtoUtils.ValidateDeserializeObject<BaseObjectDto>, IsRequired = false},
                new FieldValidResult { FieldCode = "clientId",  FieldTitle = "Связный клиент", FieldType = FieldType.String},
                new FieldValidResult { FieldCode = "ctrlCategory",  FieldTitle = "Категория", FieldType = FieldType.String, ValidationValueType = ValidationValueType.Long},
                new FieldValidResult { FieldCode = "ctrlSubCat",  FieldTitle = "Подкатегория", FieldType = FieldType.Object},
                new FieldValidResult { FieldCode = "txtDescription",  FieldTitle = "Основание", FieldType = FieldType.Object },
                new FieldValidResult { FieldCode = "txtAnnotation",  FieldTitle = "Комментарий", FieldType = FieldType.Object},
                new FieldValidResult { FieldCode = "txtSumm",  FieldTitle = "Сумма", FieldType = FieldType.String, ValidationValueType = ValidationValueType.Long},
                new FieldValidResult { FieldCode = "ddlPaySource",  FieldTitle = "Источник", FieldType = FieldType.String, ValidationValueType = ValidationValueType.Long},
                new FieldValidResult { FieldCode = "dateTimePay",  FieldTitle = "Учетная дата", FieldType = FieldType.DateTime},
                new FieldValidResult { FieldCode = "chbCreatePartnerSum",  FieldTitle = "Создать начисление для партнера", FieldType = FieldType.Boolean},
                new FieldValidResult { FieldCode = "txtPartnerPercent",  FieldTitle = "Процент начисление для партнера", FieldType = FieldType.String},
                new FieldValidResult { FieldCode = "ddlInvestors",  FieldTitle = "Инвестор", FieldType = FieldType.String},
                new FieldValidResult { FieldCode = "paymentRequestId",  FieldTitle = "id заявки", FieldType = FieldType.String},
                new FieldValidResult { FieldCode = "chbSaveCategoryToClient",  FieldTitle = "Сохранить выбранные категории для клиента по умолчанию", FieldType = FieldType.Boolean},
                new FieldValidResult { FieldCode = "chbCreatePayOrder",  FieldTitle = "Сформировать кассовый документ", FieldType = FieldType.Boolean},
                new FieldValidResult { FieldCode = "infoWorker",  FieldTitle = "Ответственный сотрудник", FieldType = FieldType.String},
                new FieldValidResult { FieldCode = "ddlPayDirection",  FieldTitle = "Направление движения", FieldType = FieldType.String, ValidationValueType = ValidationValueType.Custom, Validator = DtoUtils.ValidateEnum<MoneyDirection>},
                new FieldValidResult { FieldCode = "payImages",  FieldTitle = "Платежные документы", FieldType = FieldType.Object, ValidationValueType = ValidationValueType.Custom, Validator = DtoUtils.ValidateDeserializeObject<XImagesContainer>},
            };
        }

        /// <summary>
        /// Applies cross-field business rules to the field results. Each rule acts only on fields
        /// whose State is Success, so earlier per-field errors are kept. Reading by key throws
        /// KeyNotFoundException if any of these codes is missing, so the dictionary must hold the
        /// codes declared in GetFormFields.
        /// </summary>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            FieldValidResult ctrlCategory = fields["ctrlCategory"];
            FieldValidResult paymentType = fields["ddlPayDirection"];
            FieldValidResult description = fields["txtDescription"];
            FieldValidResult ddlInvestors = fields["ddlInvestors"];
            FieldValidResult clientId = fields["clientId"];
            FieldValidResult linkedObjectPrimary = fields["pnlLinkedObjectsPayment_PrimaryObject"];
            FieldValidResult linkedObjectSecondary = fields["pnlLinkedObjectsPayment_SecondaryObject"];
            FieldValidResult paymentRequestId = fields["paymentRequestId"];
            FieldValidResult sum = fields["txtSumm"];

            if (paymentType.State == FieldValidStates.Success)
            {
                // A direction value of 0 means none was selected.
                if (paymentType.IntValue == 0)
                {
                    paymentType.State = FieldValidStates.Error;
                    paymentType.ErrorCode = ValidErrorCodes.BusinessLogicError;
                    paymentType.ErrorDesription = "не указано направление движения";
                }
            }

            // True when either linked object deserializes to a contract. It is compared later
            // against categories that require a contract.
            bool isRequiredLinkedObjects = false;
            if (linkedObjectPrimary.State == FieldValidStates.Success
                || linkedObjectSecondary.State == FieldValidStates.Success)
            {
                var linkedObjectPrimary_ = linkedObjectPrimary.DeserializeValue<BaseObjectDto>();
                var linkedObjectSecondary_ = linkedObjectSecondary.DeserializeValue<BaseObjectDto>();

                if (linkedObjectPrimary_?.BaseObjectType == BaseObjectTypes.Contract || linkedObjectSecondary_?.BaseObjectType == BaseObjectTypes.Contract)
                {
                    isRequiredLinkedObjects = true;
                }
            }

            // Category rules run only when the category id parsed. An id not in the buffer marks
            // the category field as an error.
            if (ctrlCategory.State == FieldValidStates.Success)
            {
                // требует финкатегории
                var category = CategoriesFactory.GetCategoryByIdFromBuffer(ctrlCategory.LongValue.Value);
                if (category == null)
                {
                    ctrlCategory.State = FieldValidStates.Error;
                    ctrlCategory.ErrorCode = ValidErrorCodes.BusinessLogicError;
                    ctrlCategory.ErrorDesription = "не найдена финансовая категория";
                }
                else
                {
                    // Categories flagged NeedComment make the description mandatory.
                    if (category.NeedComment && string.IsNullOrEmpty(description.StringValue))
                    {
                        description.State = FieldValidStates.Error;
                        description.ErrorCode = ValidErrorCodes.BusinessLogicError;
                        description.ErrorDesription = "необходимо указать значение";
                    }

                    // The investor categories require a positive investor id. A null LongValue
                    // passes, because a lifted comparison with null yields false.
                    if (category.ItemID == PaysCategoryInvestorOborotMoney || category.ItemID == PaysCategoryInvestorPayPercent)
                    {
                        if (ddlInvestors.State == FieldValidStates.Success)
                        {
                            if (ddlInvestors.LongValue <= 0)
                            {
                                ddlInvestors.State = FieldValidStates.Error;
                                ddlInvestors.ErrorCode = ValidErrorCodes.BusinessLogicError;
                                ddlInvestors.ErrorDesription = "необходимо указать значение больше 0";
                            }
                        }
                    }
                    else if (PaymentsConfigHelper.UseImprestOnlyWithTotalSum == "1" && category.ItemID == PaysCategoryImprest)
                    {
                        if (clientId.State == FieldValidStates.Success)
                        {
                            if (clientId.LongValue <= 0)
                            {
                                clientId.State = FieldValidStates.Error;
                                clientId.ErrorCode = ValidErrorCodes.BusinessLogicError;
                                clientId.ErrorDesription = "необходимо указать значение больше 0. для произведения операции списания или пополнения подотчета";
                            }
                        }
                    }
                    // When the category needs a contract and neither linked object is one, both
                    // linked fields are marked as errors and required.
                    if (category.NecessarilyContract && isRequiredLinkedObjects == false)
                    {
                        linkedObjectPrimary.State = FieldValidStates.Error;
                        linkedObjectPrimary.ErrorCode = ValidErrorCodes.BusinessLogicError;
                        linkedObjectPrimary.ErrorDesription = "выбранная категория оплаты требует обязательной привязки к договору. выберите целевой договор и повторите операцию";
                        linkedObjectPrimary.IsRequired = true;

                        linkedObjectSecondary.State = FieldValidStates.Error;
                        linkedObjectSecondary.ErrorCode = ValidErrorCodes.BusinessLogicError;
                        linkedObjectSecondary.ErrorDesription = "выбранная категория оплаты требует обязательной привязки к договору. выберите целевой договор и повторите операцию";
                        linkedObjectSecondary.IsRequired = true;
                    }

                    // The client deposit category requires a positive client id.
                    if (category.ItemID == PaysCategoryClientsDeposit && clientId.State == FieldValidStates.Success)
                    {
                        if (clientId.LongValue <= 0)
                        {
                            clientId.State = FieldValidStates.Error;
                            clientId.ErrorCode = ValidErrorCodes.BusinessLogicError;
                            clientId.ErrorDesription = "Категория " + category.Title + " требует обязательной привязки клиента к платежу";
                        }
                    }
                }
            }

            // A linked request must have a negative ToPaymentSum and Out direction, and the sum
            // may not exceed its absolute value. For example, -500 allows a sum of 500 but rejects
            // 600. A non-negative value means the request needs no payment. Each error returns
            // immediately, and an unknown request throws instead of marking the field.
            if (paymentRequestId.State == FieldValidStates.Success)
            {
                if (paymentRequestId.LongValue > 0)
                {
                    PaymentRequest paymentRequest = new PaymentRequestItemsFactory().GetById(paymentRequestId.LongValue.Value);
                    if (paymentRequest != null)
                    {
                        if (paymentRequest.ToPaymentSum < 0)
                        {
                            if (paymentRequest.Direction != MoneyDirection.Out)
                            {
                                paymentRequestId.State = FieldValidStates.Error;
                                paymentRequestId.ErrorCode = ValidErrorCodes.BusinessLogicError;
                                paymentRequestId.ErrorDesription = "направление движения ДС не соответствует текущей операции";
                                return;
                            }

                            if (sum.State == FieldValidStates.Success)
                            {
                                double tmpValue = paymentRequest.ToPaymentSum * -1;
                                if (sum.DoubleValue > tmpValue)
                                {
                                    sum.State = FieldValidStates.Error;
                                    sum.ErrorCode = ValidErrorCodes.BusinessLogicError;
                                    sum.ErrorDesription = "указанная сумма первышает максимально допустимую для выполняемой операции";
                                    return;
                                }
                            }
                        }
                        else
                        {
                            paymentRequestId.State = FieldValidStates.Error;
                            paymentRequestId.ErrorCode = ValidErrorCodes.BusinessLogicError;
                            paymentRequestId.ErrorDesription = "текущая заявка на оплату не нуждается в оплате";
                            return;
                        }
                    }
                    else
                    {
                        throw new Exception("переданная заявка не найдена");
                    }
                }
            }
        }

        /// <summary>
        /// Builds print arguments for a cash document. It returns null unless a company is given,
        /// the source exists and creates cash-point documents, and createPayOrder is set. Direction
        /// In chooses template 995 with the title "incoming order", and Out chooses 996 with the
        /// title "outgoing order".
        /// </summary>
        static PrintArgs GetPayOrderArgs(User currentUser, Filial filial, Company company, FinCategory category, double summ, string comment,
            long sourceId, DateTime dateTimePay, bool createPayOrder, MoneyDirection payDirection, System.Data.IDbTransaction transaction)
        {
            PrintArgs result = null;

            if (company != null)
            {
                var source = SourcesManager.GetSourceByCode(sourceId);
                if (source != null && source.CreateCashPointDoucments)
                {
                    if (createPayOrder)
                    {
                        switch (payDirection)
                        {
                            //приходный ордер
                            case MoneyDirection.In:
                                result = new PrintArgs(995, "Приходный ордер", null);
                                break;

                            //расходный ордер
                            case MoneyDirection.Out:
                                result = new PrintArgs(996, "Расходный ордер", null);
                                break;
                        }

                        // For sources whose transfer type is neither Cash nor None, the document
                        // id is scaled by 100, so 995 becomes 99500.
                        if (source.AdditionalInfo.SourceType != MoneyTransferTypes.Cash && source.AdditionalInfo.SourceType != MoneyTransferTypes.None)
                        {
                            result.DocumentId = result.DocumentId * 100;
                        }

                        if (result != null)
                        {
                            result.FilialId = filial.ID;
                            result.FilialTitle = filial.Title;

                            result.CompanyName = company.CompanyName;
                            result.CompanyShortName = company.CompanyShortName;

                            result.StructTitle = company.StructTitle;
                            // If the company has no structure title, the filial's structure name
                            // is used instead.
                            if (string.IsNullOrEmpty(result.StructTitle))
                            {
                                //практически никогда не происходит потому что заполняем по умолчанию
                                result.StructTitle = filial.StructName;
                            }
                            result.CompanyOkpo = company.OKPO;
                            result.Director = company.DirectorFIO;
                            result.Accountant = company.BuxFIO;

                            result.CurrentUserId = currentUser.ID;
                            // Blocks on the task to get the cashier's name synchronously.
                            result.Kassir = currentUser.GetFio().Result;

                            // The next document number is the current one plus one, so 41 gives
                            // 42. A negative current number leaves DocumentNumber unset.
                            var docNum = new OperationItemsFactory().GetCurrentPayOrderNumber(company.ItemID, payDirection, source, transaction);
                            if (docNum >= 0)
                            {
                                result.DocumentNumber = docNum + 1;
                            }

                            result.Text1 = comment;
                            result.Date = dateTimePay;
                            // Math.Round uses banker's rounding by default, so 10.5 prints as 10
                            // and 11.5 as 12.
                            result.Summ = Convert.ToInt64(System.Math.Round(summ, 0));

                            // Account numbers for the document depend on both the category and the
                            // direction.
                            result.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(category.ItemID, payDirection);
                        }
                    }
                }
            }
            return result;
        }
    }
}
