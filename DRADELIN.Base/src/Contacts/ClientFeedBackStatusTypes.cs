namespace DRADELIN.Base.Contacts
{
    /// <summary>
    /// None (-1) means not set, while NonFeedBack (0) means there is no scheduled feedback; the
    /// values 1 to 5 run from overdue to later.
    /// </summary>
    public enum ClientFeedBackStatusTypes
    {
        /// <summary>Не указано</summary> 
        None = -1,
        /// <summary>Обратной связи нет</summary> 
        NonFeedBack = 0,
        /// <summary>Просрочен</summary> 
        Overdue = 1,
        /// <summary>Сегодня</summary> 
        Today = 2,
        /// <summary>Завтра</summary> 
        Tomorrow = 3,
        /// <summary>Послезавтра</summary> 
        AfterTomorrow = 4,
        /// <summary>Позже</summary> 
        Later = 5
    }
}
