/*
 * Integer-backed list data source; the explicit values 0, 1 and 2 keep stored numbers stable if
 * members are reordered.
 */
namespace Tortalor.Aquilon2.ClientEnvironment
{
    public enum DataSourceTypes: int
    {
        /// <summary>
        /// Список из внешней БД
        /// </summary>
        ExternalList = 0,
        /// <summary>
        /// Список из внутренней базы
        /// </summary>
        InternalList = 1,
        /// <summary>
        /// Связанные элементы
        /// </summary>
        LinkedItems = 2
    }
}
