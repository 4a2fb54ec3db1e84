namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
    /// <summary>
    /// Обрабатывает ссылки на слейв объект типа "Клиент"
    /// </summary>
    public interface IClientHolder
    {
        // вычисляемый идентификатор клиента
        long ClientSlaveId { get; } 
        
        // вычисляемое имя клиента
        string ClientSlaveName { get; }
    }
}
