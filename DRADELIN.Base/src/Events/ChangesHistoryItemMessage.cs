using System;
using System.Collections.Generic;

namespace DRADELIN.Base.Events
{
    /// <summary>
    /// Сообщения, которые можно сериализовать в строку и передать в объект истории
    /// Реализовано как коллекция а чтобы потом можно было расширить
    /// </summary>
    public class ChangesHistoryItemMessage
    {
        public string Message { get; set; }

        public List<FieldChange> Changes { get; set; }

        public string Notification { get; set; }

        /// <summary>
        /// True when there is anything to show: a message, a notification, or at least one field
        /// change.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !String.IsNullOrEmpty( Message ) || !String.IsNullOrEmpty( Notification ) || ( Changes != null && Changes.Count > 0 );
            }
        }
    }

    public class FieldChange
    {
        public string FiledGroupName { get; set; }
        public string FiledName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }

        public string OldShortValue { get; set; }
        public string NewShortValue { get; set; }
    }
}
