
/*
 * Holds the payment parameters of a Kvell acquiring payment under their wire names and maps them
 * onto the shared payment properties of the base class. A caller fills the snake_case properties
 * first and then calls TransferParamsToCommonMetadata, after which the values can be read through
 * the base class properties.
 */
namespace DRADELIN.Services.PaymentServices.Acquirinq.AlphaKvellAcquiring
{
    /// <summary>
    /// Snake_case fields mirror the JSON returned in Kvell's extra_data.
    /// </summary>
    public class AlphaKvellAcquiringMetadata : CommonMetadata
    {
        public long client_id { get; set; }
        public long filial_id { get; set; }
        public long company_id { get; set; }
        public string client_name { get; set; }
        public long contract_id { get; set; }
        public decimal payment_sum { get; set; }
        public string transaction_id { get; set; }
        public string contract_number { get; set; }
        public string add_calc_add_info { get; set; }
        public string calculation_codes { get; set; }
        public long payment_source_id { get; set; }
        public string add_calc_oper_code { get; set; }
        public string add_calc_oper_date { get; set; }
        public string operation { get; set; }
        public string fio { get; set; }
        public string phone { get; set; }

        #region Конвертация Kvell'овых параметров в общие параметры платежа
        /// <summary>
        /// Copies the Kvell fields into the shared properties. operation, fio and phone are not
        /// copied.
        /// </summary>
        public void TransferParamsToCommonMetadata()
        {
            ClientId = client_id;
            FilialId = filial_id;
            CompanyId = company_id;
            ClientName = client_name;
            ContractId = contract_id;
            PaymentSum = payment_sum;
            TransactionId = transaction_id;
            ContractNumber = contract_number;
            // The three add_calc_* fields feed the CreateCalculations* properties, and the
            // operation code and date stay strings here without any parsing.
            CreateCalculationsAdditionalInfo = add_calc_add_info;
            CalculationCodes = calculation_codes;
            // payment_source_id goes to SourceId, the one property whose name differs from its
            // source field beyond the casing.
            SourceId = payment_source_id;
            CreateCalculationsOperationCode = add_calc_oper_code;
            CreateCalculationsOperationDate = add_calc_oper_date;
        }
        #endregion
    }
}
