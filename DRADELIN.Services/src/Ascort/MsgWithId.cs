using System;
using Newtonsoft.Json;

namespace DRADELIN.Services.Ascort
{
    /// <summary>
	/// Информация о сообщении
	/// </summary>
    public class MsgWithId
    {
        /// <summary>
        /// Внутренний индетификтаор
        /// </summary>
        public Int64 MsgID { get; set; }

        /// <summary>
        /// Вид сообщения
        /// </summary>
        public String MsgType { get; set; }

        /// <summary>
        /// Xml-представление информации
        /// </summary>
        [JsonIgnore]
        public String XmlFormat { get; set; }
    }
}
