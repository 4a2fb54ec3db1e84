/*
 * Returns a vehicle's state registration number in one case chosen by configuration: upper case
 * only when GosNumberUpperCase is exactly "1", otherwise lower case. It returns null when the data
 * or its number is missing.
 */
using RennoLio;
using static DRADELIN.Base.Config;
using DRADELIN.Base.Collaterals.Vehicle;

namespace DRADELIN.Common.Helpers
{
    public static class VehicleHelper
    {
        public static string GetGosNumber(this CollateralAutoData instance)
        {
            if (instance?.GosNumber == null)
                return null;

            // Раскладку в верхний и нижний регистр система не умет делать
            if (RennoLio.Config.GosNumberUpperCase == "1")
                return instance.GosNumber.ToUpper();

            return instance.GosNumber.ToLower();
        }
    }
}
