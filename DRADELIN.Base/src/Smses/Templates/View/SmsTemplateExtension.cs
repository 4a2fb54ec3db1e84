/*
 * Turns an SMS template type into a Russian display label. The non-nullable and template overloads
 * both lead into the nullable switch, so the labels are kept in one place. A null template gives
 * null, while a null or unlisted type gives an empty string.
 */
namespace DRADELIN.Base.Smses.Templates.View
{
    public static class SmsTemplateExtension
    {
        static public string GetFrendlySmsTemplateTypeName(this SmsTemplateTypes? instance)
        {
            switch (instance)
            {
                case SmsTemplateTypes.None:
                    return "Общий шаблон";
                case SmsTemplateTypes.Personal:
                    return "Шаблон персональной рассылки";
                case SmsTemplateTypes.Mass:
                    return "Шаблон групповой рассылки";
                case SmsTemplateTypes.UserEvent:
                    return "Уведомление сотруднику";
                case SmsTemplateTypes.ClientEvent:
                    return "Уведомление клиенту";
                // Catches a null type and any enum value not listed above.
                default:
                    return "";
            }
        }
        static public string GetFrendlySmsTemplateTypeName(this SmsTemplateTypes instance)
        {
            // The cast selects the nullable overload, so this call does not recurse into itself.
            return ((SmsTemplateTypes?)instance).GetFrendlySmsTemplateTypeName();
        }
        static public string GetFrendlySmsTemplateTypeName(this SmsTemplate instance)
        {
            if (instance==null)
                return null;
            return GetFrendlySmsTemplateTypeName(instance.TemplateType);
        }

    }

}
