/*
 * Maps each exchange area type to a Russian display word for the operational and cash point kinds.
 */
namespace DRADELIN.Base.OperationsExchange
{
    //методы расширения и присвоения строковых значений операционных областей
    public static class OEExtensions
    {
        public static string ToBaseViewRepresentation(this OperationsExchangeTypes instance)
        {
            switch (instance)
            {
                case OperationsExchangeTypes.Operations:
                    return "операционная";
                case OperationsExchangeTypes.CashPoint:
                    return "кассовая";
                // Any other value gets the word for unknown.
                default:
                    return "неизвестно";
            }
        }
    }
}
