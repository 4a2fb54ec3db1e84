/*
 * Exposes one static, publicly assignable ObjectUpdated delegate field, shared process-wide.
 */
namespace Tortalor.KORM
{
    public static partial class ORM
    {
        public static class ObjectAutoUpdater
        {
            public static ObjectUpdated ObjectUpdatedEvent;
        }
    }
}
