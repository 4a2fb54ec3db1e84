/*
 * A singleton that polls, on a background thread, for unprocessed phone calls on each configured
 * extension. It fills in a missing user or filial on each call, hands each call to a
 * caller-supplied processing callback, and reports recent missed calls to a second callback. Init
 * must run before Start, because ProcessCalls uses the factory and both callbacks without checking
 * them. Start and Stop share one lock and the Started flag; clearing the flag ends the loop after
 * its current pass. A pass that finishes early sleeps so that it lasts about two seconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using DRADELIN.Base;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Synchronisation;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.Telephony.Interaction.Vats;

namespace DRADELIN.Base.Telephony.Processing
{
    public class PhoneCallsDbProcessor : IDisposable
    {
        public List<string> Extensions { get; private set; } = new List<string>();

        private readonly object _lock = new object();
        private static PhoneCallsDbProcessor _instance;
        private RwLockedContainer<bool> Started { get; } = new RwLockedContainer<bool>();

        private PhoneCallsDbProcessor()
        {
        }

        public static PhoneCallsDbProcessor Instance => _instance ?? (_instance = new PhoneCallsDbProcessor());

        private PhoneCallsItemsFactory PhoneCallsFactory { get; set; }
        private Func<PhoneCall, bool> Processing { get; set; }
        private Action<List<PhoneCall>> MissingProcessing { get; set; }

        public void Init(
            string extensionNumber,
            PhoneCallsItemsFactory phoneCallsFactory,
            Func<PhoneCall, bool> processing,
            Action<List<PhoneCall>> missingProcessing)
        {
            if (!string.IsNullOrEmpty(extensionNumber))
            {
                // For "101, 102 ,,103" the split drops the empty entry and Trim gives
                // ["101","102","103"]. An entry of spaces only becomes an empty string, which
                // ProcessCalls skips.
                Extensions = extensionNumber.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
            }
            else
            {
                Extensions = new List<string>();
            }

            // A null argument throws here, but Extensions has already been replaced by then.
            PhoneCallsFactory = phoneCallsFactory ?? throw new ArgumentNullException(nameof(phoneCallsFactory));
            Processing = processing ?? throw new ArgumentNullException(nameof(processing));
            MissingProcessing = missingProcessing ?? throw new ArgumentNullException(nameof(missingProcessing));
        }

        private void ProcessCalls()
        {
            // The flag is read once per pass, so Stop takes effect only after the current pass,
            // including its sleep, is over.
            while (Started.Value)
            {
                var dtStarted = DateTime.Now;

                foreach (var ext in Extensions)
                {
                    if (string.IsNullOrEmpty(ext))
                        continue;

                    ExceptionsEater.CallDefault(
                        () =>
                        {
                            var items = new List<PhoneCall>();
                            // The transaction covers only loading the items and writing back
                            // filled-in fields. The Processing callbacks below run after it,
                            // outside the transaction.
                            TransactionHelper.InTransaction(
                                t =>
                                {
                                    items = PhoneCallsFactory.GetUnprocessedItemsForExtension(ext, t).ToList();
                                    
                                    foreach (var item in items)
                                    {
                                        bool hasChanges = false;

                                        // A code of zero or less means the call has no user. The
                                        // current session's user is used only when someone is
                                        // logged in.
                                        if (0 >= item.UserCode && ClientSession.Instance.CurrentUserId > 0)
                                        {
                                            item.User = ClientSession.Instance.User;
                                            hasChanges = true;
                                        }

                                        if (0 >= item.FilialCode && ClientSession.Instance.CurrentFilial > 0)
                                        {
                                            var filialCode = ClientSession.Instance.CurrentFilial;
                                            item.FilialCode = filialCode;
                                            item.FilialName = FilialsFactory.GetFilialTitleFromBuffer(filialCode);
                                            hasChanges = true;
                                        }

                                        // This runs only if the session had no filial either. A
                                        // change is recorded only if FilialSetter left a positive
                                        // code.
                                        if (0 >= item.FilialCode)
                                        {
                                            VatsClient.FilialSetter(item, item.UserExtensionStr, item.LineNumberStr, "ProcessCalls:GetUnprocessedItemsForExtension");

                                            if (0 < item.FilialCode)
                                            {
                                                hasChanges = true;
                                            }
                                        }

                                        // Only items whose fields were filled in are written,
                                        // using the transaction t.
                                        if (hasChanges)
                                        {
                                            PhoneCallsFactory.Modify(item, t);
                                        }
                                    }
                                });

                            foreach (var item in items)
                            {
                                // A true result marks the call processed by copying its current
                                // state. The call is then saved outside the transaction; if it
                                // still has no filial, a second lookup is tried first.
                                if (Processing(item))
                                {
                                    item.CallStateProcessed = item.CallState;
                                    if (0 >= item.FilialCode)
                                    {
                                        VatsClient.FilialSetter(item, item.UserExtensionStr, item.LineNumberStr, "ProcessCalls:GetUnprocessedItemsForExtension:CallStateProcessed");
                                    }
                                    PhoneCallsFactory.Modify(item, true);
                                }
                            }

                            // This runs once per extension on each pass. With
                            // DisplayTimeMissedCall = 15 it asks for missed calls since now minus
                            // 15 minutes for the current filial. A negative setting passes an
                            // empty list.
                            MissingProcessing(
                                TelephonyConfig.Instance.DisplayTimeMissedCall >= 0
                                    ? PhoneCallsFactory.GetMissedCallsForNumber(
                                        null,
                                        DateTime.Now.AddMinutes(-1 * TelephonyConfig.Instance.DisplayTimeMissedCall),
                                        false,
                                        ClientSession.Instance.CurrentFilial).ToList()
                                    : new List<PhoneCall>());
                        });
                }


                var dtEnded = DateTime.Now;
                // A pass of 500 ms gives diff 1500, so the loop sleeps 1.5 s. A pass of 1990 ms
                // gives 10, which is at most 20, so there is no sleep. A pass over 2000 ms gives a
                // negative value, so there is no sleep either.
                var diff = (int)(2000 - (dtEnded - dtStarted).TotalMilliseconds);
                if (20 < diff)
                    Thread.Sleep(diff);

            }
        }

        private Thread VatsRequestor { get; set; }

        public void Start()
        {
            lock (_lock)
            {
                // The thread is created only when this call returns true. The condition passed is
                // that the flag is currently false, so a second Start does not create another
                // thread.
                if (Started.SetValueInCondition(v => !v, true))
                {
                    VatsRequestor = new Thread(ProcessCalls) { IsBackground = true };
                    VatsRequestor.Start();
                }
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (Started.SetValueInCondition(v => v, false))
                {
                    // Join blocks while _lock is held, so a concurrent Start waits until the
                    // worker has finished its last pass.
                    VatsRequestor.Join();
                }
            }
        }

        #region Implementation of IDisposable
        public void Dispose()
        {
            // Only the worker is stopped; Instance keeps this object, and Start can run it again.
            Stop();
        }
        #endregion

    }
}
