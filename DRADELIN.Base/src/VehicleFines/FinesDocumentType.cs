/*
 * Each lowercase member carries a Russian display label through DescriptionAttribute, and rawid is
 * labelled ИНН. Because sts is declared first, the zero default is sts.
 */
using System.ComponentModel;

namespace DRADELIN.Base.VehicleFines
{
    public enum FinesDocumentType
    {
        [Description("СТС")]
        sts,

        [Description("ВУ")]
        vu,

        [Description("Паспорт")]
        passport,

        [Description("СНИЛС")]
        snils,

        [Description("ИНН")]
        rawid,

        [Description("Неизвестно")]
        none
    }
}
