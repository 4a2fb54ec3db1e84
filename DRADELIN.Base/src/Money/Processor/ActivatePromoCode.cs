using System;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Events;
using DRADELIN.Base.Money.PromoCode;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.Money.Processor
{
    /// <summary>
    /// Активация промокода
    /// </summary>
    public class ActivatePromoCode
    {
        /// <summary>
        /// Активация промокода
        /// </summary>
        /// <param name="managerId">Id менеджера</param>
        /// <param name="managerFio">ФИО менеджера</param>
        /// <param name="promoCode">Проицводимый код</param>
        /// <param name="clientId">Id клиента, к которому применяется промокод</param>
        /// <param name="filialId">Id филиала, к которому будет отнесена эмитированная транзакция (в случае эмиссии бонусов)</param>
        /// <param name="companyId">Id компании, к которой будет отнесена эмитированная транзакция (в случае эмиссии бонусов)</param>
        /// <param name="transaction">Используемая транзакция</param>
        /// <param name="promoError">Сообщение об ошибке активации промокода</param>
        public static void Execute(long managerId, string managerFio, string promoCode, long clientId, long filialId, long companyId, out string promoError, IDbTransaction transaction = null)
        {
            // The out parameter is set first so every early return leaves it empty or holding a
            // message; an empty value means success.
            promoError = "";

            // Проверяем, имеется ли промокод с таким кодом
            var promo = new PromoCodeItemFactory().GetByCode(promoCode);

            // Если не нашли промокод
            if (promo == null)
            {
                promoError = "Промокод введен некорректно";
                return;
            }

            // Если у промокода другой тип объекта
            if (promo.Target != (long)BaseObjectTypes.Client)
            {
                promoError = "Промокод не подходит для применения к клиенту";
                return;
            }

            var description = "Активация промокода " + promoCode;

            // Validation messages raised inside the transaction lambda cannot assign the out
            // parameter directly, so they go through this local and are copied out after the
            // transaction.
            var innerPromoError = "";

            // A message set inside the lambda only returns from the lambda, not from Execute; the
            // transaction still completes, but the client is never updated on that path because
            // SimpleUpdate is skipped.
            TransactionHelper.InTransaction(t =>
            {
                var fac = new ClientItemsFactory();
                // The client is re-read inside the transaction so the discount and promo history
                // are changed on the copy that gets saved.
                var client = fac.GetById(clientId, t) ?? throw new Exception("Ошибка получения клиента");

                // Если промокод уже был активирован
                if (client.PromocodeWasApplied(promoCode))
                {
                    innerPromoError = "Промокод уже был активирован";
                    return;
                }

                // Получаем дату, когда данный промокод был предложен клиенту
                var promoDate = client.GetPromoCodeProposeDate(promoCode);

                // Если промокод уже просрочен
                if (!promo.IsActive(promoDate))
                {
                    innerPromoError = "У промокода истёк срок действия";
                    return;
                }

                switch (promo.PromoCodeType)
                {
                        // Скидка
                    case PromoCodeType.DiscountPlus:
                        // The addition happens before the limit check; with 95 plus 10 the
                        // in-memory discount becomes 105, the method returns, and the object is
                        // discarded without SimpleUpdate.
                        client.Discount += promo.Value;

                        if (client.Discount > 100)
                        {
                            innerPromoError = "Суммарная скидка получилась больше 100%\nАктивация промокода отменена";
                            return;
                        }

                        break;

                    case PromoCodeType.DiscountSet:
                        // Сравниваем скидки клиента и предложенную скидку
                        if (client.Discount <= promo.Value)
                        {
                            // Если клиент получает скидку по промокоду, который больше текущей скидки, то используем его

                            client.Discount = promo.Value;
                        }
                        else
                        {
                            // Если скидка по текущему промокоду меньше, то выводим сообщение

                            innerPromoError = $"Промокод даёт скидку {promo.Value}%, а у клиента текущая скидка {client.Discount}%.\n" +
                                              "Активация промокода отменена";
                            return;
                        }

                        break;
                        // Бонусы
                    case PromoCodeType.ClientBonus:
                        // These ids only matter for the bonus emission, so they are checked only
                        // in this branch and throw instead of returning a message.
                        if (filialId <= 0)
                            throw new Exception("код филиала должен быть > 0");
                        if (companyId <= 0)
                            throw new Exception("код компании должен быть > 0");

                        BonusEmission.Execute(managerId, managerFio, MoneyDirection.In, promo.Value, OBBELOR.Libs.DateTime2.MinSystemDate, description,
                            "Эмиссия бонусов по промокоду: " + promoCode, "Зачисление бонусов по промокоду: " + promoCode,
                            clientId, filialId, companyId, t);

                        break;

                    default:
                        throw new Exception($"Неизвестный тип промокода: {promo.PromoCodeType}");
                }

                // History is updated after the type-specific change so a failed or rejected branch
                // never marks the code as used.
                client.PromocodeUpdateHistory(promoCode, false);
                fac.SimpleUpdate(client, t);
            }, transaction);

            promoError = innerPromoError;

            // Event logging runs only after a successful activation, outside the transaction, so a
            // logging failure cannot roll back the activation.
            if (!string.IsNullOrEmpty(promoError))
                return;

            //Записываем событие в историю действий
            ExceptionsEater.TryCallDefault(() =>
            {
                Exception exception;
                if (EventsFactory.AddEvent(0, DRADELIN.Base.Common.BaseObjects.BaseObjectTypes.Client, 
                        clientId,
                        EventSlaveObjectType.Comment, "", managerId, managerFio, "", description, DateTime.Now, out exception) == null)
                    throw new Exception(exception == null
                        ? "при добавлении сообщения произошла неизвестная ошибка"
                        : "при добавлении сообщения произошли ошибки: " + exception.Message);
            }, out var messageError);

            // Если событие записать не удалось, заносим в лог действие пользователя
            if (messageError != null)
            {
                // When the event could not be written, the call arguments are kept in the user log
                // so the activation can still be traced.
                var logParams = new Dictionary<string, object>
                {
                    ["managerId"] = managerId,
                    ["managerFio"] = managerFio,
                    ["promoCode"] = promoCode,
                    ["clientId"] = clientId,
                    ["filialId"] = filialId,
                    ["companyId"] = companyId
                };

                UserLogManager.Instance.AddLogActionSafe(UserEventTypes.Error,
                    UserActionType.None,
                    "ActivatePromoCode.Execute",
                    null,
                    "",
                    managerId,
                    managerFio,
                    logParams.Serialize(Base.Config.JsonDateFormatSettings),
                    "",
                    messageError.StackTrace,
                    out _);
            }
        }
    }
}
