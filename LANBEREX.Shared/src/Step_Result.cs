using System.Collections.Generic;

namespace LANBEREX.Shared
{
    /// <summary>
    /// Шаг результатов осмотра
    /// </summary>
    public class Step_Result : Step
    {
        /// <summary>
        /// Коллекция разных шагов
        /// </summary>
        public Dictionary<string, Step> OtherSteps = new Dictionary<string, Step>();

        /// <summary>
        /// Конструктор
        /// </summary>
        public Step_Result()
        {
            // The last step; OtherSteps is keyed by string, with no key scheme fixed here, and a
            // duplicate key passed to Add throws.
            StepNumber = 3;
            StepTitle = "Результаты осмотра";
        }
    }
}
