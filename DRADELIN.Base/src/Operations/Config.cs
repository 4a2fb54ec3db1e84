namespace DRADELIN.Base.Operations
{
    /// <summary>
    /// Table names for operations and pay orders.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Таблица операций
        /// </summary>
        public static string OperaitionsTableName = "dog_operations";

        /// <summary>
        /// Таблица платежных ордеров
        /// </summary>
        public static string PayOrdersTableName = "pay_orders";
    }
}
