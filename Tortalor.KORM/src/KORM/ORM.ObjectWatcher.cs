/*
 * Exposes one static, publicly assignable ObjectChanged delegate field, shared process-wide.
 */
namespace Tortalor.KORM
{
    public static partial class ORM
    {
        public static class ObjectWatcher
        {
            public static ObjectChanged ObjectChangedEvent;
        }
    }
}
