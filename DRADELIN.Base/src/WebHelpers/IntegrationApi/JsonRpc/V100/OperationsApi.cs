/*
 * Exposes JSON-RPC endpoints that cancel an operation or perform one. CancelOperation does all its
 * work in one transaction. It loads the operation and reads its payments or calculations before
 * cancelling, so the audit log can list the amounts. It then syncs the contracts the operation
 * touched into the global contracts cache. PerformOperation checks the user's lock and forces the
 * operation code. It runs Validate, which dispatches on that code to the processor's validator,
 * then hands the validation results and the converted money holders to the processor's Execute.
 * The static lists tie validator codes to processor types and name codes whose validators return
 * only errors.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using DRADELIN.Base.Calculations;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Locking;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Payments;
    using DRADELIN.Base.Strategy;
    using DRADELIN.Base.UserLogs;
    using DRADELIN.Base.Users.Dto;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Operations;
    using DRADELIN.Validator.Validation;

    using Environment = System.Environment;

    /// <summary>
    /// Класс проведения операций
    /// </summary>
    public class OperationsApi
    {
        /// <summary>
        /// Отмена операции
        /// </summary>
        /// <param name="parameters">Входные данные</param>
        public static VoidRequestParams CancelOperation(ValidateObjectInputParams parameters)
        {
            // Both input checks run before any transaction is opened, so a missing user or a
            // non-positive id never reaches storage.
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код операции должен быть > 0", null);
            }

            // The operation lookup, the cancellation, the log entry and the contract lookups all
            // share the transaction t. An exception thrown inside the lambda, such as the one for
            // a missing operation, leaves InTransaction.
            TransactionHelper.InTransaction((t) =>
            {
                Operation updatItem = new OperationItemsFactory().GetById(parameters.ObjectId, t);
                if (updatItem == null)
                {
                    throw new Exception("Ошибка получения операции");
                }

                // These are read before CancelOperation runs so the log can still show the
                // amounts. A payment operation fills only payTasks and any other operation fills
                // only cancelCalculations; the other list stays null.
                List<PayTask> payTasks = updatItem.IsPaymentOperation ? updatItem.GetPayments(t) : null;
                List<CalculationInfo> cancelCalculations = updatItem.IsPaymentOperation ? null : updatItem.GetCalculations(t);

                updatItem.CancelOperation(t, false, false);

                // Each tuple pairs an amount with its money description. Payments use Sum and
                // calculations use DirectionSum. For example, two payments of 100 and 50 give two
                // tuples, which GetOperationParams renders with newline separators.
                List<Tuple<double, string>> tupleList = new List<Tuple<double, string>>();
                if (payTasks != null)
                {
                    tupleList.AddRange(payTasks.Select(pay => new Tuple<double, string>(pay.Sum, pay.MoneyDescription)));
                }

                if (cancelCalculations != null)
                {
                    tupleList.AddRange(cancelCalculations.Select(calc => new Tuple<double, string>(calc.DirectionSum, calc.MoneyDescription)));
                }

                // The cancellation is logged as a Delete user action, with the current user's ID
                // and FIO and the rendered operation parameters.
                UserLogManager.Instance.AddLogAction(
                    UserEventTypes.UserAction,
                    UserActionType.Delete,
                    "Отмена операции",
                    updatItem,
                    string.Empty,
                    parameters.CurrentUser.ID,
                    parameters.CurrentUser.FIO,
                    updatItem.GetOperationParams(Environment.NewLine, tupleList),
                    string.Empty,
                    string.Empty,
                    t);

                //синхронизация при каскадном пересчете
                if (updatItem.DogovorIdBegin > 0)
                {
                    BaseDogovor dogovor = new ContractItemsFactory().GetById(updatItem.DogovorIdBegin, t);
                    StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(dogovor);
                }

                // The end contract is synced only when it is set and differs from the begin
                // contract. An operation whose begin and end ids are both 7 syncs contract 7 once.
                if (updatItem.DogovorIdEnd > 0 && updatItem.DogovorIdBegin != updatItem.DogovorIdEnd)
                {
                    BaseDogovor dogovor = new ContractItemsFactory().GetById(updatItem.DogovorIdEnd, t);
                    StrategyHelper.Instance.SyncItemToGlobalContractsCache.Invoke(dogovor);
                }
            });

            return new VoidRequestParams();
        }

        /// <summary>
        /// Проведение операции
        /// </summary>
        /// <param name="parameters">Входные данные</param>
        public VoidRequestParams PerformOperation(PerformOperationInputDto parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код операции должен быть > 0", null);
            }

            // The lock is checked for the current user on this operation id before any validation
            // or execution starts.
            LockManager.Instance.CheckLock(
                parameters.CurrentUser.ID,
                BaseObjectTypes.Operation,
                parameters.ObjectId);

            // валидация
            parameters.OperationCode = "Operation.PerformOperation";
            // OperationCode is overwritten just above, so Validate always takes its
            // "Operation.PerformOperation" branch, whatever code the client sent.
            ValidationSummary validationRes = this.Validate(parameters);

            // A failed validation is reported only as a generic exception. The per-field results
            // in validationRes are not returned to the caller.
            if (!validationRes.TotalOk)
            {
                throw new Exception("Объект не прошёл валидацию");
            }

            // Both the previous and the new money objects are converted from their simple DTOs and
            // passed to Execute as separate lists.
            List<MoneyHolder> prevMoneyObjs = parameters.PrevMoneyObjects.Select(x => MoneyHolder.FromSimpleDto(x)).ToList();
            List<MoneyHolder> moneyObjs = parameters.MoneyObjects.Select(x => MoneyHolder.FromSimpleDto(x)).ToList();
            UserProfileDto userHlam = DRADELIN.Base.Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            // The validation results are handed to Execute together with the user profile loaded
            // just above; the last argument is passed as null.
            DRADELIN.Base.Operations.Processor.PerformOperation.Execute(parameters.ObjectId, parameters.CurrentUser, userHlam, prevMoneyObjs, moneyObjs, validationRes.Results, null);
            return new VoidRequestParams();
        }

        /// <summary>
        /// Валидация входных параметров
        /// </summary>
        /// <param name="parameters">Параметры валидации</param>
        /// <returns>Результат проверки входных параметров</returns>
        /// <exception cref="UnauthorizedAccessException">Пользователь не авторизован</exception>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            // PerformOperation calls this after setting OperationCode, and it can also be called
            // directly. The user check comes first, then the check that field values were
            // supplied.
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            if (parameters.Vals == null)
            {
                throw new ArgumentNullException("Vals", "Входные значения полей не заданы");
            }

            // Only one code has a case here. Any other code, null included, falls through to the
            // NotImplementedException below.
            switch (parameters.OperationCode)
            {
                case "Operation.PerformOperation":
                    return new DRADELIN.Base.Operations.Processor.PerformOperation().Validate(parameters.OperationCode, parameters.Vals);
            }

            throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
        }

        /// <summary>
        /// Возвращает ссылки на обработчики-валидаторы
        /// </summary>
        /// <returns>Ссылки на обработчики-валидаторы</returns>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            // Each tuple holds two code strings and the processor type that validates them. Only
            // the perform-operation processor is registered.
            return new List<Tuple<string, string, Type>>()
            {
                Tuple.Create("Operation.PerformOperation", "Operation.PerformOperation", typeof(DRADELIN.Base.Operations.Processor.PerformOperation))
            };
        }

        /// <summary>
        /// Возвращает ссылки на обработчики-валидаторы, что не возвращают другие значения кроме ошибок
        /// </summary>
        /// <returns>Ссылки на обработчики-валидаторы</returns>
        public static List<string> GetVoidValidationProcessors()
        {
            // Lists the cancellation code as one whose validator yields only errors and no other
            // values.
            return new List<string>()
            {
                "Operation.CancelOperation"
            };
        }
    }
}
