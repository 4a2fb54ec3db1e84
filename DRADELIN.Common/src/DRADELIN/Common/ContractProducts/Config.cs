namespace DRADELIN.Common.ContractProducts
{
    /// <summary>
    /// Settings of the contract products.
    /// </summary>
    public class Config
    {
        private Config() { }

        /// <summary>
        /// Инициализация параметров конфигурации
        /// </summary>
        public static bool Init(out string error)
        {
            error = "";
            return string.IsNullOrEmpty(error);
        }
    }
}
