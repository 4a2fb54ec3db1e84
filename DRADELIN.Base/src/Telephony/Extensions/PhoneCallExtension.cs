/*
 * Extension helpers that pick the two sides of a PhoneCall by its direction, and turn calls and
 * related enums into display strings and short codes. GetExternalName builds on GetExternalNumber.
 * Both number getters return null for a null call, for a direction other than inbound or outbound,
 * or for a missing number record.
 */
using System;
using DRADELIN.Phone;

namespace DRADELIN.Base.Telephony.Extensions
{
    public static class PhoneCallExtension
    {
        public static Tuple<PhoneNumber, bool> GetInternalNumber(this PhoneCall instance)
        {
            // On an inbound call the internal side is the To record and the external side the From
            // record, outbound swaps them, and GetExternalNumber mirrors this.
            switch (instance?.CallDirection)
            {
                case MangoCalls.Common.CallDirections.Inbound:
                    return instance?.ToNumberRecord?.ClearingNumber;
                case MangoCalls.Common.CallDirections.Outbound:
                    return instance?.FromNumberRecord?.ClearingNumber;
                default:
                    return null;
            }
        }
        public static Tuple<PhoneNumber, bool> GetExternalNumber(this PhoneCall instance)
        {
            switch (instance?.CallDirection)
            {
                case MangoCalls.Common.CallDirections.Inbound:
                    return instance?.FromNumberRecord?.ClearingNumber;
                case MangoCalls.Common.CallDirections.Outbound:
                    return instance?.ToNumberRecord?.ClearingNumber;
                default:
                    return null;
            }
        }

        public static string GetExternalName(this PhoneCall instance, bool withNumber, bool mask)
        {
            var name = instance?.ClientName ?? "";
            // The number is used only when withNumber is set and the call has no client name;
            // otherwise the name, or an empty string, is returned.
            if (withNumber && string.IsNullOrEmpty(name))
            {
                var externalNumber = instance?.GetExternalNumber();
                // externalNumber may be null here and is still passed to the formatting extension,
                // and an empty result from it becomes "Неизвестно".
                name = mask
                    ? externalNumber.ToMaskedNumber()
                    : externalNumber.ToFormatedNumber();
                name = string.IsNullOrEmpty(name) ? "Неизвестно" : name;
            }

            return name;
        }

        public static string GetDirectionString(this PhoneCall instance)
        {
            // A null call falls to the default label, as does any other direction.
            switch (instance?.CallDirection)
            {
                case MangoCalls.Common.CallDirections.Inbound:
                    return "входящий";
                case MangoCalls.Common.CallDirections.Outbound:
                    return "исходящий";
                default:
                    return "неизвестно";
            }
        }

        public static string ToBaseViewRepresentation(this AlreadyExistPhoneVariants instance, bool isClientExist)
        {
            switch(instance)
            {
                case AlreadyExistPhoneVariants.ChangeClient:
                    // Only ChangeClient depends on isClientExist, choosing between replacing the
                    // current client and filling in an existing one; unlisted values give an empty
                    // string.
                    return isClientExist ? "заменить на существующего клиента" : "подставить существующего клиента";
                case AlreadyExistPhoneVariants.LeaveUnchanged:
                    return "оставить без изменений";
                case AlreadyExistPhoneVariants.SaveAsContactPerson:
                    return "добавить как контактное лицо";
                case AlreadyExistPhoneVariants.SavePhoneNoMatter:
                    return "сохранить как личный номер клиента";
                default:
                    return string.Empty;
            }
        }

        public static string ToBaseViewRepresenatation(this TypeLineNumberAlias instance)
        {
            switch(instance)
            {
                case TypeLineNumberAlias.Telephony:
                    return "Телефония";

                case TypeLineNumberAlias.MessangerWhatsapp:
                    return "Мессенджер WhatsApp";

                case TypeLineNumberAlias.MessangerTelegram:
                    return "Мессенджер Telegram";

                // Unlisted line types give an empty string.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Unlike the other helpers this reads instance directly, so a null call throws. The result
        /// is direction, underscore, status: an inbound missed call gives in_fail, and an unknown
        /// direction with an unlisted status gives just _.
        /// </summary>
        public static string GetDirectionAndStatusCode(this PhoneCall instance)
        {
            var direction = "";
            if (instance.CallDirection == MangoCalls.Common.CallDirections.Inbound) direction = "in";
            else if (instance.CallDirection == MangoCalls.Common.CallDirections.Outbound) direction = "out";

            var status = "";
            switch (instance.ConnectionStatus)
            {
                case CallConnectionStatus.SuccessfulConnection:
                    status = "success"; break;
                case CallConnectionStatus.MissedCall:
                    status = "fail"; break;
                case CallConnectionStatus.ClientUnavailable:
                    status = "warning"; break;
            }

            return direction + "_" + status;
        }
    }
}
