using System.Collections.Generic;

namespace DRADELIN.Services.PaymentServices.TinkoffE2C
{
    /// <summary>
    /// Every call also returns the raw request, the raw response and debug text through out
    /// parameters, which are assigned even when the result is not used.
    /// </summary>
    public interface ITinkoffE2CService
    {
        AddCardResultRespone AddCard(ClientInfo clientInfo, out string originalRequest, out string originalResponse, out string debugInfo);

        string AddCustomer(ClientInfo clientInfo, out string originalRequest, out string originalResponse, out string debugInfo);

        List<CardInfo> GetCardList(ClientInfo clientInfo, out string originalRequest, out string originalResponse, out string debugInfo);

        /// <summary>
        /// The amount is an int in kopecks, so 150.25 roubles is passed as 15025.
        /// </summary>
        PaymentResultRespone ProcessPayment(ClientInfo clientInfo, string orderId, string cardId, int amounInKop, out string originalRequest, out string originalResponse, out string debugInfo);
    }

    /// <summary>
    /// Состояние операции
    /// </summary>
    public enum PaymentStatuses
    {
        /// <summary>
        /// Заказ создан
        /// </summary>
        NEW,

        /// <summary>
        /// Производится проверка 3-D Secure для заказанной транзакции
        /// </summary>
        CHECKING,

        /// <summary>
        /// Проверка="3-D Secure" для транзакции пройдена успешно
        /// </summary>
        CHECKED,

        /// <summary>
        /// Производится подтверждение суммы холдирования (получен AUTHORIZED)
        /// </summary>
        COMPLETING,

        /// <summary>
        /// Холдирование суммы подтверждено (Complete)
        /// </summary>
        COMPLETED,

        /// <summary>
        /// Списание денежных средств закончилось неудачно
        /// </summary>
        REJECTED,

        /// <summary>
        /// Обработка запроса авторизации
        /// </summary>
        PROCESSING,

        /// <summary>
        /// Производится отмена заказанной транзакции
        /// </summary>
        CANCELED,

        /// <summary>
        /// Производится проверка 3-D Secure для заказанной транзакции
        /// </summary>
        PREAUTHORIZING,

        /// <summary>
        /// Загружена форма ввода данных карты
        /// </summary>
        FORMSHOWED,

        /// <summary>
        /// Производится авторизация суммы заказа на карте Покупателя
        /// </summary>
        AUTHORIZING,

        /// <summary>
        /// Проверка 3-D Secure для транзакции получена
        /// </summary>
        CHECKING_3DS,

        /// <summary>
        /// Проверка 3-D Secure для транзакции успешно пройдена
        /// </summary>
        CHECKED_3DS,

        /// <summary>
        /// Ошибка авторизации
        /// </summary>
        AUTH_FAIL,

        /// <summary>
        /// Заказанная сумма успешно холдирована на карте Покупателя
        /// </summary>
        AUTHORIZED,

        /// <summary>
        /// Производится возврат холдирования суммы
        /// </summary>
        REVERSING,

        /// <summary>
        /// Холдирование суммы отменено
        /// </summary>
        REVERSED,

        /// <summary>
        /// Производится подтверждение заказанной суммы (финансовая операция)
        /// </summary>
        CONFIRMING,

        /// <summary>
        /// Заказанная сумма подтверждена успешно (получен CONFIRMED)
        /// </summary>
        CONFIRMED,

        /// <summary>
        /// Производится возврат заказанной суммы (финансовая операция)
        /// </summary>
        REFUNDING,

        /// <summary>
        /// Частичный возврат заказанной суммы прошел успешно (получен REFUNDED)
        /// </summary>
        PARTIAL_REFUNDED,

        /// <summary>
        /// Возврат заказанной суммы прошел успешно
        /// </summary>
        REFUNDED,

        /// <summary>
        /// Неизвестный статус
        /// </summary>
        UNKNOWN = 100
    }
}
