using System.Linq;
using DRADELIN.Base.DbMigrations;
using DRADELIN.Common.DbMigrations;
using Xunit;

namespace Back.Tests.CommonMigrations
{
    public class MigrationsManagmentTests
    {
        [Fact]
        public void TheUpdatesAreRegisteredUnderTheirKeysInTheirOrder()
        {
            // The registry is the program's singleton: register into it as the start does, then give back what it held.
            var held = MigrationLManager.Instance.Migrations.ToList();
            MigrationLManager.Instance.Migrations.Clear();
            MigrationsManagment.InitMigrationManger();
            var registered = MigrationLManager.Instance.Migrations.ToList();
            var names = registered.OfType<INamed>().Select(m => m.Name).ToList();
            MigrationLManager.Instance.Migrations.Clear();
            MigrationLManager.Instance.Migrations.AddRange(held);

            Assert.Equal(registered.Count, names.Count);
            Assert.Equal("XL.Base.DBMigrations.Payments.Actual.UpdatePaymentsDescription", names[0]);
            // The collaterals migration (its routine in DRADELIN.Common, its key under XL.Base) is both required and registered.
            Assert.Contains("XL.Base.DbMigrations.Collateral.Actual.IntroduceCollaterals", MigrationsManagment.GetRequiredMigrationNamesForClient());
            Assert.True(names.IndexOf("XL.Base.DbMigrations.Clients.Actual.IntroduceContacts") <
                        names.IndexOf("XL.Base.DbMigrations.Collateral.Actual.IntroduceCollaterals"));
        }
    }
}
