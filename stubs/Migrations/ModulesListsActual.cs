// Stand-in for the module-list migrations of the other version of DRADELIN.Base that DRADELIN.Common registers
// (keys XL.Common.DbMigrations.ModulesLists.Actual.*). Their work is in no file of this build, so
// each refuses: the exception stops the run before the key is recorded as applied.
using System;
using System.Data;

namespace DRADELIN.Common.DbMigrations.ModulesLists
{
	public static class Actual
	{
		public static void InitSearchAndActivitiesLists(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Common.DbMigrations.ModulesLists.Actual.InitSearchAndActivitiesLists is not in this build");
		}

		public static void InitModuleLists(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Common.DbMigrations.ModulesLists.Actual.InitModuleLists is not in this build");
		}

		public static void InitModuleListsForLombard(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Common.DbMigrations.ModulesLists.Actual.InitModuleListsForLombard is not in this build");
		}
	}
}
