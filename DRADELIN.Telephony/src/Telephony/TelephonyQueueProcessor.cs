/*
 * A singleton wires telephony config to RabbitMQ queue consumption. Init binds the queue manager
 * to the configured connection and exchange, then consumes the provider queue, passing each
 * message to VatsClient. Later SettingsChanged events compare old and new derived values. They
 * rebind the connection first, then move the listener from the old queue name to the new one.
 * Failures in these steps are logged as warnings rather than thrown.
 */
using System;
using System.Threading;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Logging;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Interaction.Vats;
using DRADELIN.Logging;
using DRADELIN.RabbitMq;

namespace DRADELIN.Telephony
{
    public class TelephonyQueueProcessor : IDisposable
    {
        private static TelephonyQueueProcessor _instance;
        /// <summary>
        /// Double-checked lazy creation: a fast path skips the lock once set. Under the lock, an
        /// instance made by another thread is reused rather than replaced.
        /// </summary>
        public static TelephonyQueueProcessor Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (StaticLock)
                {
                    Thread.MemoryBarrier();
                    var instance = _instance ?? new TelephonyQueueProcessor(RabbitMqQueuesManager.GetInstance());
                    _instance = instance;
                    return instance;
                }
            }
        }

        public RabbitMqQueuesManager QueueManager { get; }

        public VatsClient VatsClient { get; set; } = new VatsClient();

        public TelephonyQueueProcessor(RabbitMqQueuesManager queueManager)
        {
            QueueManager = queueManager ?? throw new ArgumentNullException(nameof(queueManager));
            // Config changes reach the handler from construction on, even before Init has run.
            TelephonyConfig.Instance.SettingsChanged += InstanceOnSettingsChanged;
        }

        private void InstanceOnSettingsChanged(ITelephonyConfig old, ITelephonyConfig @new)
        {
            if (old == null) throw new ArgumentNullException(nameof(old));
            if (@new == null) throw new ArgumentNullException(nameof(@new));
            // Reference equality only; equal-valued but distinct configs still go through the
            // comparisons below.
            if (@new == old) return;

            var newConnectionString = @new.GetRabbitMqConnectionString();
            var newExchange = @new.GetRabbitMqTelephonyExchange();
            // The connection is reset before the listener is restarted, so a new listener consumes
            // on the rebound connection. A disabled config makes both values null, which leads to
            // Unbind.
            if (old.GetRabbitMqConnectionString() != newConnectionString || newExchange != old.GetRabbitMqTelephonyExchange())
            {
                ResetQueueConnection(newConnectionString, newExchange);
            }

            var newQueueName = @new.GetQueueName();
            var oldQueueName = old.GetQueueName();
            // For example, switching from Mango to Uis changes the name, so the old queue is
            // unconsumed and the new one consumed. If the new name is null, StartListener returns
            // without consuming.
            if (oldQueueName != newQueueName)
            {
                StopListener(oldQueueName);
                StartListener(newQueueName);
            }
        }

        private void StartListener(string queueName, int processDelay = 100)
        {
            if (string.IsNullOrEmpty(queueName)) return;

            // Swallowing and logging the exception keeps a failing queue from breaking Init or the
            // settings handler.
            if (!ExceptionsEater.TryCallDefault(
                () =>
                {
                    // Messages are always deserialized as MangoEvent, whatever the provider.
                    // VatsClient is read when this runs, so the handler belongs to the client
                    // current at start time.
                    QueueManager.ConsumeQueue<MangoCalls.Dto.MangoEvent>(
                        queueName,
                        processDelay,
                        VatsClient.ProcessTelephonyMessageAsync
                        );
                }, out var ex))
            {
                Logger.Instance.Warning($"TelephonyQueueProcessor StartListener queueName={queueName}", ex);
            }
        }

        private void StopListener(string queueName)
        {
            if (string.IsNullOrEmpty(queueName)) return;

            if (!ExceptionsEater.TryCallDefault(
                () =>
                {
                    QueueManager.UnconsumeQueue(queueName);
                }, out var ex))
            {
                Logger.Instance.Warning($"TelephonyQueueProcessor StopListener queueName={queueName}", ex);
            }
        }

        private void ResetQueueConnection(string connectionString, string exchange)
        {
            if (!ExceptionsEater.TryCallDefault(
                () =>
                {
                    // A missing connection string or exchange means Unbind instead of Rebind.
                    if (string.IsNullOrEmpty(connectionString) || string.IsNullOrEmpty(exchange))
                    {
                        QueueManager.Unbind();
                        return;
                    }

                    QueueManager.Rebind(connectionString, exchange);
                }, out var ex))
            {
                // Only whether a connection string is set is logged, not its value.
                Logger.Instance.Warning($"TelephonyQueueProcessor ResetQueueConnection connectionStringSet={!string.IsNullOrEmpty(connectionString)}, exchange={exchange}", ex);
            }
        }

        public void Init(ITelephonyConfig config, CallsServeCache cache)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));

            // Init replaces the client built at construction, so listeners started from here on
            // use the cache-backed client.
            VatsClient = new VatsClient(cache);
            ResetQueueConnection(config.GetRabbitMqConnectionString(), config.GetRabbitMqTelephonyExchange());
            StartListener(config.GetQueueName());
        }

        private static object StaticLock { get; } = new object();

        public void Dispose()
        {
            // Only the queue manager is disposed here.
            QueueManager.Dispose();
        }
    }
}
