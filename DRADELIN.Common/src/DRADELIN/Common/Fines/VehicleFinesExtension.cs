/*
 * Extension methods connect a vehicle fine to a vehicle collateral in both directions. GetVehicle
 * loads the vehicle stored under the fine's VehicleCode within a transaction. SetVehicle writes a
 * vehicle's Id and MainField2 back onto the fine.
 */
using System.Data;
using RennoLio;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.VehicleFines;

namespace DRADELIN.Common.Fines
{
    public static class VehicleFinesExtension
    {
        public static CollateralAuto GetVehicle(this VehicleFine instance, IDbTransaction transaction = null)
        {
            if (instance == null)
                return null;
            //Чтобы не тянуть за собой куча полей - работаем как-бы с простым объектом, не используя много зависимостей.
            var factory = new CollateralItemsFactory();
            // The lookup runs with the caller's transaction passed through. The "as" cast gives
            // null instead of throwing when the item found under VehicleCode is not a
            // CollateralAuto.
            return TransactionHelper.InTransaction(t => factory.GetById(instance.VehicleCode, t) as CollateralAuto, transaction);
        }

        public static void SetVehicle(this VehicleFine instance, CollateralAuto vehicle)
        {
            if (instance == null)
                return;
            // A null vehicle clears the link: VehicleCode becomes -1 and VehicleName becomes an
            // empty string.
            instance.VehicleCode = vehicle?.Id ?? -1;
            instance.VehicleName = vehicle?.MainField2 ?? "";
        }
    }
}
