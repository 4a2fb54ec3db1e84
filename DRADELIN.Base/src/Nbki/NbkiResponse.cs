using Newtonsoft.Json;

namespace DRADELIN.Base.Nbki
{
    /// <summary>
    /// Result of a bureau call; Url holds the id of the stored blob with the raw reply, not a web
    /// address.
    /// </summary>
    public class NbkiResponse
    {
        /// <summary>
        /// Ссылка на файл блоба
        /// </summary>
        public string Url { get; set; }
        
        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string Error { get; set; }
        
        /// <summary>
        /// Признак, определяющий признак выполнения запроса без ошибок
        /// </summary>
        [JsonIgnore]
        public bool Succceded => Error == null && !string.IsNullOrEmpty(Url);
    }
}
