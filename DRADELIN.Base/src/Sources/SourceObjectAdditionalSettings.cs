/*
 * Holds extra source settings that SourceObject.AdditionalInfo saves as JSON in one string field.
 */
using DRADELIN.Base.Money;

namespace DRADELIN.Base.Sources
{
    public class SourceObjectAdditionalSettings
    {
        /// <summary>
        /// тип перевода
        /// </summary>
        public MoneyTransferTypes SourceType { get; set; }
        /// <summary>
        /// Copied to and from SourceDTO by AddOrUpdateSource.
        /// </summary>
        public bool ViewInOperationExchangeShortList { get; set; }
    }
}
