namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
    /// <summary>
    /// Обрабатывает ссылки на b-object
    /// </summary>
    public interface IBaseObjectMaster
    {
        /// <summary>
        /// Ссылка на "дочерний" объект первого типа
        /// </summary>
        IBaseObject BaseObjectSlave1 { get; }
        
        /// <summary>
        /// Ссылка на "дочерний" объект второго типа
        /// </summary>
        IBaseObject BaseObjectSlave2 { get; }
    }
}
