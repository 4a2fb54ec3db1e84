/*
 * Pairs an Id with its ReadStatusTypes value and contains no logic.
 */
using System.Collections.Concurrent;


using DRADELIN.Base.Common;


namespace DRADELIN.Base.Chat
{
    public class MessageStatusDto
    {
        public long Id { get; set; }

        public ReadStatusTypes ReadStatus { get; set; }
    }

 



    
}
