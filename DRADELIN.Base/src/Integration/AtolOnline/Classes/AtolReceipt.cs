/*
 * Builds the receipt part of an ATOL Online print request from the seller, an optional client and
 * the priced items. The constructor fills company, client and items. The payments, vats and total
 * properties are recomputed from items on every read, so they follow later changes to the list.
 * The original payment type is kept out of JSON and is used only to pick the payment type code.
 */
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Clients;

namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
    //Чек
    public class AtolReceipt
    {
        public AtolReceipt() { }

        public AtolReceipt(Money.MoneyTransferTypes paymentType, string paymentPlace, Companies.Company companyInfo, Clients.ClientInfo clientInfo, List<AtolPriceItem> positions)
        {
            this.company = DRADELIN.Base.Integration.AtolOnline.Converters.ToAtolOnlineCompany(companyInfo);
            // The payment place passed in replaces whatever address the converter put into the
            // company block.
            company.payment_address = paymentPlace;

            OriginalPaymentType = paymentType;
            if (clientInfo != null)
            {
                client = DRADELIN.Base.Integration.AtolOnline.Converters.ToAtolOnlineClient(clientInfo);
            }
            else
            {
                // Without client data, the receipt still gets a client block, and it carries the
                // seller's email.
                client = new AtolClient();
                client.email = company.email;
            }
            items = positions;
        }

        /// <summary>
        /// Тип платежа
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Money.MoneyTransferTypes OriginalPaymentType { get; private set; }


        /// <summary>
        /// Информация о клиенте
        /// </summary>
        public AtolClient client { get; set; }

        /// <summary>
        /// Информация о компании-продавце
        /// </summary>
        public AtolCompany company { get; set; }

        /// <summary>
        /// Список покупаемых товаров
        /// </summary>
        public List<AtolPriceItem> items { get; set; }

        /// <summary>
        /// Список платежей
        /// Если тип оплаты не указать, то по умолчанию будет проставлен 1: электронными
        /// </summary>
        public List<AtolPayment> payments
        {
            get
            {
                // Builds a single payment covering the whole total. For example, items summing to
                // 150.00 give one payment of 150.00.
                return new List<AtolPayment>() { new AtolPayment() { sum = total, type = DRADELIN.Base.Integration.AtolOnline.Converters.ToAtolOnlinePaymentType(OriginalPaymentType) } };
            }

        }

        /// <summary>
        /// Список налогов
        /// </summary>
        public List<AtolVatSum> vats
        {
            get
            {
                // Groups items by their original VAT type. For example, two Vat20 items with sums
                // 100 and 50 give one entry of 150, which is handed to AtolVatSum.
                Dictionary<Money.VatTypes, double> vats = new Dictionary<Money.VatTypes, double>();
                items.ForEach(x =>
                {
                    if (!vats.ContainsKey(x.OriginalVat))
                    {
                        vats.Add(x.OriginalVat, 0);
                    }
                    vats[x.OriginalVat] = vats[x.OriginalVat] + x.sum;

                });

                return vats.Select(x=>new AtolVatSum(x.Key,x.Value)).ToList();
            }

        }

        /// <summary>
        /// сумма товаров
        /// </summary>
        public double total
        {
            get
            {
                // A null item list counts as zero. Each item's sum is already rounded to two
                // places, so the total adds up rounded amounts.
                if(items==null)
                {
                    return 0;
                }
                return items.Sum(x => x.sum);
            }
        }
    }
}
