/*
 * Four tariff bases, numbered explicitly from 0 to 3.
 */
namespace DRADELIN.Base.Investors
{
    public enum InvestTarif
    {
        InvestedSum = 0, 
        CompanyProfit = 1,
        UsedSum = 2,
        ContractProfit = 3
    }
}
