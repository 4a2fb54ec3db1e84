/*
 * Loads DocumentData rows and checks whether a document and its latest file still match a snapshot
 * taken earlier. This lets a caller detect that another writer changed or removed the document's
 * current file version in between.
 */
using DRADELIN.Base.Common.FileDatas;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.WPF.Utils.Annotations;
using Newtonsoft.Json;
using System.Data;

namespace DRADELIN.Base.Common.DocumentDatas
{
    public class DocumentDataItemsFactory : DefaultMyVerySmartTaskItemsFactory<DocumentData, long>
    {
        protected override string TableName => DocumentData.TableName;

        /// <summary>
        /// Returns true when there is no earlier document to compare. It returns false when the
        /// document row is gone. Otherwise it compares the current latest FileData, of any
        /// temporary state, with last. Two nulls, or the same instance, count as equal. One null
        /// alone counts as different. Two distinct objects count as equal only when the temporary
        /// flag, MD5 hash, update time and upload time all match.
        /// </summary>
        public bool CheckConsistensy(DocumentData old, FileData last, [NotNull] IDbTransaction transaction)
        {
            if (transaction == null) throw new System.ArgumentNullException(nameof(transaction));
            if (null == old) return true;
            var actual = GetById(old.Id, transaction: transaction);
            if (null == actual) return false;
            var actualData = new FileDataItemsFactory().GetActualFileData(actual.Id, null, transaction);
            if (ReferenceEquals(actualData, last))
                return true;
            if (actualData == null || last == null)
                return false;
            if (actualData.TemporaryFlag == last.TemporaryFlag
                && actualData.Md5Hash == last.Md5Hash
                && actualData.RecordUpdationDateTime == last.RecordUpdationDateTime
                && actualData.UploadDateTime == last.UploadDateTime)
                return true;
            return false;
        }

    }
}
