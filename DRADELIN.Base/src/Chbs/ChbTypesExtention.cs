/*
 * Maps each ChbTypes export type to the fixed label shown to users, through one extension method,
 * so any value can be written as type.ToBaseViewRepresentation(). The labels are hard-coded here.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.OperationsExchange;

namespace DRADELIN.Base.Chbs
{
    public static class ChbTypesExtention
    {
        /// <summary>
        /// Gives the display name for an export type. Any value without a case, including new enum
        /// members, shows as an empty string, so each new type needs a case here.
        /// </summary>
        public static string ToBaseViewRepresentation(this ChbTypes instance)
        {
            // The result depends only on the enum value, with no lookups or shared state. A value
            // cast from an out-of-range integer falls to default, just like an unlisted member.
            switch (instance)
            {
                case ChbTypes.Equifax:
                    return "Equifax";
                case ChbTypes.FedResurs:
                    return "Федресурс";
                case ChbTypes.ReestrZalogovReg:
                    return "РеестрЗалогов - регистрация";
                case ChbTypes.ReestrZalogovUnReg:
                    return "РеестрЗалогов - снятие обязательств";
                // Case order does not matter to the switch. The FinMonitoring versions are listed
                // starting with 1.4, and each version gets its own label that carries the version
                // number.
                case ChbTypes.FinMonitoring_1_4:
                    return "ФинМониторинг V1.4";
                case ChbTypes.FinMonitoring_1_1:
                    return "ФинМониторинг V1.1";
                case ChbTypes.FinMonitoring_1_2:
                    return "ФинМониторинг V1.2";
                case ChbTypes.FinMonitoring_2_0:
                    return "ФинМониторинг V2.0";
                case ChbTypes.FedResursStop:
                    return "Федресурс - снятие обязательств";
                case ChbTypes.FedResursChange:
                    return "Федресурс - изменение данных";
                case ChbTypes.NBKI_Export:
                    return "Выгрузка НБКИ";
                case ChbTypes.Asscort:
                    return "Аскорт 1С";
                case ChbTypes.NBKI_Export2:
                    return "Выгрузка НБКИ 2.0";
                case ChbTypes.NBKI_Delete:
                    return "Выгрузка НБКИ 2.0 Удаление";
                case ChbTypes.NBKI_Delete_3:
                    return "Выгрузка НБКИ 3.0 Удаление";
                case ChbTypes.NBKI_Export3:
                    return "Выгрузка НБКИ 3.0";
                case ChbTypes.OKB:
                    return "Выгрузка ОКБ";
                case ChbTypes.OKB_Export2:
                    return "Выгрузка ОКБ 2.0";
                // Every listed case returns non-empty text, so callers can detect an unlisted type
                // by testing the result for an empty string.
                default:
                    return "";
            }
        }
    }
}
