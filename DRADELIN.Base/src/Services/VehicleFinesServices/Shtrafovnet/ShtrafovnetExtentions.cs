/*
 * Translates this provider's data into shared forms: a car record becomes a CarCommonInfo, and a
 * FineType becomes the Russian label shown for it.
 */
using DRADELIN.Base.Common.Utils.DateTimes;
using DRADELIN.Base.Services.VehicleFinesServices.Common;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;

namespace DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet
{
    public static class ShtrafovnetExtentions
    {
        public static CarCommonInfo ToCommonCarInfo(this Dto.Car instance)
        {
            // Every status except Archived counts as active, so a newly added status value also
            // reads as active; the Id is stored in its string form.
            return new CarCommonInfo()
            {
                RegNumber = instance.Reg,
                StsNumber = instance.Cert,
                IsActive = instance.Status != CarStatus.Archived,
                ExternalId = instance.Id.ToString(),
            };
        }

        public static string ToBaseStringViewRepresentation(this FineType type)
        {
            // Starts empty, so a FineType outside the three handled cases yields an empty label.
            string res = "";
            switch (type)
            {
                case FineType.Ckad:
                    res = "Платная дорога ЦКАД";
                    break;
                case FineType.Sdkp:
                    res = "Платная дорога СДКП";
                    break;
                case FineType.Fine:
                    res = "Штраф";
                    break;
            }
            return res;
        }
    }
}
