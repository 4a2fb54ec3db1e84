/*
 * Checks whether a fine record is usable: it must be non-null, have a non-empty unique fine id,
 * and have both external creation and update timestamps.
 */
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;

namespace DRADELIN.Base.VehicleFines
{

    public static class VehicleFineDataExtension
    {
        /// <summary>
        /// As an extension method it can be called on a null reference, which returns false instead
        /// of throwing.
        /// </summary>
        public static bool IsValid(this VehicleFineData instance)
        {
            if (instance == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(instance.UniqueFineId))
            {
                return false;
            }
            if (!instance.ExternalUpdationDateTime.HasValue)
            {
                return false;
            }
            if (!instance.ExternalCreationDateTime.HasValue)
            {
                return false;
            }
            return true;
        }
    }
}
