/*
 * One column value of a transferred row, found by name or by id; DontExist marks a column left out
 * of the insert.
 */
namespace DRADELIN.Base.Common.TransferData
{
    public class TransferColumn
    {
        public string Property { get; set; } = "";
        public long PropertyId { get; set; } = -1;
        public object Value { get; set; }
        public bool DontExist { get; set; }
    }
}
