/*
 * Holds a per-dialog unread count and time. CreationTime defaults to DateTime2.MinSystemDate, and
 * ToDto uses it for the unread label.
 */
using System;


using OBBELOR.Libs;

namespace DRADELIN.Base.Chat
{
    public class UnreadShortInfo
    {
        public long DialogId { get; set; }
        public long Count { get; set; }
        public DateTime CreationTime { get; set; } = DateTime2.MinSystemDate;
    }



    
}
