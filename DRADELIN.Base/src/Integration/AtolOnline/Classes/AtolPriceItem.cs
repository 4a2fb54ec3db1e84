using System;

namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
    //элемент прайса
    public class AtolPriceItem
    {
        public AtolPriceItem()
        {
        }

        /// <summary>
        /// Sets the VAT type and the payment-object string together, so OriginalVat and vat.type
        /// stay consistent. The parameterless constructor leaves vat null, and AtolReceipt.vats
        /// still reads OriginalVat, which then holds the enum default.
        /// </summary>
        public AtolPriceItem(Money.VatTypes vatType, Money.PaymentObjectTypes paymentObjectType)
        {
            OriginalVat = vatType;
            vat = new AtolVat(vatType);
            payment_object = DRADELIN.Base.Integration.AtolOnline.Converters.ToAtolOnlinePaymentObjectTypeString(paymentObjectType);
        }

        /// <summary>
        /// оригинальный тип НДС
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Money.VatTypes OriginalVat { get; private set; }

        /// <summary>
        /// Признак способа расчета
        /// </summary>
        public string payment_method { get; set; } = "full_payment";

        /// <summary>
        /// Признак предмета расчета
        /// </summary>
        public string payment_object { get; set; } = "";

        /// <summary>
        /// Наименование товарной позиции
        /// </summary>
        public string name { get; set; } = "";

        /// <summary>
        /// Unit price in roubles. It is not rounded here; rounding happens only in sum.
        /// </summary>
        public double price { get; set; }

        public double quantity { get; set; }

        /// <summary>
        /// Сумма
        /// </summary>
        public double sum
        {
            // Rounded to kopecks for each line, so the receipt total is a sum of rounded values.
            // Example: price 33.333 × quantity 3 = 99.999, which gives 100.00.
            get { return Math.Round(price * quantity, 2); }
        }

        /// <summary>
        /// Параметры налога 
        /// </summary>
        public AtolVat vat { get; set; }

        /// <summary>
        /// Единица измерения количества предмета расчета
        /// </summary>
        public string measurement_unit { get; set; } = "";
    }
}
