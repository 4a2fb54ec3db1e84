// Stand-in for the module migrations of the other version of DRADELIN.Base, which this
// DRADELIN.Base does not have (keys XL.Base.DbMigrations.Modules.Actual.*), registered by DRADELIN.Common. Their work is
// in no file of this build, so each refuses: the exception stops the run before the key is
// recorded as applied.
using System;
using System.Data;

namespace DRADELIN.Base.DbMigrations.Modules
{
	public static class Actual
	{
		public static void UpdateRequestsFilters(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Base.DbMigrations.Modules.Actual.UpdateRequestsFilters is not in this build");
		}

		public static void MigrateCustomTabs(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Base.DbMigrations.Modules.Actual.MigrateCustomTabs is not in this build");
		}

		public static void FixMigrateCustomTabs(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Base.DbMigrations.Modules.Actual.FixMigrateCustomTabs is not in this build");
		}

		public static void InitSearchCalculations(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Base.DbMigrations.Modules.Actual.InitSearchCalculations is not in this build");
		}
	}
}
