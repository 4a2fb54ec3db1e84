/*
 * Keeps an in-memory list of timestamped log entries, reachable through a lazily created shared
 * instance. Writers append through AddMessageToLog, which builds the entry outside the lock and
 * adds it under _logLocker.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.Telephony
{
    public class CallsServeCache
    {
        private static CallsServeCache _instance;
        private object _locker = new object();



        private Dictionary<long, PhoneCall> CallsDict { get; } = new Dictionary<long, PhoneCall>();

        public List<CacheLog> Logs { get; private set; } = new List<CacheLog>();

        private object _logLocker = new object();

        public CallsServeCache()
        {

        }

        public static CallsServeCache Instance => _instance ?? (_instance = new CallsServeCache());




        public void AddMessageToLog(string message, object originalObject, double totalSeconds = 0, bool? methodResult = null)
        {
            var log = new CacheLog();
            log.AddTime = DateTime.Now;
            log.Message = message;
            log.OriginalObject = originalObject;
            log.MethodResult = methodResult;
            log.TotalSeconds = totalSeconds;
            lock (_logLocker)
            {
                // The list is emptied, not trimmed. Once it holds 1001 entries, the next call
                // clears it and adds its own entry, leaving one item, so Logs never exceeds 1001.
                if (Logs.Count > 1000)           
                    Logs.Clear();
                Logs.Add(log);           
            }
        }

    }
}
