/*
 * Eight model classes implement IAdditionalFinancialModel with identical bodies: each holds only a
 * Test string that defaults to "test" and is written to JSON under the key Test.
 */
using Newtonsoft.Json;

using DRADELIN.Base.FinancialProducts.CalculationModel.Base;

namespace DRADELIN.Base.FinancialProducts.CalculationModel.Additional
{
    public class BuyAutoModel : IAdditionalFinancialModel
    {
        /// <summary>
        /// Naming the JSON key with nameof ties it to the property name, so renaming Test would
        /// change the key in produced JSON and stop older JSON with the key Test from filling it;
        /// the same holds for every class here.
        /// </summary>
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }

    public class BiletModel : IAdditionalFinancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }

    public class BiletPtsModel : IAdditionalFinancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }

    public class DefaultModel : IAdditionalFinancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }

    public class DkpoModel : IAdditionalFinancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }

    public class DkpoPtsModel : IAdditionalFinancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }

    public class KomissiaModel : IAdditionalFinancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }

    public class ProkatModel : IAdditionalFinancialModel
    {
        [JsonProperty(nameof(Test))]
        public string Test { get; set; } = "test";
    }
}
