/*
 * Maps each of the four InvestTarif values to a Russian display phrase, and any other value to an
 * empty string.
 */
namespace DRADELIN.Base.Investors
{
    public static class InvestTarifExtention
    {
        public static string ToBaseViewRepresentation(this InvestTarif instance)
        {
            switch (instance)
            {
                case InvestTarif.InvestedSum:
                    return "Инвестируемых средств";

                case InvestTarif.CompanyProfit:
                    return "Прибыли компании";

                case InvestTarif.UsedSum:
                    return "Используемых средств";

                case InvestTarif.ContractProfit:
                    return "Дохода по договору";

                default:
                    return "";
            }
        }
    }
}
