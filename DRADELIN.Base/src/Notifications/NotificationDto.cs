/*
 * Carries one notification to its consumers: its id, time with several prepared time texts, value
 * type, author name, event and group types, header and comment, and proxies for the client and the
 * linked object. String properties start empty rather than null.
 */
using System;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Controls;

namespace DRADELIN.Base.Notifications
{
    /// <summary>
    /// Транспортный объект уведомления
    /// </summary>
    public class NotificationDto
    {
        public long Id { get; set; }

        public bool QuikDeleteAvailable { get; set; }

        public DateTime Time { get; set; }

        public string TimeString { get; set; } = "";

        public string OnlyTimeString { get; set; } = "";

        public string OnlyDeltaString { get; set; } = "";

        public DataValueTypes DataValueType { get; set; }

        public string UserName { get; set; } = "";

        public NotificationEventTypes NotificationType { get; set; }

        public NotificationGroupTypes GroupType { get; set; }

        public string Comment { get; set; } = "";

        public string Header { get; set; } = "";

        public BaseObjectProxy Client { get; set; }

        public BaseObjectProxy LinkedObject { get; set; }
    }
}
