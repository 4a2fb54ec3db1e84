namespace DRADELIN.Base.Contracts
{
    /// <remarks>
    /// Не путать с ролями сотрудников, эти роли выдаются на основании факта работы с договором
    /// </remarks>
    public enum ContractUserTypes
    {
        /// <summary>Нет роли</summary>
        None = 0,
        /// <summary>Открыл</summary>
        Open = 1,
        /// <summary>Подписал</summary>
        Sign = 2,
        /// <summary>Закрыл</summary>
        Closed = 3,
        /// <summary>Запрос</summary>
        Request = 4,
        /// <summary>Первый платеж</summary>
        FirstPayment = 5,
        /// <summary>KPI_1</summary>
        KPI_1 = 20,
        /// <summary>KPI_2</summary>
        KPI_2 = 21,
        /// <summary>KPI_3</summary>
        KPI_3 = 22,
        /// <summary>Пользовательский</summary>
        Custom_1 = 100,
        /// <summary>Пользовательский</summary>
        Custom_2 = 200,
        /// <summary>Пользовательский</summary>
        Custom_3 = 300
    }
}
