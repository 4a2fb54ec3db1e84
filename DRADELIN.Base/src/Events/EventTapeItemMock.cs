/*
 * Provides a plain, settable IEventTapeItem that CreateMock fills field by field from another tape
 * item. EventsFactory.AddEvent puts such a copy of a newly added comment into the master record's
 * last-comment slot. For image messages it changes the copy's type and description, while the
 * stored event keeps its own values.
 */
using System;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Events
{
    public class EventTapeItemMock : IEventTapeItem
    {
        /// <summary>
        /// Copies an event into a standalone tape item that is stored on the master record. A null
        /// source gives null.
        /// </summary>
        public static EventTapeItemMock CreateMock( IEventTapeItem source )
        {
            if ( source == null )
                return null;

            // All eleven properties are set from the source, so the new object starts equal to it
            // but is a separate instance.
            var item = new EventTapeItemMock
            {
                Id = source.Id,
                ClientId = source.ClientId,
                CreationTime = source.CreationTime,
                OwnerTitle = source.OwnerTitle,
                SlaveObjectTitle = source.SlaveObjectTitle,
                Description = source.Description,
                MasterObjectType = source.MasterObjectType,
                MasterObjectId = source.MasterObjectId,
                SlaveObjectType = source.SlaveObjectType,
                SlaveObjectId = source.SlaveObjectId,
                IsImportant = source.IsImportant
            };

            return item;
        }

        public long Id { get; set; }
        public Guid ClientId { get; set; }
        public DateTime CreationTime { get; set; }
        public string OwnerTitle { get; set; }
        public string SlaveObjectTitle { get; set; }
        public string Description { get; set; }
        public BaseObjectTypes MasterObjectType { get; set; }
        public long MasterObjectId { get; set; }
        /// <summary>
        /// For copies made from image messages, AddEvent overwrites this with Comment and replaces
        /// Description with the message text.
        /// </summary>
        public EventSlaveObjectType SlaveObjectType { get; set; }
        public string SlaveObjectId { get; set; }
        public bool IsImportant { get; set; }
    }
}
