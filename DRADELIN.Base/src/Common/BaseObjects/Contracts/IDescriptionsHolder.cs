namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
    /// <summary>
    /// Обрабатывает описатели b-object
    /// </summary>
    public interface IDescriptionsHolder
    {
        // первый (основной) описатель
        string BaseObjectDescriptor1 { get; }
        
        // второй (дополнительный) описатель
        string BaseObjectDescriptor2 { get; }

        // первый код
        string BaseObjectCode1 { get;}

        // второй код
        string BaseObjectCode2 { get; }
    }
}
