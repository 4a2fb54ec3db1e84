/*
 * Carries one service line in a calculation: price, count and check state, plus a DTO form keeping
 * only code, title, price and sum. ServicePriceItemComparer treats lines as equal when their
 * ServiceId matches.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Base.AddServices
{
    public class ServicePriceItem
    {
        public bool Checked { get; set; }

        public int NeedChangeCheckState { get; set; }

        public string Code { get; set; }

        public long BasePrice { get; set; }

        public long OriginalBasePrice { get; set; }

        public bool BlockAutomaticallySetService { get; set; }

        public bool EnableChangeCountManual { get; set; }

        [JsonIgnore]
        public bool BasePriceChanged
        {
            get
            {
                // True once BasePrice differs from the value captured when the item was built.
                return (this.BasePrice == this.OriginalBasePrice) == false;
            }
        }

        public long UpperPrice { get; set; }

        /// <summary>
        /// Количество услуг
        /// </summary>
        public decimal Count { get; set; }

        public decimal CalculatedCount { get; set; }

        public bool FixedBasePrice { get; set; }

        /// <summary>
        /// Rounded with decimal.Round's default to-even rule; e.g. BasePrice 5 and Count 0.5 give
        /// 2.5, which rounds to 2, and BasePrice 150 with Count 2.5 gives 375.
        /// </summary>
        public long Summ { get { return (long)decimal.Round((decimal)BasePrice * Count, 0); } }

        public ServicePriceItem Clone()
        {
            // Copies identity, price and count fields; check state and the two flag fields keep
            // their defaults.
            return new ServicePriceItem()
            {
                Code = this.Code,
                ServiceId = ServiceId,
                ServiceTitle = ServiceTitle,
                UnitType = UnitType,
                BasePrice = BasePrice,
                OriginalBasePrice = OriginalBasePrice,
                UpperPrice = UpperPrice,
                Count = Count,
                CalculatedCount = CalculatedCount,
                FixedBasePrice = FixedBasePrice
            };
        }

        public ServicePriceItemDto ToDto()
        {
            return new ServicePriceItemDto()
            {
                Code = Code,
                Title = ServiceTitle,
                BasePrice = BasePrice,
                Sum = Summ,
            };
        }

        public static ServicePriceItem FromDto(ServicePriceItemDto item)
        {
            // Only Code and BasePrice are restored, so ServiceId stays -1 and Count stays 0,
            // making Summ 0.
            return new ServicePriceItem()
            {
                Code = item.Code,
                BasePrice = item.BasePrice,
            };
        }

        /// <summary>
        /// -1 marks a line with no service behind it.
        /// </summary>
        public long ServiceId { get; set; } = -1;

        public string ServiceTitle { get; set; } = "";

        public string UnitType { get; set; } = "";
    }

    public class ServicePriceItemDto
    {
        public string Code { get; set; } = "";
        public string Title { get; set; } = "";

        public long BasePrice { get; set; }
        public long Sum { get; set; }
    }

    public class ServicePriceItemComparer : IEqualityComparer<ServicePriceItem>
    {
        public bool Equals(ServicePriceItem x, ServicePriceItem y)
        {
            return x.ServiceId == y.ServiceId;
        }

        public int GetHashCode(ServicePriceItem service)
        {
            unchecked
            {
                // Narrowing the long drops its high bits, but equal ServiceIds still give equal
                // hashes, as Equals requires.
                return (int)service.ServiceId;
            }
        }
    }
}
