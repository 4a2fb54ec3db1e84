namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
    /// <summary>
    /// Обрабатывает избыточные данные о родителе первого ранга (большего чем BaseObjectSlaveX)
    /// </summary>
    public interface IBaseObjectRedundancyMaster<out TId>
    {
        // наследные b-object
        // относятся к первому типу "дочерних" сущностей
        BaseObjectTypes BaseObjectSlave1Type { get; }
        // их идентификатор
        TId BaseObjectSlave1Id { get; }
        // их имя
        string BaseObjectSlave1Name { get; }
    }
}
