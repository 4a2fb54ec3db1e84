using System;
using DRADELIN.Base.Requests;
namespace DRADELIN.Common.Services.OKB
{
    /// <summary>
    /// тип поля верхнего уровня ФИЮЛ
    /// </summary>
    public enum OKBFieldType
    {
        /// <summary>
        /// строковый тип
        /// </summary>
        String,
        /// <summary>
        /// целочисленный тип
        /// </summary>
        Numeric,
        /// <summary>
        /// Числовой тип с фиксированной запятой для округления копеек
        /// </summary>
        Decimal,
        /// <summary>
        /// тип поля datetime
        /// </summary>
        Date
    }

    /// <summary>
    /// Статус учетной записи
    /// </summary>
    public enum AccountClasses : int
    {
        /// <summary>
        /// учетная запись открыта физическому лицу или индивидуальному предпринимателю
        /// </summary>
        [System.ComponentModel.Description("учетная запись открыта физическому лицу или индивидуальному предпринимателю")] 
        PhysicalOrIP = 1,
        /// <summary>
        /// учетная запись открыта юридическому лицу
        /// </summary>
        [System.ComponentModel.Description("учетная запись открыта юридическому лицу")]
        Legal = 2
    }
    /// <summary>
    /// Роль субъекта кредитной истории
    /// </summary>
    public enum AccountHolderType : int
    {
        /// <summary>
        /// основной заемщик
        /// </summary>
        [System.ComponentModel.Description("основной заемщик")]
        MainBorrower = 1,
        /// <summary>
        /// созаемщик
        /// </summary>
        [System.ComponentModel.Description("созаемщик")]
        Coborrower = 2,
        /// <summary>
        /// поручитель
        /// </summary>
        [System.ComponentModel.Description("поручитель")]
        Guarantor = 3,
        /// <summary>
        /// Values 4 to 8 are not defined here, so codes jump from guarantor to 9.
        /// </summary>
        [System.ComponentModel.Description("utl")]
        CompetitionManager = 9
    }
    /// <summary>
    /// Текущее состояние счета по текущему просроченному платежу
    /// </summary>
    public enum AccountPaymentStatus : int
    {
        /// <summary>
        /// счет заемщика Субъекта КИ не содержит просроченных платежей до 30 дня просрочки включительно (клиент надлежащий)
        /// </summary>
        [System.ComponentModel.Description("счет заемщика Субъекта КИ не содержит просроченных платежей до 30 дня просрочки включительно (клиент надлежащий)")]
        Timely = 0,
	    /// <summary>
	    /// счет заемщика Субъекта КИ содержит просроченный платеж от 31 до 60 дней просрочки включительно
	    /// </summary>
	    [System.ComponentModel.Description("счет заемщика Субъекта КИ содержит просроченный платеж от 31 до 60 дней просрочки включительно")]
        Due31to60days = 1,
        /// <summary>
        /// счет заемщика Субъекта КИ содержит просроченный платеж от 61 до 90 дней просрочки включительно
        /// </summary>
	    [System.ComponentModel.Description("счет заемщика Субъекта КИ содержит просроченный платеж от 61 до 90 дней просрочки включительно")]
        Due61to90days = 2,
        /// <summary>
        /// счет заемщика Субъекта КИ содержит просроченный платеж от 91 до 120 дней просрочки включительно
        /// </summary>
	    [System.ComponentModel.Description("счет заемщика Субъекта КИ содержит просроченный платеж от 91 до 120 дней просрочки включительно")]
        Due91to120days = 3,
	    /// <summary>
	    /// счет заемщика Субъекта КИ содержит просроченный платеж от 121 до 150 дней просрочки включительно
	    /// </summary>
	    [System.ComponentModel.Description("счет заемщика Субъекта КИ содержит просроченный платеж от 121 до 150 дней просрочки включительно")]
        Due121to150days = 4,
	    /// <summary>
	    /// счет заемщика Субъекта КИ содержит просроченный платеж от 151 до 180 дней просрочки включительно
	    /// </summary>
	    [System.ComponentModel.Description("счет заемщика Субъекта КИ содержит просроченный платеж от 151 до 180 дней просрочки включительно")]
        Due151to180days = 5,
        /// <summary>
        /// счет заемщика Субъекта КИ содержит просроченный платеж от 181 и более дней просрочки включительно
        /// </summary>
        [System.ComponentModel.Description("счет заемщика Субъекта КИ содержит просроченный платеж от 181 и более дней просрочки включительно")]
        Due181andMore = 6,
        /// <summary>
        /// неплатеж
        /// </summary>
        [System.ComponentModel.Description("неплатеж")]
        NonPayment = 8,
        /// <summary>
        /// счет заемщика Субъекта КИ содержит просроченный платеж от 1 до 30 дней просрочки включительно
        /// </summary>
        [System.ComponentModel.Description("счет заемщика Субъекта КИ содержит просроченный платеж от 1 до 30 дней просрочки включительно")]
        OneTo30days = 9,
        /// <summary>
        /// судебное производство
        /// </summary>
        [System.ComponentModel.Description("судебное производство")]
        Litigation = 10,
        /// <summary>
        /// выведен из эксплуатации - срок отправки в БКИ истек
        /// </summary>
        [System.ComponentModel.Description("выведен из эксплуатации - срок отправки в БКИ истек")]
        Decommissioned = 11
    }

