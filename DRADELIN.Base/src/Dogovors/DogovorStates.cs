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
        ClosedDogovor = 4,

        /// <summary>Банкротство</summary>
        Bankrupt = 5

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
        KomissiaBillConfirmed = 51,

        /// <summary>Срок договора истёк</summary>
        Expired = 52,

        /// <summary>Просрочен</summary>
        Overdue = 53,

        /// <summary>Просрочен после пролонгации</summary>
        OverdueProlonged = 54,

        /// <summary>Просрочен после истечения срока</summary>
        OverdueExpired = 55,

        /// <summary>Просрочен на хранении</summary>
        OverdueCustody = 56,

        /// <summary>На хранении</summary>
        Custody = 57,

        /// <summary>Безнадёжный долг</summary>
        badDebt = 58,

        /// <summary>Исполнительное производство</summary>
        execution = 59,

        /// <summary>Выкуп</summary>
        Pbuyout = 60,

        /// <summary>Перевод депозита в центральный объект</summary>
        transformDepositInCentralObject = 61,

        /// <summary>Перевод центрального объекта в депозит</summary>
        transformCentralObjectInDeposit = 62,

        /// <summary>Отозван пользователем</summary>
        revokedByUser = 63,

        /// <summary>Утерян пользователем</summary>
        lostByUser = 64,

        /// <summary>Закрыт пользователем</summary>
        closedByUser = 65,

        /// <summary>К аннулированию</summary>
        forCancellation = 66,

        /// <summary>Отменён</summary>
        cancelled = 67,

        /// <summary>Аннулирован</summary>
        annuled = 68,

        /// <summary>Заполняется</summary>
        filling = 69,

        /// <summary>Запрет пролонгации</summary>
        prolongationBan = 70,

        /// <summary>Ожидает инвесторов</summary>
        WaitingForInvestors = 71,

        /// <summary>Открыт для инвестирования</summary>
        OpenedForInversionPlease = 72,

        /// <summary>Инвестируется</summary>
        Investing = 73,

        /// <summary>Проинвестирован</summary>
        Investied = 74,

        /// <summary>Возвращён</summary>
        Returned = 75,

        /// <summary>Возврат</summary>
        Return = 76,

        /// <summary>Возврат по расходному кассовому ордеру</summary>
        ReturnRKO = 77,

        /// <summary>Зарегистрирован</summary>
        Registered = 78,

        /// <summary>Не в работе</summary>
        NotWork = 79,

        /// <summary>Не вернулся</summary>
        NotCameBack = 80,

        /// <summary>Не вернулся, запрет пролонгации</summary>
        NotCameBackBanned = 81,

        /// <summary>Иск</summary>
        Isk = 82,

        /// <summary>Свободен</summary>
        Free = 83,

        /// <summary>Зачислен</summary>
        Credited = 84,

        /// <summary>Автомобиль оплачен</summary>
        CarPaid = 85,

        /// <summary>Аванс</summary>
        Avance = 86,

        /// <summary>Готов к аукциону</summary>
        AuctionReady = 87,

        /// <summary>Аннуитирован</summary>
        Annuited = 88,

        /// <summary>Залог (карточка залога)</summary>
        CARDPLEDGE = 89,

        /// <summary>Непогашен</summary>
        OUTSTANDING = 90,

        /// <summary>Закрывается</summary>
        CLOSING = 91,

        /// <summary>Смерть заёмщика</summary>
        DEATH = 92,

        /// <summary>Входящая передача залога</summary>
        INCOMINGTRANSFERPLEDGE = 93,

        /// <summary>Залог передан</summary>
        TRANSFERREDPLEDGE = 94,

        /// <summary>Выдан</summary>
        HANDEDOVER = 95,

        /// <summary>На складе</summary>
        WHS_ASTATE = 96,

        /// <summary>Участник торгов</summary>
        BIDDER = 97,

        /// <summary>Аукцион</summary>
        AUCTION = 98,

        /// <summary>Частичный возврат</summary>
        PARTLY_RETURN = 99

    }
}
