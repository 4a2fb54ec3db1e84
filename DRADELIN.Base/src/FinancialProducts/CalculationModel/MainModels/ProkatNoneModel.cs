/*
 * A main financial model with a single Test string property, defaulting to "test".
 */
using Newtonsoft.Json;

using DRADELIN.Base.FinancialProducts.CalculationModel.Base;

namespace DRADELIN.Base.FinancialProducts.CalculationModel.MainModels
{
    public class ProkatNoneModel : IMainFInancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }
}
