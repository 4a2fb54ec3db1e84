// Stand-in for three settings migrations of the other version of DRADELIN.Base that DRADELIN.Common registers on
// DRADELIN.Base.DbMigrations.Config.Actual (compiled into DRADELIN.Base, which holds the rest of that class).
// Their work is in no file of this build (deal types carry no code of their own; which clients
// flag and which title text are not known), so each refuses: the exception stops the run before
// the key is recorded as applied.
using System;
using System.Data;

namespace DRADELIN.Base.DbMigrations.Config
{
	public static partial class Actual
	{
		public static void ResetClientsFlag(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Base.DbMigrations.Config.Actual.ResetClientsFlag is not in this build");
		}

		public static void FixProgrammTitle(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Base.DbMigrations.Config.Actual.FixProgrammTitle is not in this build");
		}

		public static void CheckingDuplicateCodesInDealTypes(IDbTransaction transaction = null)
		{
			throw new NotSupportedException("migration XL.Base.DbMigrations.Config.Actual.CheckingDuplicateCodesInDealTypes is not in this build");
		}
	}
}
