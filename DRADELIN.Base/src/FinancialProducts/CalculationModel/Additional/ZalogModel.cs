/*
 * Implements IAdditionalFinancialModel with a single property, Test, serialized to JSON under the
 * name "Test" and defaulting to "test".
 */
using Newtonsoft.Json;
using DRADELIN.Base.FinancialProducts.CalculationModel.Base;

namespace DRADELIN.Base.FinancialProducts.CalculationModel.Additional
{
  public class ZalogModel:IAdditionalFinancialModel
  {

    /// <summary>
    /// Тестовый параметр
    /// </summary>
    [JsonProperty("Test")]
    public string Test { get; set; } = "test";
  }
}
