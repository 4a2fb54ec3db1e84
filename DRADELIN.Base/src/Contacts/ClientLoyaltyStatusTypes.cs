namespace DRADELIN.Base.Contacts
{
    /// <summary>Тип статуса / учётной записи / аккаунта клиента (для ФЛ и ЮЛ одни)</summary>
    public enum ClientLoyaltyStatusTypes
    {
        /// <summary>Не заполнен</summary> 
        None = -1,

        /// <summary>Контакт</summary> 
        Contact = 0,

        /// <summary>Новый клиент</summary> 
        NewClient = 1,

        /// <summary>Повторный клиент</summary> 
        RepeatClient = 2,

        /// <summary>Постоянный клиент</summary>
        RegularClient = 3
    }
}
