namespace DRADELIN.Base.Contacts
{
    /// <summary>Тип аккаунт / учётная запись / статус клиента (для ФЛ и ЮЛ разные)</summary>
    public enum ClientLegalStatusTypes
    {
        /// <summary>Контакт</summary> 
        None = -1,

        /// <summary>Физическое лицо</summary> 
        Person = 0,

        /// <summary>Юридическое лицо</summary> 
        Legal = 1,

        /// <summary>Юридическое лицо</summary> 
        [System.ComponentModel.Description("Юридическое лицо")] 
        Company = 1,

        /// <summary>Индивидуальный предприниматель</summary> 
        Individual = 2,

        /// <summary>Индивидуальный предприниматель</summary> 
        [System.ComponentModel.Description("Индивидуальный предприниматель")]
        PersonIe = 2
    }
}