    /// <summary>
    /// Текущее состояния счета
    /// </summary>
    public enum CreditFacilityStates : int
    {
        /// <summary>
        /// доступен
        /// </summary>
        [System.ComponentModel.Description("доступен")]
        Available = 1,
        /// <summary>
        /// временно недоступен
        /// </summary>
        [System.ComponentModel.Description("временно недоступен")]
        TemporaryUnavailable = 2,
        /// <summary>
        /// расторгнут
        /// </summary>
        [System.ComponentModel.Description("расторгнут")]
        Stopped = 3,
        /// <summary>
        /// не активирован
        /// </summary>
        [System.ComponentModel.Description("не активирован")]
        Inactive = 4,
        /// <summary>
        /// утерян или украден
        /// </summary>
        [System.ComponentModel.Description("утерян или украден")]
        StolenOrLost = 5,
        /// <summary>
        /// другое
        /// </summary>
        [System.ComponentModel.Description("другое")]
        Other = 6,
        /// <summary>
        /// неизвестно
        /// </summary>
        [System.ComponentModel.Description("неизвестно")]
        Unknown = 7
    }
    /// <summary>
    /// единица измерения планируемого срока погашения по графику
    /// </summary>
    public enum DurationUnits : int
    {
        /// <summary>
        /// дни
        /// </summary>
        [System.ComponentModel.Description("дни")]
        Days = 1,
        /// <summary>
        /// недели
        /// </summary>
        [System.ComponentModel.Description("недели")]
        Weeks = 2,
        /// <summary>
        /// месяца
        /// </summary>
        [System.ComponentModel.Description("месяца")]
        Months = 3,
        /// <summary>
        /// года
        /// </summary>
        [System.ComponentModel.Description("года")]
        Years = 4,
        /// <summary>
        /// неизвестно
        /// </summary>
        [System.ComponentModel.Description("неизвестно")]
        Unknown = 9
    }

    /// <summary>
    /// признак страхового займа
    /// </summary>
    public enum InsuredLoan : int
    {
        /// <summary>
        /// да
        /// </summary>
        [System.ComponentModel.Description("да")]
        Yes = 0,
        /// <summary>
        /// нет
        /// </summary>
        [System.ComponentModel.Description("нет")]
        No = 1,
        /// <summary>
        /// другое
        /// </summary>
        [System.ComponentModel.Description("другое")]
        Other = 8,
        /// <summary>
        /// неизвестно
        /// </summary>
        [System.ComponentModel.Description("неизвестно")]
        Unknown = 9
    }
    /// <summary>
    /// Периодичность ежемесячного платежа по обязательствам
    /// </summary>
    public enum PaymentFrequencies : int
    {
        /// <summary>
        /// каждую неделю
        /// </summary>
        [System.ComponentModel.Description("каждую неделю")]
        Weekly = 1,
        /// <summary>
        /// Codes follow the credit-bureau numbering, so the gaps at 98 and 99 must stay as they are
        /// rather than being renumbered.
        /// </summary>
        [System.ComponentModel.Description("каждые 2 недели")]
        Every2Weeks = 2,
        /// <summary>
        /// каждый месяц
        /// </summary>
        [System.ComponentModel.Description("каждый месяц")]
        EveryMonth = 3,
        /// <summary>
        /// каждые 2 месяца
        /// </summary>
        [System.ComponentModel.Description("каждые 2 месяца")]
        Every2Months = 4,
        /// <summary>
        /// каждые 3 месяца
        /// </summary>
        [System.ComponentModel.Description("каждые 3 месяца")]
        Every3Months = 5,
        /// <summary>
        /// каждые 4 месяца
        /// </summary>
        [System.ComponentModel.Description("каждые 4 месяца")]
        Every4Months = 6,
        /// <summary>
        /// каждые полгода
        /// </summary>
        [System.ComponentModel.Description("каждые полгода")]
        Every6Months = 7,
        /// <summary>
        /// не постоянна
        /// </summary>
        [System.ComponentModel.Description("не постоянна")]
        NotConstant = 98,
        /// <summary>
        /// неизвестно
        /// </summary>
        [System.ComponentModel.Description("неизвестно")]
        Unknown = 99
    }

