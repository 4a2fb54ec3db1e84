namespace DRADELIN.Base.Clients
{
    /// <summary>
    /// Типы "подписантов"
    /// </summary>
    public enum ContractSignInfoTypes
    {
        /// <summary>
        /// Не определен
        /// </summary>
        Untyped,

        /// <summary>
        /// Генеральный директор
        /// </summary>
        Ceo,
        
        /// <summary>
        /// Подписант, устанавливаемый по умолчанию
        /// </summary>
        DefaultSigner,

        /// <summary>
        /// Представитель клиента
        /// </summary>
        Client,

        /// <summary>
        /// Контактное лицо клиента (то же, что представитель)
        /// </summary>
        ContactPerson = Client
    }
}
