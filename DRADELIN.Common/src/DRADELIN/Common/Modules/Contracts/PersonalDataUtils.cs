namespace DRADELIN.Common.Modules.Contracts
{
    /// <summary>
    /// Персональные данные клиента в таблицах договоров.
    /// </summary>
    public static class PersonalDataUtils
    {
        /// <summary>
        /// Текст ячейки персональных данных, когда данные клиента пользователю не выданы.
        /// </summary>
        public const string NoReadAccessNotificationsHtml = "<i>нет доступа к персональным данным</i>";
    }
}
