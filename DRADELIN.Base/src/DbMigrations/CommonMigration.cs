/*
 * Defines a run-once migration flow. Apply reads the database version and this migration's
 * recorded applied version inside one transaction. It skips the work if a version is already
 * recorded or the database version is outside the allowed range; otherwise it runs ApplyInternal
 * and then records the database version. Subclasses supply the storage and the body through the
 * four abstract members.
 */
using System;
using System.Data;

namespace DRADELIN.Base.DbMigrations
{
    public abstract class CommonMigration : IMigration, INamed
    {
        public abstract long? GetAppliedVersion(IDbTransaction transaction);
        public abstract long GetVersion(IDbTransaction transaction);
        public abstract void ApplyInternal(IDbTransaction transaction);
        public abstract void SetAppliedVersion(long version, IDbTransaction transaction);

        protected CommonMigration(string name, long? minDbVersion = null, long? maxDbVersion = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            // This is a lifted comparison, so it is false when either bound is null and only two
            // set bounds in reverse order are rejected.
            if (maxDbVersion < minDbVersion)
            {
                throw new ArgumentException();
            }
            Name = name;
            MinDbVersion = minDbVersion;
            MaxDbVersion = maxDbVersion;
        }
        public string Name { get; }

        public long? MinDbVersion { get; }
        public long? MaxDbVersion { get; }

        public void Apply()
        {
            Common.Transactions.TransactionHelper.InTransaction(t =>
            {
                var dbVersion = GetVersion(t);
                var migrationVersion = GetAppliedVersion(t);

                // Both bounds are inclusive: with Min 5 and Max 10, version 5 runs and version 11
                // is skipped.
                if (migrationVersion != null
                    || (MinDbVersion != null && MinDbVersion.Value > dbVersion)
                    || (MaxDbVersion != null && MaxDbVersion.Value < dbVersion))
                {
                    return;
                }

                ApplyInternal(t);
                SetAppliedVersion(dbVersion, t);
            }, null);
        }
    }
}
