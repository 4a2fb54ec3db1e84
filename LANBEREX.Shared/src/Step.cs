namespace LANBEREX.Shared
{
    /// <summary>
    /// Базовый шаг
    /// </summary>
    public class Step
    {
        /// <summary>
        /// Заголовок шага
        /// </summary>
        public string StepTitle = "";
        /// <summary>
        /// Номер шага
        /// </summary>
        public int StepNumber = -1;
    }
}
