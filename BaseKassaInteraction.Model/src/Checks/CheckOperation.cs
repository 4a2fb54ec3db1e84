using BaseKassaInteraction.Model.Positions;
using System.Collections.Generic;
using BaseKassaInteraction.Model.Payments;

namespace BaseKassaInteraction.Model.Checks
{
    /// <summary>
    /// Информация о печатаемом чеке.
    /// </summary>
    public class CheckOperation
    {
        /// <summary>
        /// Тип операции.
        /// </summary>
        public CheckOperationTypes OperationType { get; set; }

        /// <summary>
        /// Покупатель.
        /// </summary>
        public Legal Recepient { get; set; }

        /// <summary>
        /// Поставщик.
        /// </summary>
        public Legal Sender { get; set; }

        /// <summary>
        /// Представитель.
        /// </summary>
        public ManagerLegal Manager { get; set; }

        /// <summary>
        /// Cистема налогообложения для данного чека.
        /// </summary>
        public TaxModels TaxModel { get; set; }

        /// <summary>
        /// Информация о ОФД.
        /// </summary>
        public string TaxProviderEAddress { get; set; }

        /// <summary>
        /// Место осуществелния расчетов.
        /// </summary>
        public string CalculationPlace { get; set; }

        /// <summary>
        /// Тип агента.
        /// </summary>
        public AgentTypes AgentType { get; set; }

        /// <summary>
        /// Операция агента.
        /// </summary>
        public string AgentOperation { get; set; }

        /// <summary>
        /// Список телфеонов оператора.
        /// </summary>
        public List<string> AgentPhones { get; set; }

        /// <summary>
        /// Информация о дополнительных реквизитах.
        /// </summary>
        public Dictionary<string, string> AdditionalData { get; set; }
        
        /// <summary>
        /// Дополнительные данные по бланку стректого отчетности.
        /// </summary>
        public string AdditionalBso { get; set; }

        /// <summary>
        /// Позиции чека.
        /// </summary>
        public List<Position> Positions { get; set; }

        /// <summary>
        /// Позиции чека.
        /// </summary>
        public List<Payment> Payments { get; set; }

        /// <summary>
        /// Ставка НДС применяемая ко всему чеку.
        /// </summary>
        public VatTypes? VatType { get; set; }

        /// <summary>
        /// Сумма НДС всего чека.
        /// </summary>
        public decimal? VatSumm { get; set; }

        /// <summary>
        /// Сумма оплаты чека.
        /// </summary>
        public decimal? Summ { get; set; }

        /// <summary>
        /// Чек является электронным.
        /// </summary>
        public bool? IsElectronic { get; set; }

    }
}
