/*
 * Turns fine-related enum values, flags and fine records into Russian display strings for views,
 * and fills SMS templates with client and fine data. The enum mappers return a catch-all label for
 * values they don't list. Most record-based getters use null-conditional access and return an
 * "unknown" label when the instance or the value is null. CreateSmsMessageFromTemplate builds name
 * parts from the client's legal type, substitutes placeholders, and shortens the fine link only
 * when the template contains the link placeholder.
 */
using System;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Modules.Configs.VehicleFines;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.VehicleFines.View
{
    public static class VehicleFineExtension
    {
        /// <summary>
        /// Any value other than No and Yes gets the catch-all label; only the Yes label differs
        /// from the linkage and SMS variants below.
        /// </summary>
        public static string ToPaymentStatusViewRepresentation(this BooleanEnum instance)
        {
            switch (instance)
            {
                case BooleanEnum.No:
                    return "Нет";
                case BooleanEnum.Yes:
                    return "Есть";
                default:
                    return "Неважно";
            }
        }

        public static string ToLinkageStatusViewRepresentation(this BooleanEnum instance)
        {
            switch (instance)
            {
                case BooleanEnum.No:
                    return "Нет";
                case BooleanEnum.Yes:
                    return "Да";
                default:
                    return "Неважно";
            }
        }

        public static string ToSmsStatusViewRepresentation(this BooleanEnum instance)
        {
            switch (instance)
            {
                case BooleanEnum.No:
                    return "Нет";
                case BooleanEnum.Yes:
                    return "Да";
                default:
                    return "Неважно";
            }
        }

        /// <summary>
        /// PaidStatuses values outside the four listed cases, including any added later, fall to
        /// the catch-all label.
        /// </summary>
        public static string ToBaseViewRepresentation(this PaidStatuses instance)
        {
            switch (instance)
            {
                case PaidStatuses.Unpaid:
                    return "Не оплачено";
                case PaidStatuses.PartionallyPaid:
                    return "Оплачено частично";
                case PaidStatuses.Paid:
                    return "Оплачено";
                case PaidStatuses.Canceled:
                    return "Отменено";
                default:
                    return "Неважно";
            }
        }

        /// <summary>
        /// Accured is shown as partial payment, and None as unpaid, the same labels the
        /// record-based getters below use.
        /// </summary>
        public static string ToBaseViewRepresentation(this PaymentInternalStatuses instance)
        {
            switch (instance)
            {
                case PaymentInternalStatuses.None:
                    return "Не оплачено";
                case PaymentInternalStatuses.Paid:
                    return "Оплачено";
                case PaymentInternalStatuses.Accured:
                    return "Частично";
                default:
                    return "Неважно";
            }
        }



        public static string GetStatusGibddViewString(this VehicleFine instance)
        {
            // A null instance, a null PaidStatus, or an enum value missing from the switch all
            // reach the final "unknown" label.
            var enm = instance?.PaidStatus;
            if (enm != null)
                switch (enm)
                {
                    case PaidStatuses.Unpaid:
                        return "Не оплачено";
                    case PaidStatuses.Paid:
                        return "Оплачено";
                    case PaidStatuses.PartionallyPaid:
                        return "Оплачено частично";
                    case PaidStatuses.Canceled:
                        return "Отменено";
                }

            return "Неизвестно";
        }

        public static string GetPaymentInternalStatusViewString(this VehicleFine instance)
        {
            // Same mapping as the PaymentInternalStatuses enum extension, except that null or
            // unlisted values yield the "unknown" label instead of the catch-all.
            var enm = instance?.PaymentInternalStatus;
            if (enm != null)
                switch (enm)
                {
                    case PaymentInternalStatuses.None:
                        return "Не оплачено";
                    case PaymentInternalStatuses.Paid:
                        return "Оплачено";
                    case PaymentInternalStatuses.Accured:
                        return "Частично";
                }

            return "Неизвестно";
        }


        /// <summary>
        /// Applies the same PaymentInternalStatus mapping to a different type that exposes that
        /// property.
        /// </summary>
        public static string GetPaymentInternalStatusViewString(this Geovisor.Kenejda.KenejdaSrv instance)
        {
            var enm = instance?.PaymentInternalStatus;
            if (enm != null)
                switch (enm)
                {
                    case PaymentInternalStatuses.None:
                        return "Не оплачено";
                    case PaymentInternalStatuses.Paid:
                        return "Оплачено";
                    case PaymentInternalStatuses.Accured:
                        return "Частично";
                }

            return "Неизвестно";
        }

        public static string GetHasClientPaymentViewString(this VehicleFine instance)
        {
            // A null instance or null PaymentCode becomes -1, so only a strictly positive code
            // counts as a client payment; 0 and negative codes read as none.
            if (0 < (instance?.PaymentCode??-1))
                return "Есть";

            return "Нет";
        }

      

        public static string GetHasCompanyPaymentViewString(this VehicleFine instance)
        {
            
            // Comparing with true treats a null instance or a null flag as unpaid.
            if (instance?.IsCompanyPaid == true)
                return "Оплачено";

            return "Не оплачено";
        }

        public static string GetSmsStateViewString(this VehicleFine instance)
        {
            // This getter dereferences instance directly, so it needs a non-null fine.
            if (instance.IsSmsToClientSended)
            {
                // A sent flag with a positive SmsTaskId means a real SMS went out; a sent flag
                // with no task id means the client was informed by another route.
                if (instance.SmsTaskId > 0)
                    return "Отправлено СМС-уведомление";
                else
                    return "Клиент проинформирован о штрафе иным способом";
            }
            else
                return "Не отправлялось";
        }

        /// <summary>
        /// False maps to the automatic label and true to the manual one.
        /// </summary>
        public static string GetDontAutoBindViewString(this bool instance)
        {
            if (instance == false)
                return "Авто";
            else
                return "Вручную";

        }


        public static string CreateSmsMessageFromTemplate(this VehicleFine instance, DRADELIN.Base.Clients.ClientInfo client, string template)
        {
            
            // For persons and individuals, fio becomes first name plus middle name and firstname
            // the first name alone; other legal types use DisplayName and leave firstname empty.
            var fio = "";
            var firstname = "";
            if ((client.LegalClientType == ClientLegalStatusTypes.Person) || (client.LegalClientType == ClientLegalStatusTypes.Individual))
            {
                if (!string.IsNullOrEmpty(client.FIO?.FirstName))
                {
                    // Only the first name is trimmed: FirstName " X " with MiddleName "Y" yields
                    // fio "X Y" and firstname "X". An empty first name skips the middle name
                    // entirely.
                    fio = client.FIO?.FirstName.Trim();
                    firstname = fio;
                    if (!string.IsNullOrEmpty(client.FIO?.MiddleName))
                    {
                        if (!string.IsNullOrEmpty(fio))
                            fio += " ";

                        fio += client.FIO?.MiddleName;
                    }
                }

            }
            else
                fio = client.DisplayName;


            // A missing phone list or first phone replaces the phone placeholder with an empty
            // string rather than leaving it in the text.
            template = template.Replace("%клиент:телефон-цифры%", client.Phones?.FirstPhone?.ClearingPhone ?? "");
            template = template.Replace("%имя отчество%", fio);
            template = template.Replace("%имя%", firstname);
            // Each Replace call substitutes every occurrence of its placeholder, so a placeholder
            // may appear several times in the template.
            template = template.Replace("%клиент:Id%", client.ID.ToString());
            // The shortening call runs only when the link placeholder is present; an empty
            // LinkToServerUrl clears the placeholder instead of shortening anything.
            if (template.IndexOf("%fineUrl%")>-1)
             {
                var s = instance.LinkToServerUrl;
                if (!string.IsNullOrEmpty(s))
                {
                    s = DRADELIN.Services.ShortLink.LSGD.GetShortLink(s);
                    template = template.Replace("%fineUrl%", s);
                }
                else
                    template = template.Replace("%fineUrl%", "");
            }

            // Placeholders the method does not know stay in the returned text unchanged.
            return template;
        }
        
    }
}
