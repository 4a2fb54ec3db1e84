/*
 * Keeps one shared, ordered registry of IMigration objects and runs them in registration order.
 * The registry is itself an IMigration, so its Apply calls Apply on every registered entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.DbMigrations
{
    public class MigrationLManager: IMigration
    {
        #region instance

        private static MigrationLManager _instance;

        public static MigrationLManager Instance
        {
            get
            {
                if(_instance == null) _instance = new MigrationLManager();

                return _instance;
            }
        }

        #endregion

        #region props

        /// <summary>
        /// Entries added directly to this list bypass the name and null checks made by Register.
        /// </summary>
        public List<IMigration> Migrations { get; } = new List<IMigration>();

        #endregion

        #region API

        private MigrationLManager()
        {

        }

        public void Register(IMigration migration)
        {
            // Named migrations need a non-empty name that no other named entry already uses;
            // unnamed migrations are added without any duplicate check.
            if (migration is INamed named)
            {
                if (string.IsNullOrEmpty(named.Name)
                    || Migrations.Any(m => (m as INamed)?.Name == named.Name)) throw new ArgumentException(nameof(migration));
            }
            else if (migration == null) throw new ArgumentNullException(nameof(migration));

            Migrations.Add(migration);
        }

        public void Apply()
        {
            // Migrations run in the order they were registered, and an exception from one stops
            // the rest.
            foreach (var migration in Migrations)
            {
                migration.Apply();
            }
        }

        #endregion
    }
}
