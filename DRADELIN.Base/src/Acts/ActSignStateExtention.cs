/*
 * Maps each act signature state to the Russian label shown in the base view.
 */
namespace DRADELIN.Base.Acts
{
    public static class ActSignStateExtention
    {
        public static string ToBaseViewRepresentation(
            this ActSignState instance)
        {
            switch (instance)
            {
                case ActSignState.Unknown:
                    return "Неизвестно";
                case ActSignState.NotSigned:
                    return "Не подписан клиентом";
                case ActSignState.SignedDigit:
                    return "Подписан клиентом электронно";
                case ActSignState.SignedPaper:
                    return "Подписан клиентом на бумаге";
                // Values outside the four named cases give an empty string instead of an
                // exception.
                default:
                    return "";
            }
        }
    }
}
