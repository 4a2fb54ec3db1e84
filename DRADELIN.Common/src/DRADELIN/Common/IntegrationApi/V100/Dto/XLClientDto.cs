namespace DRADELIN.Common.IntegrationApi.V100.Dto
{
    /// <summary>
    /// Dto клиента в модуле Xl
    /// </summary>
    public class XLClientDto
    {
        /// <summary>
        /// ID
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Баланс счета клиента в валюте
        /// </summary>
        public decimal ClientAccountBalanceSumSt { get; set; }
        
        /// <summary>
        /// ИНН
        /// </summary>
        public string Inn { get; set; }
        
        /// <summary>
        /// Серия номер паспорта
        /// </summary>
        public string SeriesNumberPassport { get; set; }

        /// <summary>
        /// Данные паспорта
        /// </summary>
        public string PassportMainData { get; set; }
        
        /// <summary>
        /// Адрес места пребывания
        /// </summary>
        public string LeavingAddress { get; set; }

        /// <summary>
        /// Город пребывания
        /// </summary>
        public string LeavingCity { get; set; }
        
        /// <summary>
        /// Место рождения
        /// </summary>
        public string BirthdayPlace { get; set; }
        
        /// <summary>
        /// Адрес регистрации
        /// </summary>
        public string RegistrationAddress { get; set; }

        /// <summary>
        /// Город регистрации
        /// </summary>
        public string RegistrationCity { get; set; }
    }
}
