/*
 * One row to transfer: its table, old id, columns and references, plus NewItemId and Error, which
 * are filled in while loading.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Common.TransferData
{
    public class TransferItem
    {
        public string TableName { get; set; } = "";
        public bool IsCoreTable { get; set; } = true;
        public long ItemId { get; set; } = -1;
        public List<DependentProperty> DependentProperties { get; set; } = new List<DependentProperty>();
        public List<TransferColumn> BaseColumns { get; set; } = new List<TransferColumn>();
        public List<TransferColumn> PropertyColumns { get; set; } = new List<TransferColumn>();
        
        /// <summary>
        /// The value -1 means the row is not inserted yet, and references to it then fail.
        /// </summary>
        public long NewItemId { get; set; } = -1;
        public string Error { get; set; } = "";
    }
}
