using System.Data;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Locking
{
    /// <summary>Общий интерфейс менеджера блокировок</summary>
    public interface ILockManager
    {
        /// <summary>Устанавливает блокировку на объект основной БД (с проверкой блокировки)</summary>
        /// <param name="userId">Id сотрудника, который производит блокировку</param>
        /// <param name="userName">ФИО сотрудника</param>
        /// <param name="lockedObjectType">Тип объекта, для которого устанавливается блокировка</param>
        /// <param name="lockedObjectId">Id объекта, для которого устанавливается блокировка</param>
        /// <param name="forceLock">Принудительная установка блокировки (снятие блокировки другим пользователем)</param>
        /// <param name="transaction">Транзакция</param> 
        void LockObject(long userId, string userName, BaseObjectTypes lockedObjectType, long lockedObjectId, bool forceLock, out Locking locking, out bool selfLockingSuccessful, IDbTransaction transaction = null);

        /// <summary>Устанавливает блокировку на объект основной БД</summary>
        /// <param name="userId">Id сотрудника, который производит блокировку</param>
        /// <param name="userName">ФИО сотрудника</param>
        /// <param name="lockedObjectType">Тип объекта, для которого устанавливается блокировка</param>
        /// <param name="lockedObjectId">Id объекта, для которого устанавливается блокировка</param>
        /// <param name="forceLock">Принудительная установка блокировки (снятие блокировки другим пользователем)</param>
        /// <param name="transaction">Транзакция</param> 
        void TryLockObject(long userId, string userName, BaseObjectTypes lockedObjectType, long lockedObjectId, bool forceLock, out Locking locking, out bool selfLockingSuccessful, out string error, IDbTransaction transaction = null);

        /// <summary>Регистрирует снятие блокировки объекта основной БД</summary>
        /// <param name="userId">Id сотрудника, который производит блокировку</param>
        /// <param name="lockedObjectType">Тип объекта, для которого устанавливается блокировка</param>
        /// <param name="lockedObjectId">Id объекта, для которого устанавливается блокировка</param>
        /// <param name="transaction">Транзакция</param> 
        void ReleaseObject(long userId, BaseObjectTypes lockedObjectType, long lockedObjectId, out bool releaseSuccessful, out string error, IDbTransaction transaction = null);

        /// <summary>Регистрирует снятие всех блокировок для сотрудника</summary>
        /// <param name="userId">Id сотрудника, который производит блокировку</param>
        /// <param name="transaction">Транзакция</param> 
        void ReleaseAllObjects(long userId, out bool releaseSuccessful, out string error, IDbTransaction transaction = null);

        /// <summary>Проверяет, установлена ли блокировка объекта основной БД</summary>
        /// <param name="userId">Id сотрудника, который производит блокировку</param>
        /// <param name="lockedObjectType">Тип объекта, для которого устанавливается блокировка</param>
        /// <param name="lockedObjectId">Id объекта, для которого устанавливается блокировка</param>
        /// <param name="transaction">Транзакция</param> 
        void VerifyLock(long userId, BaseObjectTypes lockedObjectType, long lockedObjectId, out Locking locking, out bool verifySuccessful, out string error, IDbTransaction transaction);
    }
}
