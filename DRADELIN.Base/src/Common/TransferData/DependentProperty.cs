namespace DRADELIN.Base.Common.TransferData;

public class DependentProperty
{
    /// <summary>
    /// Может быть как id так и name в зависимости от источника
    /// </summary>
    public string Property { get; set; } = "";
    /// <summary>
    /// -1 marks that no id is set.
    /// </summary>
    public long PropertyId { get; set; } = -1;
    public string NestedPath { get; set; } = "";
    public string TableName { get; set; } = "";
    public bool IsNested { get; set; } = false;
}
