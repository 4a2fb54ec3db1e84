/*
 * Moves money on a contract through four entry points: taking an advance, returning it, settling
 * charges against it, and returning it while paying for services. Each entry point checks the
 * caller and contract id, tags the input with its operation code and runs Validate, which sends
 * all four codes to AddPaymentOperation. Only then does it open one transaction, load the contract
 * and client, read the validated field values and post through AddPaymentOperation.Execute. Each
 * posted operation then goes to HellsCrutch to build payment documents, and ReturnPrepaiment is
 * shared by the two returning methods. GetValidationProcessors lists the same four codes as
 * Validate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Money;
using DRADELIN.Base.Money.Processor;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    ///     Апи для движения денег по договорам
    /// </summary>
    public class ContractMoneyApi
    {
        /// <summary>
        ///     Авансовый платеж \ поступление оплаты
        /// </summary>
        public VoidRequestParams PrepaymentIn(ValidateObjectInputParams parameters)
        {
            // The user check comes first because CurrentUser.ID and FIO are later written into
            // every posted operation and into the document step.
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // ObjectId is the contract id loaded inside the transaction; zero or negative ids are
            // rejected as a validation error before any field checks run.
            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0", null);

            // Проверка входных параметров
            parameters.OperationCode = "ContractMoneyApi.PrepaymentIn";
            // Validate returns a summary whose Results map field names to typed values; every
            // lookup further down reads from those results, not from the raw Vals.
            ValidationSummary validation = Validate(parameters);
            // The code is set just above, so the input is always checked under the PrepaymentIn
            // rules.
            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // Все операции внутри будем делать в транзакции, а то не угадаешь потом! может че пойти не так.
            TransactionHelper.InTransaction(t =>
            {
                // Получаем договор и контрагента
                BaseDogovor dogovor = new ContractItemsFactory().GetById(parameters.ObjectId, t) ?? throw new Exception("Ошибка выборки договора");
                // The client is resolved through the contract within the same transaction, and is
                // passed both to the payment and to the document step in HellsCrutch.
                ClientInfo client = dogovor.GetClient(t);

                // Берем атрибуты из словаря.
                double addPaymentSum = validation.Results["txtSumPrepaymentIn"].DoubleValue.Value;
                // The lookups here take .Value on each typed field, so they rely on validation
                // having filled that field; the key names differ per operation, e.g.
                // txtSumPrepaymentIn here and txtSumPrepaymentOut in PrepaymentOut.
                string comment = validation.Results["txtComment"].StringValue;
                // The source is found by the code chosen in ddlSourcePrepaymentIn; HellsCrutch
                // later checks this same object to decide whether the documents are marked
                // undelivered.
                SourceObject source = SourcesManager.GetSourceByCode(validation.Results["ddlSourcePrepaymentIn"].LongValue.Value);
                // The branch id comes from the CurrentFilial field of the input, not from the user
                // record.
                long filialId = validation.Results["CurrentFilial"].LongValue.Value;

                // Текущая дата
                DateTime currentDate = DateTime.Now;

                // Добавляем авансовый платеж
                string paymentText = "Предоплата по договору " + dogovor.BaseObjectName;

                // Не описанные поля считаем не обязательнами
                Operation resultOperation = AddPaymentOperation.Execute(parameters.CurrentUser.ID,
                    parameters.CurrentUser.FIO,
                    null,
                    filialId,
                    dogovor.CompanyId,
                    dogovor,
                    client,
                    paymentText,
                    comment,
                    source,
                    addPaymentSum,
                    currentDate,
                    null,
                    false,
                    -1,
                    null,
                    t,
                    out string error,
                    false);

                // The operation returned by Execute is handed on, so the payment documents are
                // created within the same transaction t as the payment.
                HellsCrutch(parameters.CurrentUser.ID, parameters.CurrentUser.FIO, resultOperation, client, dogovor, source, t);
            });

            // Success is signalled by an empty VoidRequestParams; every failure path above throws
            // instead.
            return new VoidRequestParams();
        }
        
        /// <summary>
        ///     Возврат предоплаты
        /// </summary>
        public VoidRequestParams PrepaymentOut(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0", null);

            // Проверка входных параметров
            parameters.OperationCode = "ContractMoneyApi.PrepaymentOut";
            ValidationSummary validation = Validate(parameters);
            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // Все операции внутри будем делать в транзакции, а то не угадаешь потом! может че пойти не так.
            TransactionHelper.InTransaction(t =>
            {
                // Получаем договор и контрагента
                BaseDogovor dogovor = new ContractItemsFactory().GetById(parameters.ObjectId, t) ?? throw new Exception("Ошибка выборки договора");
                ClientInfo client = dogovor.GetClient(t);

                // Берем атрибуты из словаря.
                double movePaymentSum = validation.Results["txtSumPrepaymentOut"].DoubleValue.Value;
                string comment = validation.Results["txtComment"].StringValue;
                SourceObject source = SourcesManager.GetSourceByCode(validation.Results["ddlSourcePrepaymentOut"].LongValue.Value);
                long filialId = validation.Results["CurrentFilial"].LongValue.Value;
                // _currentPrepaymentSum is the advance balance before this return;
                // ReturnPrepaiment records it as BeforeSum of the prepayment inner source.
                double currentPrepaymentSum = validation.Results["_currentPrepaymentSum"].DoubleValue.Value;

                // Текущая дата
                DateTime currentDate = DateTime.Now;

                // Делаем возврат
                ReturnPrepaiment(parameters.CurrentUser.ID, parameters.CurrentUser.FIO, filialId, dogovor, client, source, movePaymentSum, comment, currentPrepaymentSum, t);
            });

            return new VoidRequestParams();
        }

        /// <summary>
        ///     Зачет аванса
        /// </summary>
        public VoidRequestParams AddPay(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0", null);

            // Проверка входных параметров
            parameters.OperationCode = "ContractMoneyApi.AddPay";
            ValidationSummary validation = Validate(parameters);
            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // Все операции внутри будем делать в транзакции, а то не угадаешь потом! может че пойти не так.
            TransactionHelper.InTransaction(t =>
            {
                // Получаем договор и контрагента
                BaseDogovor dogovor = new ContractItemsFactory().GetById(parameters.ObjectId, t) ?? throw new Exception("Ошибка выборки договора");
                ClientInfo client = dogovor.GetClient(t);

                // Берем атрибуты из словаря.
                double addPaymentSum = validation.Results["txtSumAddPay"].DoubleValue.Value;
                string comment = validation.Results["txtComment"].StringValue;
                SourceObject source = SourcesManager.GetSourceByCode(validation.Results["ddlSourceAddPay"].LongValue.Value);
                long filialId = validation.Results["CurrentFilial"].LongValue.Value;
                // currentPrepaymentSum is the advance balance that the prepayment inner source
                // below starts from.
                double currentPrepaymentSum = validation.Results["_currentPrepaymentSum"].DoubleValue.Value;

                // Текущая дата
                DateTime currentDate = DateTime.Now;

                // Добавляем выплату о зачетуа аванса
                string paymentText = "Оплата услуг " + dogovor.BaseObjectName;

                // Выбираем инфу о начислениях, по которым будем делать оплату.
                ContractMoneyInfo contractMoneyInfo = dogovor.GetMoneyInfo(t);

                // Вычисляем сумму, которую хотим потратить на начисления. = Начисления - введенная сумма.
                double resultSum = contractMoneyInfo.CalculationsToPayment.CalculationsSum() - addPaymentSum;

                // Описание источников
                List<InnerSumInfo> innerSources = new List<InnerSumInfo>()
                {
                    new InnerSumInfo()
                    {
                        // The flow is the negated remainder of the charges over the entered sum:
                        // with charges of 1000 and an entered 300, resultSum is 700 and FlowSum is
                        // -700 against the balance in BeforeSum; if the entered sum exceeded the
                        // charges, FlowSum would come out positive.
                        BeforeSum = currentPrepaymentSum,
                        FlowSum = -1 * resultSum,
                        Enabled = true,
                        SourceType = InnerSourceTypes.ContractPrepayment,
                        IsLast = true
                    }
                };

                // Делаем пополнение. via Спасибо фууу.
                Operation resultOperation = AddPaymentOperation.Execute(parameters.CurrentUser.ID, parameters.CurrentUser.FIO,
                    contractMoneyInfo.CalculationsToPayment.Select(x => x.Id).ToList(), filialId, dogovor.CompanyId,
                    dogovor, client, paymentText, comment, source, addPaymentSum, currentDate, innerSources, false,
                    -1, null, t, out string error, false);

                // The ids of CalculationsToPayment are passed to Execute above, so this payment is
                // tied to those charges; its documents use the same source that funded it.
                HellsCrutch(parameters.CurrentUser.ID, parameters.CurrentUser.FIO, resultOperation, client, dogovor, source, t);
            });

            return new VoidRequestParams();
        }

        /// <summary>
        ///     Возврат аванса и оплата услуг
        /// </summary>
        public VoidRequestParams ReturnAndPay(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0", null);

            // Проверка входных параметров
            parameters.OperationCode = "ContractMoneyApi.ReturnAndPay";
            ValidationSummary validation = Validate(parameters);
            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // Все операции внутри будем делать в транзакции, а то не угадаешь потом! может че пойти не так.
            TransactionHelper.InTransaction(t =>
            {
                // Получаем договор и контрагента
                BaseDogovor dogovor = new ContractItemsFactory().GetById(parameters.ObjectId, t) ?? throw new Exception("Ошибка выборки договора");
                ClientInfo client = dogovor.GetClient(t);

                // Берем атрибуты из словаря.
                string comment = validation.Results["txtComment"].StringValue;
                long filialId = validation.Results["CurrentFilial"].LongValue.Value;
                // Unlike the other methods, this one reads two sums with two sources, one for the
                // return and one for the service payment.
                double currentPrepaymentSum = validation.Results["_currentPrepaymentSum"].DoubleValue.Value;

                // Оплата услуг и возврат аванса.
                double returnPaymentSum = validation.Results["txtSumCrossPayPrepayment"].DoubleValue.Value;
                SourceObject returnPaymentSource = SourcesManager.GetSourceByCode(validation.Results["ddlSourceCrossPayPrepayment"].LongValue.Value);
                double addPaymentSum = validation.Results["txtSumCrossPayServices"].DoubleValue.Value;
                SourceObject addPaymentSource = SourcesManager.GetSourceByCode(validation.Results["ddlSourceCrossPayServices"].LongValue.Value);

                // Делаем возврат
                ReturnPrepaiment(parameters.CurrentUser.ID, parameters.CurrentUser.FIO, filialId, dogovor, client, returnPaymentSource, returnPaymentSum, comment, currentPrepaymentSum, t);

                // Текущая дата
                DateTime currentDate = DateTime.Now;

                // Добавляем выплату
                string paymentText = "Оплата услуг по договору " + dogovor.BaseObjectName;

                // Выбираем инфу о начислениях, по которым будем делать оплату.
                ContractMoneyInfo contractMoneyInfo = dogovor.GetMoneyInfo(t);

                // The service payment is posted after the return, using charges fetched after the
                // return step, and both share transaction t; innerSources is null here, so unlike
                // AddPay no prepayment inner source is given.
                Operation resultOperation = AddPaymentOperation.Execute(parameters.CurrentUser.ID, parameters.CurrentUser.FIO,
                    contractMoneyInfo.CalculationsToPayment.Select(x => x.Id).ToList(),
                    filialId, dogovor.CompanyId,
                    dogovor, client, paymentText, comment, addPaymentSource, addPaymentSum, currentDate,
                    null, false, -1, null, t, out string error, false);

                // This call covers only the service payment with addPaymentSource; the return
                // already made its own call inside ReturnPrepaiment.
                HellsCrutch(parameters.CurrentUser.ID, parameters.CurrentUser.FIO, resultOperation, client, dogovor, addPaymentSource, t);
            });

            return new VoidRequestParams();
        }

        /// <summary>
        ///     Возврат предоплаты.
        /// </summary>
        private void ReturnPrepaiment(long userId, string userFio, long filialId, BaseDogovor contract,
            ClientInfo client, SourceObject source, double sum, string comment, double currentSum, [NotNull] IDbTransaction transaction)
        {
            // Posting and document creation must both share the caller's transaction, so a null
            // one is refused up front.
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));

            // The return takes its own timestamp, separate from the date a caller such as
            // ReturnAndPay uses for a following payment.
            DateTime currentDate = DateTime.Now;

            // Не описанные поля считаем не обязательнами
            Operation resultOperation = AddPaymentOperation.Execute(userId,
                userFio,
                null,
                filialId,
                contract.CompanyId,
                contract,
                client,
                "Возврат предоплаты " + contract.BaseObjectName,
                comment,
                source,
                (-1) * sum,
                currentDate,
                new List<InnerSumInfo>()
                {
                    new InnerSumInfo
                    {
                        // The sum is negated in both places: a return of 500 is posted as an
                        // amount of -500 and as a -500 flow from the prepayment balance given in
                        // BeforeSum.
                        BeforeSum = currentSum,
                        FlowSum = -1 * sum,
                        Enabled = true,
                        SourceType = InnerSourceTypes.ContractPrepayment,
                        IsLast = true
                    }
                },
                false,
                -1,
                null,
                transaction,
                out string error, false);
            
            // Each return produces its own documents, using the source chosen for the return.
            HellsCrutch(userId, userFio, resultOperation, client, contract, source, transaction);
        }

        /// <summary>
        ///     Костыль для того, чтобы совершить возврат денег.
        ///     Костыль дожен убиваться при новой реализации денежных документов.
        /// </summary>
        private void HellsCrutch(long userId, string userFio, Operation resultOperation, ClientInfo client,
            BaseDogovor contract, SourceObject source, [NotNull] IDbTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));

            // A missing source, or one whose Code equals SourcesManager.InnerSourceCode, sets
            // undelivered to true; any other source gives false.
            bool undelivered = source == null || source?.Code == SourcesManager.InnerSourceCode;
            // The strategy is read from the shared StrategyHelper.Instance at call time, so
            // whatever is registered there decides how the documents are created.
            StrategyHelper.Instance.CreatePaymentDocumentsStrategy.Invoke(userId, userFio, resultOperation, client, contract, undelivered,
                false, transaction);
        }

        /// <summary>
        ///     Валидация входныйх параметров
        /// </summary>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // Vals holds the raw field values; without them there is nothing to validate.
            if (parameters.Vals == null)
                throw new ArgumentNullException(nameof(parameters.Vals), "Входные значения полей не заданы");
            
            // Only the four ContractMoneyApi codes are accepted, and each one uses the same
            // AddPaymentOperation validator, which receives the code as well as the values.
            switch (parameters.OperationCode)
            {
                case "ContractMoneyApi.PrepaymentIn":
                case "ContractMoneyApi.PrepaymentOut":
                case "ContractMoneyApi.AddPay":
                case "ContractMoneyApi.ReturnAndPay":
                    return new AddPaymentOperation().Validate(parameters.OperationCode, parameters.Vals);

                default:
                    throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
            }
        }

        /// <summary>
        ///     Получить процессоры, доступные для вызова
        /// </summary>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            // Each entry repeats the code twice and names AddPaymentOperation; this list and the
            // switch in Validate cover the same four codes and have to change together.
            return new List<Tuple<string, string, Type>>
            {
                new Tuple<string, string, Type>("ContractMoneyApi.PrepaymentIn", "ContractMoneyApi.PrepaymentIn", typeof(AddPaymentOperation)),
                new Tuple<string, string, Type>("ContractMoneyApi.PrepaymentOut", "ContractMoneyApi.PrepaymentOut", typeof(AddPaymentOperation)),
                new Tuple<string, string, Type>("ContractMoneyApi.AddPay", "ContractMoneyApi.AddPay", typeof(AddPaymentOperation)),
                new Tuple<string, string, Type>("ContractMoneyApi.ReturnAndPay", "ContractMoneyApi.ReturnAndPay", typeof(AddPaymentOperation))
            };
        }
    }
}
