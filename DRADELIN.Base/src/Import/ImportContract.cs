namespace DRADELIN.Base.Import
{
    /// <summary>
    /// Contract data attached to an imported client; the ten custom attributes are free text and
    /// default to null, unlike ContractNumber.
    /// </summary>
    public class ImportContract
    {
        /// <summary>
        /// ИД договора
        /// </summary>
        public long ContractId { get; set; }

        /// <summary>
        /// Номер договора
        /// </summary>
        public string ContractNumber { get; set; } = "";

        /// <summary>
        /// Дополнительное поле 1
        /// </summary>
        public string CustomAttribute1 { get; set; }

        /// <summary>
        /// Дополнительное поле 2
        /// </summary>
        public string CustomAttribute2 { get; set; }

        /// <summary>
        /// Дополнительное поле 3
        /// </summary>
        public string CustomAttribute3 { get; set; }

        /// <summary>
        /// Дополнительное поле 4
        /// </summary>
        public string CustomAttribute4 { get; set; }

        /// <summary>
        /// Дополнительное поле 5
        /// </summary>
        public string CustomAttribute5 { get; set; }

        /// <summary>
        /// Дополнительное поле 6
        /// </summary>
        public string CustomAttribute6 { get; set; }

        /// <summary>
        /// Дополнительное поле 7
        /// </summary>
        public string CustomAttribute7 { get; set; }

        /// <summary>
        /// Дополнительное поле 8
        /// </summary>
        public string CustomAttribute8 { get; set; }

        /// <summary>
        /// Дополнительное поле 9
        /// </summary>
        public string CustomAttribute9 { get; set; }

        /// <summary>
        /// Дополнительное поле 10
        /// </summary>
        public string CustomAttribute10 { get; set; }

        /// <summary>
        /// Статус договора
        /// </summary>
        public ImportContractState State { get; set; }
    }
}
