/*
 * Holds only an empty constructor, with no state or behavior.
 */
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.DbMigrations
{
    class MigrationsEngine
    {
        public MigrationsEngine()
        {
        }
    }
}
