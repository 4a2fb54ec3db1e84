/*
 * Implements IAdditionalFinancialModel with one property, Test, written to JSON as "Test" and
 * initialized to "test" on construction.
 */
using Newtonsoft.Json;
using DRADELIN.Base.FinancialProducts.CalculationModel.Base;

namespace DRADELIN.Base.FinancialProducts.CalculationModel.Additional
{
  public class ZalogPtsModel:IAdditionalFinancialModel
  {

    /// <summary>
    /// Тестовый параметр
    /// </summary>
    [JsonProperty("Test")]
    public string Test { get; set; } = "test";
  }
}
