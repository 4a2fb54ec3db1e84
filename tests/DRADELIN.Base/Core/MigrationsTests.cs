/*
 * Tests the migration registry singleton: registration rejects a duplicate name, an empty name and
 * null, and Apply runs registered migrations in the order they were registered.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.DbMigrations;
using Xunit;

namespace Back.Tests.Base.Core
{
    // The registry is one for the program: the tests that fill it run one after another.
    public class MigrationsTests
    {
        /// <summary>
        /// Records its name in the shared log when applied, so the log shows the order Apply used.
        /// </summary>
        private class NamedMigration : IMigration, INamed
        {
            private readonly List<string> _log;
            public NamedMigration(string name, List<string> log) { Name = name; _log = log; }
            public string Name { get; }
            public void Apply() => _log.Add(Name);
        }

        [Fact]
        public void MigrationsApplyInRegistrationOrderAndNamesAreUnique()
        {
            var log = new List<string>();
            // A fresh prefix keeps these names apart from anything else already registered in the
            // shared instance.
            var prefix = Guid.NewGuid().ToString("N");
            var manager = MigrationLManager.Instance;
            // "-b" goes in before "-a", so the expected order can't come from sorting by name.
            manager.Register(new NamedMigration(prefix + "-b", log));
            manager.Register(new NamedMigration(prefix + "-a", log));

            Assert.Throws<ArgumentException>(() => manager.Register(new NamedMigration(prefix + "-a", log)));
            Assert.Throws<ArgumentException>(() => manager.Register(new NamedMigration("", log)));
            Assert.Throws<ArgumentNullException>(() => manager.Register(null));

            manager.Apply();
            // Only entries with this prefix are compared, because Apply also runs whatever else
            // was registered.
            Assert.Equal(new[] { prefix + "-b", prefix + "-a" }, log.FindAll(n => n.StartsWith(prefix)));
        }
    }
}
