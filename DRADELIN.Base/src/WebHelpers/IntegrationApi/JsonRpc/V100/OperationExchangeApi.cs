/*
 * Handles operational shift commands from the JSON-RPC layer: toggling a shift between closed and
 * open, reopening it, and re-running its recalculation chain. Each command checks the user and a
 * positive shift id. It then does all factory work inside one TransactionHelper.InTransaction
 * callback and passes the supplied transaction to the factory calls. Ids produced inside the
 * callback are written to a captured local that starts at -1, so the returned SimpleOutputDto
 * carries -1 whenever the factory gives back no item.
 */
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using System;
using System.Collections.Generic;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова модуля смен в формате JSON-PRC
    /// </summary>
    public class OperationExchangeApi
    {
        /// <summary>
        /// Закрывает смену или открывает новую на основании ID входных параметров
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>SimpleOutputDto</returns>
        public static SimpleOutputDto CloseOrOpen(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код операционной смены должен быть > 0");

            // This local is captured by the lambda below and stays -1 if the callback produces no
            // item.
            var exchangeItemId = -1L;
            TransactionHelper.InTransaction(t =>
            {
                var operationsExchangeFactory = new OperationsExchangeItemsFactory();
                // A missing shift aborts the callback with an exception before any state changes.
                var currentExchange = operationsExchangeFactory.GetById(parameters.ObjectId, null) ?? throw new Exception("элемент операционной смены не найден");

                OperationsExchangeItem newExchangeItem;
                // Any state other than Closed closes the current shift. Only a Closed shift causes
                // a new one to open for the same filial and exchange type, stamped with the
                // current local time and the user's id and name.
                if (currentExchange.ItemState != DRADELIN.Base.OperationsExchange.OperationsExchangeStates.Closed)
                    newExchangeItem = operationsExchangeFactory.CloseExchange(currentExchange.Id, DateTime.Now, parameters.CurrentUser.ID, parameters.CurrentUser.FIO, "", t);
                else
                    newExchangeItem = operationsExchangeFactory.OpenExchange(currentExchange.FilialId, DateTime.Now, currentExchange.ExchangeType, parameters.CurrentUser.ID, parameters.CurrentUser.FIO, "", false, t);

                // The returned id comes from whatever item the factory returned for the close or
                // open call, and a null item leaves -1.
                exchangeItemId = newExchangeItem?.Id ?? -1;
            });

            return new SimpleOutputDto { LongParamValue = exchangeItemId };
        }

        /// <summary>
        /// Переоткрывает смену по ID входных параметров
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>SimpleOutputDto</returns>
        public static SimpleOutputDto Reopen(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код операционной смены должен быть > 0");

            var exchangeItemId = -1L;
            TransactionHelper.InTransaction(t =>
            {
                var operationsExchangeFactory = new OperationsExchangeItemsFactory();
                // Reopening is left entirely to the factory, which gets the shift id, the user's
                // id and name, and the transaction; a null result gives -1.
                var newExchangeItem = operationsExchangeFactory.ReopenExchange(parameters.ObjectId, parameters.CurrentUser.ID, parameters.CurrentUser.FIO, "", t);
                exchangeItemId = newExchangeItem?.Id ?? -1;
            });

            return new SimpleOutputDto { LongParamValue = exchangeItemId };
        }

        /// <summary>
        /// Проводит перепроведение пересчётов по смене по ID входных параметров
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>VoidRequestParams</returns>
        public static VoidRequestParams Recalculate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код операционной смены должен быть > 0");


            TransactionHelper.InTransaction(t =>
            {
                var operationsExchangeFactory = new OperationsExchangeItemsFactory();
                var item = operationsExchangeFactory.GetById(parameters.ObjectId, t) ?? throw new Exception("элемент операционной смены не найден");

                // Only a shift flagged NeedRecalcOperationsExchange may start the chain; otherwise
                // the call throws before anything is recalculated.
                if (!item.NeedRecalcOperationsExchange)
                    throw new Exception("смена не нуждается в перепроведении");

                // The walk starts from the shift before the target, so the first recalculation
                // receives its predecessor.
                var previousItem = operationsExchangeFactory.GetPreviousOperationsExchange(item, t);
                // Each pass recalculates the current shift against the one before it and then
                // moves forward, so later shifts build on fresh results. With shifts A, B and C
                // and target B, B is recalculated against A, then C against B, and the loop stops
                // when no shift follows C.
                do
                {
                    item.RecalcExchange(previousItem, t);
                    previousItem = item;
                    item = operationsExchangeFactory.GetNextOperationsExchange(previousItem, t);
                } while (item != null);
            });

            return new VoidRequestParams();
        }

        /// <summary>
        /// Возвращает идентификаторы для получения формы ввода валидации
        /// </summary>
        /// <returns>List of string</returns>
        public static List<string> GetVoidValidationProcessors() =>
            new List<string>
            {
                "OperationExchange.CloseOrOpen",
                "OperationExchange.Reopen",
                "OperationExchange.Recalculate"
            };
    }
}
