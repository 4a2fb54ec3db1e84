namespace DRADELIN.Base.Dogovors
{
    /// <summary>Состояния договора с точки зрения глобального состояния</summary>
    public enum DogovorGlobalState
    {
        /// <summary>Не указано</summary>
        None = 0,
    
        /// <summary>Запрос</summary>
        Request = 1,

        /// <summary>Отказной запрос</summary>
        CanceledRequest = 2,

        /// <summary>Открытый (данные не используются)</summary>
        OpenedDogovor = 3,

        /// <summary>Закрытый (данные не используются)</summary>
        ClosedDogovor = 4

    }

    /// <summary>Состояния договора</summary>
    public enum DogovorState
    {
        /// <summary>Дополнительный договор</summary>
        AdditionalDogovor = -5,

        /// <summary>Договора в архиве</summary>
        ArchivedDogovor = -4,

        /// <summary>Договор, чья очередь ещё не пришла</summary>
        Reserved = -3,

        /// <summary>Отказ. То же самое, что заявка Rejected</summary>
        Rejected = -2,

        /// <summary>Неизвестно</summary>
        Unknown2 = -1,

        /// <summary>Не указано</summary>
        None = 0,

        /// <summary>Шаг 1</summary>
        RequestStep1 = 1,

        /// <summary>Шаг 2</summary>
        RequestStep2 = 2,

        /// <summary>Шаг 3</summary>
        RequestStep3 = 3,

        /// <summary>Шаг 4</summary>
        RequestStep4 = 4,

        /// <summary>Шаг 5</summary>
        RequestStep5 = 5,

        /// <summary>Временная сохранённая Шагом 5</summary>
        TemporarySave = 6,

        /// <summary>Готов к подписанию</summary>
        ReadyToSign = 7,

        /// <summary>Открыт</summary>
        Opened = 8,

        /// <summary>Закрыт</summary>
        Closed = 9,

        /// <summary>Дополнительное соглашение о реализации</summary>
        Realisation = 10,

        /// <summary>Пролонгирован</summary>
        Extended = 11,

        /// <summary>Договор продажи товара</summary>
        Sold = 13,

        /// <summary>Продленный и закрытый</summary>
        ExtendedClosed = 17,

        /// <summary>Продленный и открытый</summary>
        ExtendedOpened = 18,

        /// <summary>Отказ комиссионера</summary>
        KomissionCanceled = 19,

        /// <summary>Договора в архиве комиссионера</summary>
        KomissionClose = 20,

        /// <summary>Расторгнутый договор</summary>
        Terminated = 30,

        /// <summary>Договор на момент создания</summary>
        Defolt = 50,

        /// <summary>Счёт комиссии банка подтверждён</summary>
        KomissiaBillConfirmed = 51

    }
}
