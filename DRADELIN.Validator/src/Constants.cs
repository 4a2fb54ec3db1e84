namespace DRADELIN
{
    using System;

    /// <summary>
    /// Общие для системы константы
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Минимальная дата по системе. На нее ориентируются при отсутсвии данных. Значение из А2
        /// </summary>
        /// <value>Минимальная дата по системе</value>
        public static DateTime MinSystemDateTime => new DateTime(1900, 1, 1);
    }
}
