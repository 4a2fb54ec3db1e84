/*
 * Holds the tax amount for one VAT type on a receipt, computed from the summed item amounts of
 * that type. The constructor picks a calculation by VAT type, then stores the type and its ATOL
 * string form. The original type is kept out of JSON.
 */
using System;

namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
    public class AtolVatSum
    {
        /// <summary>
        /// The empty constructor leaves sum at 0 and type empty.
        /// </summary>
        public AtolVatSum() { }

        public AtolVatSum(Money.VatTypes vat, double totalSum) {
            // Plain rate types call CalcNdsUpper and the 1xx types call CalcNdsInSum, each with
            // the rate's percentage. For example, Vat20 with 150 calls CalcNdsUpper(150, 20).
            switch (vat)
            {
                // No VAT and zero VAT both report a tax sum of 0.
                case Money.VatTypes.None:
                case Money.VatTypes.Vat0:
                    sum = 0;
                    break;
                case Money.VatTypes.Vat10:
                    sum = FinTech.Nds.CalcNdsUpper(totalSum, 10);
                    break;
                case Money.VatTypes.Vat110:
                    sum = FinTech.Nds.CalcNdsInSum(totalSum, 10);
                    break;
                case Money.VatTypes.Vat18:
                    sum = FinTech.Nds.CalcNdsUpper(totalSum, 18);
                    break;
                case Money.VatTypes.Vats118:
                    sum = FinTech.Nds.CalcNdsInSum(totalSum, 18);
                    break;
                case Money.VatTypes.Vat20:
                    sum = FinTech.Nds.CalcNdsUpper(totalSum, 20);
                    break;
                case Money.VatTypes.Vats120:
                    sum = FinTech.Nds.CalcNdsInSum(totalSum, 20);
                    break;
                case Money.VatTypes.Vats5:
                    sum = FinTech.Nds.CalcNdsUpper(totalSum, 5);
                    break;
                case Money.VatTypes.Vats105:
                    sum = FinTech.Nds.CalcNdsInSum(totalSum, 5);
                    break;
                case Money.VatTypes.Vats7:
                    sum = FinTech.Nds.CalcNdsUpper(totalSum, 7);
                    break;
                case Money.VatTypes.Vats107:
                    sum = FinTech.Nds.CalcNdsInSum(totalSum, 7);
                    break;
                // Any type not listed here throws before type and OriginalVat are set.
                default:
                    throw new System.Exception("выбранный тип НДС не поддерживается");

            }

            OriginalVat = vat;
            type = DRADELIN.Base.Integration.AtolOnline.Converters.ToAtolOnlineVatString(vat);            
        }

        /// <summary>
        /// оригинальный тип НДС
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Money.VatTypes OriginalVat { get; private set; }

        /// <summary>
        /// тип ставки НДС
        /// </summary>
        public string type { get; set; } = "";

        /// <summary>
        /// Сумма налога
        /// </summary>
        public double sum { get; set; }
    }
}
