/*
 * Adds the realisation date, which falls back to DateTime2.MinSystemDate when omitted, and the
 * target DogovorState to the contract input.
 */
namespace DRADELIN.Common.IntegrationApi.V100.XLContract
{
    using System;
    using OBBELOR.Libs;
    using DRADELIN.Base.Dogovors;

    public class MoveToRealisationInputDto : ContractInputDto
    {
        /// <summary>
        /// Дата перевода в реализацию
        /// </summary>
        public DateTime RealisationDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Наименование состояния
        /// </summary>
        public DogovorState NewContractState { get; set; }
    }
}
