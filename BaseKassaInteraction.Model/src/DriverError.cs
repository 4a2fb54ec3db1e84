namespace BaseKassaInteraction.Model
{
    /// <summary>
    /// Струкура ошибки драйвера кассы.
    /// </summary>
    public struct DriverError
    {
        /// <summary>
        /// Код ошибки драйвера.
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Описание ошибки драйвера.
        /// </summary>
        public string Description { get; set; }
    }
}
