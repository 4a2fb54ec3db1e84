/*
 * Queries FileData rows of one document and stores a file version with or without its body.
 * CreateFilter turns the document id, temporary flag, sort and paging into a filter. The version
 * helpers sort by FileVersion descending, so the first row is the latest version. Upload decides
 * between insert and update and between writing or re-writing the blob, and relies on FileData's
 * hooks and blob methods within one transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common.DocumentBlobs;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Common.FileDatas
{
    public class FileDataItemsFactory: DefaultMyVerySmartTaskItemsFactory<FileData, long>
    {
        protected override string TableName => "FileData";

        /// <summary>
        /// The document id and temporary conditions are appended to one string builder that then
        /// joins AdditionalFilter. The sort is applied only when an order is specified and the
        /// column name passes IsSafeColumnName. Otherwise the sort is dropped without error. For
        /// example, "FileVersion" with Descending gives " order by FileVersion desc". Skip and Take
        /// are set only when given.
        /// </summary>
        public virtual MyTaskFilter CreateFilter(string sortColumn, SortOrder sortOrder, int? skip, int? take, 
            long documentId, bool? temporary)
        {
            var result = NewFilter;
            var sb = new System.Text.StringBuilder();
            AppendFilter(result, sb, documentId, null, OldTasks.Conditions.Equal, nameof(FileData.DocumentId), nameof(FileData.DocumentId));
            AppendFilter(result, sb, temporary, null, OldTasks.Conditions.Equal, nameof(FileData.TemporaryFlag), nameof(FileData.TemporaryFlag));
            result.AdditionalFilter += sb;
            if (SortOrder.Unspecified != sortOrder && !string.IsNullOrEmpty(sortColumn) && IsSafeColumnName(sortColumn))
            {
                var sortOrderString = SortOrder.Ascending == sortOrder ? "asc" : "desc";
                result.OrderQuery = $" order by {sortColumn} {sortOrderString}";
            }
            if (skip.HasValue)
                result.Skip = skip.Value;
            if (take.HasValue)
                result.Take = take.Value;
            return result;
        }

        /// <summary>
        /// Accepts names starting with a letter or underscore, followed by letters, digits,
        /// underscores or dots. "t.FileVersion" passes, but "FileVersion desc" fails because of the
        /// space, so such a column is not used for sorting.
        /// </summary>
        private static bool IsSafeColumnName(string column)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(column, @"^[A-Za-z_][A-Za-z0-9_\.]*$");
        }

        public virtual IEnumerable<FileData> GetItems(string sortColumn, SortOrder sortOrder, int? skip, int? take, 
            long documentId, bool? temporary, IDbTransaction transaction)
        {
            return GetByFilter(CreateFilter(sortColumn, sortOrder, skip, take, documentId, temporary), transaction);
        }

        public IEnumerable<FileData> GetDocumentVersions(long documentId, bool? temporary, IDbTransaction transaction)
        {
            return GetItems(nameof(FileData.FileVersion), SortOrder.Descending, null, null, documentId, temporary, transaction);
        }

        /// <summary>
        /// Skip 0, take 1 on FileVersion descending yields the highest version, or null when the
        /// document has none matching the temporary filter.
        /// </summary>
        public FileData GetActualFileData(long documentId, bool? temporary, IDbTransaction transaction)
        {
            return GetItems(nameof(FileData.FileVersion), SortOrder.Descending, 0, 1, documentId, temporary, transaction).FirstOrDefault();
        }


        /// <summary>
        /// Returns null when there is no matching version; otherwise it downloads that version's
        /// blob in the same transaction.
        /// </summary>
        public byte[] GetActualBody(long documentId, bool? temporary, IDbTransaction transaction)
        {
            return TransactionHelper.InTransaction(t => GetActualFileData(documentId, temporary, t)?.DownloadData(t), transaction);
        }

	    /// <summary>
	    /// For a stored row with a body, it re-writes the blob if one exists and otherwise uploads
	    /// it; both paths also save the row. Without a body, only the row is saved. A new row is
	    /// added first so it has its Id, and then it is saved, with the blob written first when a
	    /// body is given.
	    /// </summary>
	    public void Upload([NotNull]FileData data, byte[] body, bool needBody, [NotNull]IDbTransaction transaction)
	    {
	        if (data == null) throw new System.ArgumentNullException(nameof(data));
	        if (null == body && needBody) throw new System.ArgumentNullException(nameof(body));
	        if (transaction == null) throw new System.ArgumentNullException(nameof(transaction));
           
	        var factory = new FileDataItemsFactory();
	        if (factory.CheckById(data.Id, transaction))
	        {
	            if (needBody)
	            {
                    if (data.BodyExists(transaction))
                        data.ReloadData(body, transaction);
                    else
                        data.UploadData(body, transaction);
                }
	            else
	                data.Update(transaction);
            }
	        else
	        {
                factory.Add(data, transaction);
	            if (needBody)
	                data.UploadData(body, transaction);
	            else
                    data.Update(transaction);
	        }
		}
    }
}
