/*
 * Describes a service as offered before pricing, as filled by AddServiceInfo.GetPriceItemTemplate.
 */
namespace DRADELIN.Base.AddServices
{
    public class ServicePriceItemTemplate
    {
        public string Code { get; set; }

        public long ServiceId { get; set; }

        public string ServiceTitle { get; set; }

        public long BasePrice { get; set; }

        /// <summary>
        /// Separate from BasePrice, and left at zero by GetPriceItemTemplate.
        /// </summary>
        public long CurrentBasePrice { get; set; }

        public bool CalcByValue { get; set; }

        public string UnitType { get; set; }

        public AddCalculationEventTypes CalculationEventType { get; set; }

        public bool IsPrimaryService { get; set; }

        public ServicePriceItemTemplate GetCopy()
        {
            // Copies every one of the nine properties into a new, independent template.
            return  new ServicePriceItemTemplate()
            {
                Code = Code,
                ServiceId = ServiceId,
                ServiceTitle = ServiceTitle,
                BasePrice = BasePrice,
                CurrentBasePrice = CurrentBasePrice,
                CalcByValue = CalcByValue,
                UnitType = UnitType,
                CalculationEventType = CalculationEventType,
                IsPrimaryService = IsPrimaryService
            };
        }
    }
}
