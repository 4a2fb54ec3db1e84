/*
 * Maps the two estimation enums to Russian display labels for a base view, giving an empty string
 * for any value without a label.
 */
namespace DRADELIN.Base.CallAnalysis
{
    public static class CallAnalysisExtention
    {
        /// <summary>
        /// Only Agree and Disagree get labels; any other value, including an undefined cast
        /// integer, yields an empty string instead of throwing.
        /// </summary>
        public static string ToBaseViewRepresentation(this DRADELIN.Base.CallAnalysis.Estimation.EstimationManager instance)
        {
            switch (instance)
            {
                case DRADELIN.Base.CallAnalysis.Estimation.EstimationManager.Agree: return "Согласен";
                case DRADELIN.Base.CallAnalysis.Estimation.EstimationManager.Disagree: return "Не согласен";
                default: return "";
            }
        }

        /// <summary>
        /// Bad, Normal and Great each get a label; everything else falls to the empty-string
        /// default.
        /// </summary>
        public static string ToBaseViewRepresentation(this DRADELIN.Base.CallAnalysis.Estimation.EstimationRop instance)
        {
            switch (instance)
            {
                case DRADELIN.Base.CallAnalysis.Estimation.EstimationRop.Bad: return "Плохо";
                case DRADELIN.Base.CallAnalysis.Estimation.EstimationRop.Normal: return "Нормально";
                case DRADELIN.Base.CallAnalysis.Estimation.EstimationRop.Great: return "Отлично";
                default: return "";
            }
        }
    }
}
