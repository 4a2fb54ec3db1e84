/*
 * Holds one-off vehicle data migrations and a photo property size step. Each runs inside
 * TransactionHelper.InTransaction with an optional outer transaction. The vehicle steps load
 * records through VehicleItemsFactory and write each one back with Modify in the same transaction.
 * FixPhotosSize instead calls CoreValues helpers for three catalogs.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Auto;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.DBMigrations.Auto
{
    public class Actual
    {
        public static void InitMilleageUpdatingDateTime(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {

                var factory = new VehicleItemsFactory();
                var filter = factory.CreateNewFilter();

                foreach (var vehicle in factory.GetByFilter(filter, t))
                {
                    // UtcNow is read per vehicle, so stamps differ by the loop's running time
                    // rather than being one shared instant.
                    vehicle.MilleageAndFuelCountUpdatingDateTime = DateTime.UtcNow;
                    factory.Modify(vehicle, t);
                }

            }, transaction);
        }

        public static void InitMilleageNextTo(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                var factory = new VehicleItemsFactory();
                var filter = factory.CreateNewFilter();

                foreach (var vehicle in factory.GetByFilter(filter, t))
                {
                    // Milleage is assigned to itself, so its value does not change. Any effect of
                    // this step comes from the property setter and from Modify rewriting the
                    // record.
                    vehicle.Milleage = vehicle.Milleage;
                    factory.Modify(vehicle, t);
                }

            }, transaction);
        }

        public static void FixOsagoKasko(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {

                var factory = new VehicleItemsFactory();
                var all = factory.GetAll(t);

                foreach (var vehicle in all)
                {
                    // The same self-assignment as in InitMilleageNextTo, applied to both OSAGO and
                    // KASKO before each vehicle is written back.
                    vehicle.OSAGO = vehicle.OSAGO;
                    vehicle.KASKO = vehicle.KASKO;
                    factory.Modify(vehicle, t);
                }

            }, transaction);
        }

        public static void FixPhotosSize(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                // For each of the catalog numbers 12, 11 and 14, the id of its "photos" property
                // is looked up. That id is then passed to ExecFixSizeCommand with 0 as the third
                // argument.
                var propertyId = CoreValues.GetPropertyId(12, "photos");

                CoreValues.ExecFixSizeCommand(12, propertyId, 0, t);

                propertyId = CoreValues.GetPropertyId(11, "photos");

                CoreValues.ExecFixSizeCommand(11, propertyId, 0, t);

                propertyId = CoreValues.GetPropertyId(14, "photos");

                CoreValues.ExecFixSizeCommand(14, propertyId, 0, t);

            }, transaction);
        }
    }
}
