/*
 * Binds the migration flow to concrete storage. The applied marker is a config value keyed by
 * Name, and the database version is parsed from the DataBaseVersion system setting.
 */
using System;
using System.Data;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.DbMigrations
{
    public class CoreMigration : ActionMigration
    {
        public CoreMigration(Action<IDbTransaction> action, string name, long? minDbVersion = null, long? maxDbVersion = null)
            : base(action, name, minDbVersion, maxDbVersion)
        {

        }

        public override long? GetAppliedVersion(IDbTransaction transaction)
        {
            // The marker is keyed by Name, so two migrations sharing a name share one marker and
            // the later one is skipped.
            return DBMigrations.ConfigManager.GetLongValue(Name, transaction);
        }

        public override long GetVersion(IDbTransaction transaction)
        {
            return long.Parse(DbInfo.GetValue("SystemSettings", "DataBaseVersion", transaction));
        }

        public override void SetAppliedVersion(long version, IDbTransaction transaction)
        {
            DBMigrations.ConfigManager.SetLongValue(Name, version, transaction);
        }
    }
}
