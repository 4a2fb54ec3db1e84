/*
 * Two main models each hold a Test string, and ZalogBothModel pairs them as a ComplexMainModel
 * with named aliases.
 */
using Newtonsoft.Json;

using DRADELIN.Base.FinancialProducts.CalculationModel.Base;

namespace DRADELIN.Base.FinancialProducts.CalculationModel.MainModels
{
    public class ZalogDailyModel : IMainFInancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }

    public class ZalogScheduleModel : IMainFInancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }

    public class ZalogBothModel : ComplexMainModel<ZalogDailyModel, ZalogScheduleModel>
    {
        /// <summary>
        /// JsonIgnore keeps the aliases out of JSON, so each model is written once, under
        /// MainModel1 or MainModel2, rather than twice.
        /// </summary>
        [JsonIgnore]
        public ZalogDailyModel DailyModel
        {
            get { return this.MainModel1; }
            set { this.MainModel1 = value; }
        }

        [JsonIgnore]
        public ZalogScheduleModel ScheduleModel
        {
            get { return this.MainModel2; }
            set { this.MainModel2 = value; }
        }
    }
}
