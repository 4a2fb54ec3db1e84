using System.Collections.Generic;

namespace BaseKassaInteraction.Model.Positions
{
    /// <summary>
    /// Информация о поставщике.
    /// </summary>
    public class Supplier : Legal
    {
        /// <summary>
        /// Дополнительные ИНН.
        /// </summary>
        public List<string> AdditionalNames { get; set; }

        /// <summary>
        /// Данные о поставщике.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Преобразует обьект в массив байт.
        /// </summary>
        public byte[] GetData()
        {
            // This always returns null and ignores Data and AdditionalNames. Callers must handle a
            // null result.
            return null;
        }
    }
}
