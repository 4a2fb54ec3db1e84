using System.Collections.Generic;

namespace BaseKassaInteraction.Model
{
    /// <summary>
    /// Информация о лице (покупатель, поставщик, представитель).
    /// </summary>
    public class Legal
    {
        /// <summary>
        /// Наименование.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// ИНН.
        /// </summary>
        public string Inn { get; set; }

        /// <summary>
        /// Адрес.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Электронная почта.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Телефоны.
        /// </summary>
        public List<string> Phones1 { get; set; }

        /// <summary>
        /// Дополнительные телефоны.
        /// </summary>
        public List<string> Phones2 { get; set; }
    }
}
