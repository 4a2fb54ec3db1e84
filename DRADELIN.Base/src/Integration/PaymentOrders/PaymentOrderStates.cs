namespace DRADELIN.Base.Integration.PaymentOrders
{
    /// <summary>
    /// Статусы, которые может возвращать провайдер API
    /// </summary>
    public enum PaymentOrderStates
    {
        /// <summary>Состояние неизвестно</summary>
        Unknown = -1,

        /// <summary>Ошибка API или ошибка получения от API</summary>
        Error = 5,
        
        /// <summary>По API положили ПП, но никакие действия ещё выполнены не были</summary>
        New = 0,

        /// <summary>По API начали исполнять ПП</summary>
        InProgress = 1,

        /// <summary>По API успешно выполнили оплату ПП</summary>
        Success = 2,

        /// <summary>По API выполнения отменены (банк сам отменил или мы отменили это)</summary>
        Cancelled = 3,

        /// <summary>Банк по API проверку не прошел. Неверная сумма, не верные реквизиты, ...</summary>
        Failed = 4,

        /// <summary>Требуется доп. подтверждение входящего. Каждый банк по своему обрабатывает</summary>
        ClarifyRequired = 6,
        
        /// <summary>
        /// Это не API статус, а заглушка, чтобы не делать API запросы, если у нас ПП была создана вручную
        /// </summary>
        CreatedManually = 7
    }
}
