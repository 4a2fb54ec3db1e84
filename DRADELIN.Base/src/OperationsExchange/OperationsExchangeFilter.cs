/*
 * Carries a company id filter that starts at -1.
 */
namespace DRADELIN.Base.OperationsExchange
{
    public class OperationsExchangeFilter
    {
        public long CompanyId { get; set; } = -1;
    }
}
