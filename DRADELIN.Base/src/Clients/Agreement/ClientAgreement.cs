namespace DRADELIN.Base.Clients.Agreement
{
    using System;
    using OBBELOR.Libs;

    /// <summary>
    /// представляет собой объект договора
    /// </summary>
    public class ClientAgreement
    {
        /// <summary>
        /// идентификатор объекта документа
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>
        /// тип договора
        /// </summary>
        public TypeAgreement TypeAgreement { get; set; } = TypeAgreement.None;

        /// <summary>
        /// название договора
        /// </summary>
        public string AgreementTitle { get; set; } = "";

        /// <summary>
        /// ид компании подписанта
        /// </summary>
        public long CompanyId { get; set; } = -1;

        /// <summary>
        /// дата заключения договора
        /// </summary>
        public DateTime DateFrom { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// дата окончания действия договора
        /// </summary>
        public DateTime DateTo { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// код представителя компании по договору
        /// </summary>
        public long ManagerId { get; set; } = -1;

        /// <summary>
        /// Активен ли договор
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Номер договора
        /// </summary>
        public string DogNumber { get; set; } = "";

        /// <summary>
        /// Идентификатор договора
        /// </summary>
        public long DogId { get; set; } = -1;

        /// <summary>
        /// Идентификатор договора в ЭДО
        /// </summary>
        public string ESignId { get; set; } = "";
    }
}
