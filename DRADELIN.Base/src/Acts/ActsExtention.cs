/*
 * Maps each act type to its Russian display title, used in ActInfo.BaseObjectName.
 */
using DRADELIN.Base.Common.Utils.Enums;

namespace DRADELIN.Base.Acts
{
    public static class ActsExtention
    {
        public static string ToBaseViewRepresentation(this ActTypes instance)
        {
            switch (instance)
            {

                case ActTypes.Out:
                    return "Акт передачи авто";
                case ActTypes.In:
                    return "Акт приемки авто";
                case ActTypes.Period:
                    return "Периодический осмотр";
                case ActTypes.Prepare:
                    return "Акт подготовки";
            }
            // Any type not listed above gets an empty title.
            return "";
        }
    }
}
