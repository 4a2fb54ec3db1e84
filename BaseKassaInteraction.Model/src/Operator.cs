namespace BaseKassaInteraction.Model
{
    /// <summary>
    /// Информация об операторе ККМ.
    /// </summary>
    public class Operator
    {
        /// <summary>
        /// ИД оператора.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Наименование оператора.
        /// </summary>
        public string Name { get; set; }
    }
}
