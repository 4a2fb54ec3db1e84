/*
 * A main financial model carrying just a Test string, initialised to "test".
 */
using Newtonsoft.Json;

using DRADELIN.Base.FinancialProducts.CalculationModel.Base;

namespace DRADELIN.Base.FinancialProducts.CalculationModel.MainModels
{
    public class ObmenNoneModel : IMainFInancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }
}
