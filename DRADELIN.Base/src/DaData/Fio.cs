using Newtonsoft.Json;

namespace DRADELIN.Base.DaData
{
    /// <summary>
    /// The name-parsing result returned by the DaData service. The JSON names follow that API.
    /// Every field defaults to an empty string rather than null, so a missing field reads as "".
    /// </summary>
    public class Fio
    {
        [JsonProperty(PropertyName = @"source")]
        public string Source { get; set; } = "";

        [JsonProperty(PropertyName = @"result")]
        public string Result { get; set; } = "";

        /// <summary>
        /// Родительный падеж
        /// </summary>
        [JsonProperty(PropertyName = @"result_genitive")]
        public string ResultGenitive { get; set; } = "";

        /// <summary>
        /// Дательный падеж
        /// </summary>
        [JsonProperty(PropertyName = @"result_dative")]
        public string ResultDative { get; set; } = "";

        /// <summary>
        /// Творительный падеж
        /// </summary>
        [JsonProperty(PropertyName = @"result_ablative")]
        public string ResultAblative { get; set; } = "";

        [JsonProperty(PropertyName = @"surname")]
        public string Surname { get; set; } = "";

        [JsonProperty(PropertyName = @"name")]
        public string Name { get; set; } = "";

        [JsonProperty(PropertyName = @"patronymic")]
        public string Patronymic { get; set; } = "";

        [JsonProperty(PropertyName = @"gender")]
        public string Gender { get; set; } = "";

        /// <summary>
        /// Параметр результата очистки:
        /// «0» распознано.
        /// «1» распознано с допущениями.
        /// «2» ошибки в написании или имя/фамилия/отчество не во всех полях.
        /// Пустое значение API не сможет распознать ФИО, т.е. пользователь ввел ФИО в неверном формате, не на кириллице или ввел бессмысленные символы
        /// </summary>
        [JsonProperty(PropertyName = @"qc")]
        public string Qc { get; set; } = "";
    }
}
