namespace DRADELIN.Base.Nbki.Models.GUTDF
{
    /// <summary>
    /// Контейнер данных запроса
    /// </summary>
    public class Data
    {
        #region Конструктор
        /// <summary>
        /// Empty constructor kept so XmlSerializer can create the container; it needs a public
        /// parameterless one.
        /// </summary>
        public Data()
        {
        }
        #endregion
    }
}
