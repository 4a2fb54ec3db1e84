namespace DRADELIN.Base.Integration.AtolOnline
{
    /// <summary>Типы операций для онлайн-кассы</summary>
    public enum OperationTypes
    {
        /// <summary>Любой, предшествующий другим</summary>
        None = 0,
        /// <summary>Приход (обмен валюты на товар или услугу)</summary>
        Sell = 1,
        /// <summary>Возврат прихода (обмен товара или услуг на валюту)</summary>
        SellRefund = 2,
        /// <summary>Коррекция прихода</summary>
        SellCorrection = 3,
        /// <summary>Расход (обмен валюты на товар или услугу, обычно только у продавца)</summary>
        Buy = 4,
        /// <summary>Возврат расхода (Обмен товара или услуг на валюту, обычно только у продавца)</summary>
        BuyRefund = 5,
        /// <summary>Коррекция расхода</summary>
        BuyCorrection = 6
    }
}
