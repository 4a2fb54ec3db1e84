/*
 * Provides the generic task data access, bound to the Blobs table.
 */
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.Common.Blobs
{
    public class BlobFactory : DefaultTaskItemsFactory<Blob>
    {
        public BlobFactory()
            : base(Blob.TableName)
        {
        }
    }
}
