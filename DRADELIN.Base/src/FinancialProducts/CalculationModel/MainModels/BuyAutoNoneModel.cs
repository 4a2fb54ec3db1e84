/*
 * A main financial model holding only a Test string that defaults to "test".
 */
using Newtonsoft.Json;

using DRADELIN.Base.FinancialProducts.CalculationModel.Base;

namespace DRADELIN.Base.FinancialProducts.CalculationModel.MainModels
{
    public class BuyAutoNoneModel : IMainFInancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }
}
