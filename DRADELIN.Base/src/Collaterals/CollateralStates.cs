namespace DRADELIN.Base.Collaterals
{
    /// <summary>
    /// Состояние залога
    /// </summary>
    public enum CollateralStates
    {
        /// <summary>
        /// Не определено
        /// </summary>
        Undefeined = -1,

        /// <summary>
        /// Не заложен
        /// </summary>
        None = 0,

        /// <summary>
        /// В залоге
        /// </summary>
        Pawned = 1,

        /// <summary>
        /// На постанове на продажу
        /// </summary>
        Selling = 2,

        /// <summary>
        /// Продан
        /// </summary>
        Sold = 3,

        /// <summary>
        /// В залоге (дефект)
        /// </summary>
        Defected = 4,

        /// <summary>
        /// На ремонте
        /// </summary>
        Fixing = 5,
        
        /// <summary>
        /// Утиль
        /// </summary>
        Utilized = 6,
        
        /// <summary>
        /// Возвращен
        /// </summary>
        Returned = 7,
    }
}
