// Stand-in for the module-filter migrations of the other version of DRADELIN.Base that DRADELIN.Common registers
// (keys XL.Common.DbMigrations.ModuleFilter.Actual.*). Their work is in no file of this build, so
// each refuses: the exception stops the run before the key is recorded as applied.
using System;
using System.Data;

namespace DRADELIN.Common.DbMigrations.ModuleFilter
{
	public static class Actual
	{
		public static void RenameTextFilter(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Common.DbMigrations.ModuleFilter.Actual.RenameTextFilter is not in this build");
		}

		public static void ChangeUsersComboboxes(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Common.DbMigrations.ModuleFilter.Actual.ChangeUsersComboboxes is not in this build");
		}
	}
}
