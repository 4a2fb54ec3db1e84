/*
 * Presents an additional-service record as typed properties. Code, IsSystem and Title map to the
 * record's own fields. The other values sit in generic numbered slots (intValue, strValue,
 * boolValue). strValue1 holds a JSON blob of extra flags, parsed lazily into
 * AddServicesAdditionalInfo. GetPriceItem and GetPriceItemTemplate copy these values into the
 * plain objects used for pricing.
 */
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Base.AddServices
{
    /// <summary>
    /// Plain flag set for one service, stored as JSON in slot strValue1 of AddServiceInfo.
    /// </summary>
    public class AddServicesAdditionalInfo
    {
        public bool DontCreatePartnerCalculations { get; set; }

        public bool SaveValueAfterChangeObject { get; set; }

        public bool BlockAutomaticallySetService { get; set; }

        public bool EnableChangeCountManual { get; set; }
    }

    public class AddServiceInfo : CoreValues
    {
        public AddServiceInfo(Item item) : base(item) { }

        /// <summary>
        /// Binds to the record with this id in table 17L, the same table Config reads services
        /// from.
        /// </summary>
        public AddServiceInfo(long id) : base(id, 17L) { }

        /// <summary>
        /// Код услуги
        /// </summary>
        public string Code { get { return _item.Alias; } set { _item.Alias = value; } }

        public bool IsSystem
        {
            get => _item.IsSystem;
            set => _item.IsSystem = value;
        }

        /// <summary>
        /// Название услуги
        /// </summary>
        public string Title { get { return _item.Title; } set { _item.Title = value; } }

        public AddCalculationEventTypes CalculationEventType
        {
            // Slot intValue0 holds the enum as a long.
            get { return (AddCalculationEventTypes)GetLongPropertyValue("intValue0"); }
            set { SetProperty("intValue0", (long)value); }
        }

        /// <summary>
        /// Базовая стоимость услуги
        /// </summary>
        public long BasePrice { get { return GetLongPropertyValue("intValue1"); } set { SetProperty("intValue1", value); } }

        /// <summary>
        /// Пользовательская сортировка
        /// </summary>
        public long SortIndex { get { return GetLongPropertyValue("intValue2"); } set { SetProperty("intValue2", value); } }

        /// <summary>
        /// The string slots are strValue0, strValue2 and strValue3. strValue1 is kept for the
        /// AdditionalInfo JSON.
        /// </summary>
        public string UnitType { get { return GetStringPropertyValue("strValue0"); } set { SetProperty("strValue0", value); } }

        public string ShortTitle { get { return GetStringPropertyValue("strValue2"); } set { SetProperty("strValue2", value); } }

        public string Grouping { get { return GetStringPropertyValue("strValue3"); } set { SetProperty("strValue3", value); } }

        public bool CalcByValue { get { return GetBoolPropertyValue("boolValue0"); } set { SetProperty("boolValue0", value); } }

        public bool FixedBasePrice { get { return GetBoolPropertyValue("boolValue1"); } set { SetProperty("boolValue1", value); } }

        /// <summary>
        /// The service list is filtered on this flag when only enabled services are wanted.
        /// </summary>
        public bool NonUse { get { return GetBoolPropertyValue("boolValue2"); } set { SetProperty("boolValue2", value); } }

        public bool IsPrimaryService { get { return GetBoolPropertyValue("boolValue3"); } set { SetProperty("boolValue3", value); } }

        /// <summary>
        /// Поле для расширенной информации по услуге.
        /// Сериализуется в JSon
        /// </summary>
        public AddServicesAdditionalInfo AdditionalInfo
        {
            get
            {
                // Parsed only while the cache is null. An empty slot yields default flags, all
                // false.
                if (_additionalInfo == null)
                {
                    var fInfo = GetStringPropertyValue("strValue1");
                    if (!string.IsNullOrEmpty(fInfo))
                    {
                        // Uses the shared date format settings, matching the setter's
                        // serialization.
                        _additionalInfo = JsonConvert.DeserializeObject(fInfo, typeof(AddServicesAdditionalInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as AddServicesAdditionalInfo;
                    }
                    else
                    {
                        _additionalInfo = new AddServicesAdditionalInfo();
                    }
                }
                return _additionalInfo;
            }
            set
            {
                _additionalInfo = value;
                // A null value is stored as an empty string, which the getter turns back into
                // default flags.
                string s = "";
                if (_additionalInfo != null)
                {
                    s = JsonConvert.SerializeObject(_additionalInfo, DRADELIN.Base.Config.JsonDateFormatSettings);
                }
                SetProperty("strValue1", s);
            }
        }
        private AddServicesAdditionalInfo _additionalInfo = null;


        public ServicePriceItem GetPriceItem()
        {
            // OriginalBasePrice starts equal to BasePrice, so BasePriceChanged is false until the
            // price is edited. UpperPrice starts at zero.
            return new ServicePriceItem()
            {
                ServiceId = ItemID,
                ServiceTitle = Title,
                UnitType = UnitType,
                BasePrice = BasePrice,
                OriginalBasePrice = BasePrice,
                UpperPrice = 0,
                FixedBasePrice = FixedBasePrice,
                Code = Code,
                BlockAutomaticallySetService = AdditionalInfo.BlockAutomaticallySetService,
                EnableChangeCountManual = AdditionalInfo.EnableChangeCountManual
            };
        }

        public ServicePriceItemTemplate GetPriceItemTemplate()
        {
            // CurrentBasePrice is not set here and keeps its default of zero.
            return new ServicePriceItemTemplate()
            {
                Code = Code,
                ServiceId = ItemID,
                ServiceTitle = Title,
                BasePrice = BasePrice,
                CalcByValue = CalcByValue,
                UnitType = UnitType,
                CalculationEventType = CalculationEventType,
                IsPrimaryService = IsPrimaryService
            };
        }
    }
}
