/*
 * Maps each calculation event type to its Russian display text; a value not listed gets an empty
 * string.
 */
namespace DRADELIN.Base.AddServices
{
    public static class AddServicesExtention
    {
        public static string ToBaseViewRepresentation(this AddCalculationEventTypes instance)
        {
            switch (instance)
            {
                // Separate cases cover combined kinds such as OpenProlong and OpenClose; AllEvents
                // has its own text.
                case AddCalculationEventTypes.Open:
                    return "Открытие договора";
                case AddCalculationEventTypes.Prolong:
                    return "Продление договора";
                case AddCalculationEventTypes.OpenProlong:
                    return "Открытие и продление";
                case AddCalculationEventTypes.Close:
                    return "Закрытие договора";
                case AddCalculationEventTypes.AllEvents:
                    return "Любая операция";
                case AddCalculationEventTypes.OpenClose:
                    return "Открытие и закрытие";
            }
            return "";
        }
    }
}
