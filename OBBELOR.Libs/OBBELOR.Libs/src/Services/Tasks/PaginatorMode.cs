namespace OBBELOR.Libs.Services.Tasks
{
    /// <summary>How a TaskFilter reads its page: Query pages inside the SELECT itself.</summary>
    public enum PaginatorMode
    {
        Query = 0
    }
}