    /// <summary>
    /// Тип записи при формировании DBF дампа
    /// </summary>
    public enum RecordType
    {
        /// <summary>
        /// заголовочная запись
        /// </summary>
        Header = 0,
        /// <summary>
        /// запись учетной записи
        /// </summary>
        Account = 1,
        /// <summary>
        /// запись о истории состояний счета
        /// </summary>
        AccountHistory = 2,
        /// <summary>
        /// запись об изменении ФИО заемщика
        /// </summary>
        ClientName = 3
    }
    /// <summary>
    /// Источник погашения задолженности
    /// </summary>
    public enum SourcesOfPayment : int
    {
        /// <summary>
        /// платежи по Кредиту/Займу осуществляет Клиент 
        /// </summary>
        [System.ComponentModel.Description("платежи по Кредиту/Займу осуществляет Клиент")]
        MainBorrower = 1,
        /// <summary>
        /// платежи по Кредиту/Займу осуществляет Поручитель 
        /// </summary>
        [System.ComponentModel.Description("платежи по Кредиту/Займу осуществляет Поручитель")]
        Guarantor = 2,
        /// <summary>
        /// другое
        /// </summary>
        [System.ComponentModel.Description("другое")]
        Other = 98,
        /// <summary>
        /// неизвестно
        /// </summary>
        [System.ComponentModel.Description("неизвестно")]
        Unknown = 99
    }

    /// <summary>
    /// тип вида обеспечения
    /// </summary>
    public enum TypesOfSecurity
    {
        /// <summary>
        /// недвижимость
        /// </summary>
        [System.ComponentModel.Description("недвижимость")]
        RealEstate = 0,
        /// <summary>
        /// Валюта, драгоценные металлы
        /// </summary>
	    [System.ComponentModel.Description("Валюта, драгоценные металлы")]
        CurrencyOrPreciousMetals = 1,
        /// <summary>
        /// Ценные бумаги
        /// </summary>
	    [System.ComponentModel.Description("Ценные бумаги")]
        Securities = 2,
        /// <summary>
        /// Товары в обороте
        /// </summary>
	    [System.ComponentModel.Description("Товары в обороте")]
        PledgeOfGoods = 3,
	
        /// <summary>
        /// Поручительство физического лица
        /// </summary>
	    [System.ComponentModel.Description("Поручительство физического лица")]
        PrivateGuarantor = 4,
	
        /// <summary>
        /// Поручительство юридического лица
        /// </summary>
	    [System.ComponentModel.Description("Поручительство юридического лица")]
        CorporateGuarantor = 5,
	    
        /// <summary>
        /// залог прав требования
        /// </summary>
        [System.ComponentModel.Description("залог прав требования")]
	    PledgeOfRights = 7,
        /// <summary>
        /// залог транспортного средства
        /// </summary>
        [System.ComponentModel.Description("залог транспортного средства")]
        PledgeOfVehicles = 8,
        /// <summary>
        /// драгметаллы
        /// </summary>
        [System.ComponentModel.Description("драгметаллы")]
	    PreciousMetals = 10,
        /// <summary>
        /// Поручительство РФ / субъекта РФ / муниципалитета
        /// </summary>
	    [System.ComponentModel.Description("Поручительство РФ / субъекта РФ / муниципалитета")]
        StateGuarantees = 11,
        /// <summary>
        /// оборудование
        /// </summary>
	    [System.ComponentModel.Description("Оборудование")]
        Equipment = 12,
        /// <summary>
        /// ювелирные изделия
        /// </summary>
        [System.ComponentModel.Description("ювелирные изделия")]
        Jewelry = 13,
        /// <summary>
        /// антиквариат
        /// </summary>
        [System.ComponentModel.Description("антиквариат")]
        Antiques = 14,
        /// <summary>
        /// другое
        /// </summary>
        [System.ComponentModel.Description("другое")]
        Other = 98,
        /// <summary>
        /// неизвестно
        /// </summary>
        [System.ComponentModel.Description("неизвестно")]
        Unknown = 99
    }
}
