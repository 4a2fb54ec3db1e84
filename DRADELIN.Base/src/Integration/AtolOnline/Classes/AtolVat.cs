/*
 * Holds one item's VAT for the receipt JSON. Only the converted type string is serialized, while
 * OriginalVat keeps the enum for use in code.
 */
namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
    public class AtolVat
    {
        /// <summary>
        /// Leaves type as an empty string and OriginalVat at the enum default.
        /// </summary>
        public AtolVat() { }

        public AtolVat(Money.VatTypes vatType) {
            OriginalVat = vatType;
            type = DRADELIN.Base.Integration.AtolOnline.Converters.ToAtolOnlineVatString(vatType);
        }

        /// <summary>
        /// оригинальный тип НДС
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Money.VatTypes OriginalVat { get; private set; }
        /// <summary>
        /// Ставки НДС
        /// </summary>
        public string type { get; set; } = "";
    }
}
