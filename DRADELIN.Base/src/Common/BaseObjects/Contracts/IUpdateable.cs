using System.Data;
using System.Text;

namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
    /// <summary>
    /// Управление обновлениями объекта
    /// </summary>
    public interface IUpdateable
    {
        /// <summary>
        /// Обновить объект
        /// </summary>
        /// <param name="transaction">Транзакция</param>
        /// <param name="operationLog">Лог операций, выполняемых при обновлении объекта</param>
        /// <returns>Истина, если успешно; Ложь - в противном случае</returns>
        bool Update(IDbTransaction transaction = null, StringBuilder operationLog = null);
    }
}
