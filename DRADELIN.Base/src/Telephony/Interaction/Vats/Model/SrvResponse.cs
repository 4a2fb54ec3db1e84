namespace DRADELIN.Base.Telephony.Interaction.Vats.Model {
    /// <summary>
    /// Base server response; lowercase names match the JSON fields as they stand.
    /// </summary>
    public class SrvResponse {

        /// <summary>
        /// текст ошибки, если таковая была
        /// </summary>
        public string error { get; set; }

        /// <summary>
        /// статус результата запроса
        /// </summary>
        public int state { get; set; }

    }
}
