/*
 * Turns four client-related enums into Russian display labels for the UI. Each overload is a plain
 * switch over the enum members. Any value not listed, such as an integer cast to the enum outside
 * its members, falls back to the label meaning "unknown".
 */
namespace DRADELIN.Base.Contacts
{
    /// <summary>
    /// Расширение для вывода типов в удобно читаемом виде
    /// </summary>
    public static class ClientTypesExtension
    {
        /// <summary>
        /// Legal status labels: private person, sole proprietor, or legal entity.
        /// </summary>
        public static string ToBaseViewRepresentation(this ClientLegalStatusTypes instance)
        {
            switch (instance)
            {
                case ClientLegalStatusTypes.Person:
                    return "Физическое лицо";
                case ClientLegalStatusTypes.Individual:
                    return "Индивидуальный предприниматель";
                case ClientLegalStatusTypes.Legal:
                    return "Юридическое лицо";
                default:
                    return "Не известно";
            }
        }

        /// <summary>
        /// Loyalty labels run from contact through new and repeat to regular client.
        /// </summary>
        public static string ToBaseViewRepresentation(this ClientLoyaltyStatusTypes instance)
        {
            switch (instance)
            {
                case ClientLoyaltyStatusTypes.Contact:
                    return "Контакт";
                case ClientLoyaltyStatusTypes.NewClient:
                    return "Новый клиент";
                case ClientLoyaltyStatusTypes.RepeatClient:
                    return "Повторный клиент";
                case ClientLoyaltyStatusTypes.RegularClient:
                    return "Постоянный клиент";
                default:
                    return "Не известно";
            }
        }
        
        /// <summary>
        /// Feedback labels describe when the next contact is due: no feedback, overdue, today,
        /// tomorrow, the day after tomorrow, or later.
        /// </summary>
        public static string ToBaseViewRepresentation(this ClientFeedBackStatusTypes instance)
        {
            switch (instance)
            {
                case ClientFeedBackStatusTypes.NonFeedBack:
                    return "Без обратной связи";
                case ClientFeedBackStatusTypes.Overdue:
                    return "Просрочено";
                case ClientFeedBackStatusTypes.Today:
                    return "Сегодня";
                case ClientFeedBackStatusTypes.Tomorrow:
                    return "Завтра";
                case ClientFeedBackStatusTypes.AfterTomorrow:
                    return "Послезавтра";
                case ClientFeedBackStatusTypes.Later:
                    return "Позже";
                default:
                    return "Не известно";
            }
        }

        /// <summary>
        /// Takes the ClientObjectTypes from the Model.Clients namespace by full name. Only contact
        /// and contractor have labels.
        /// </summary>
        public static string ToBaseViewRepresentation(this DRADELIN.Base.Model.Clients.ClientObjectTypes instance)
        {
            switch (instance)
            {
                case Model.Clients.ClientObjectTypes.Contact:
                    return "Контакт";
                case Model.Clients.ClientObjectTypes.Contractor:
                    return "Контрагент";
                default:
                    return "Не известно";
            }
        }
    }
}
