namespace DRADELIN.Base.CashExchange
{
    /// <summary>
    /// The cash shift table.
    /// </summary>
    public class Config
    {
        public static string TableName = "cash_exchange";
    }
}
