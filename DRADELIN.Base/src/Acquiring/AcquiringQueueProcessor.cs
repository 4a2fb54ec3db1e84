/*
 * Connects acquiring configuration to a RabbitMQ queue consumer. Extension methods read the
 * connection string, exchange and queue name from a config, each giving null when the config is
 * null or the acquiring module is switched off. A lazily created singleton processor wraps a
 * RabbitMqManager. Init binds the connection to the exchange, then starts consuming the config's
 * queue and hands each AcquiringMetadata message to an AcquiringFactory. Later config changes
 * arrive through the SettingsChanged event, which rebinds the connection or restarts the listener
 * only when the relevant values differ.
 */
using System;
using System.Threading;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Logging;
using DRADELIN.Base.Modules.Configs.Acquiring;
using DRADELIN.RabbitMq;
using DRADELIN.Services.PaymentServices.Acquirinq;

namespace DRADELIN.Base.Acquiring
{
    public static class AcquiringConfigExtension
    {
        public static string GetRabbitMqConnectionString(this IAcquiringConfig instance)
        {
            if (instance == null)
                return null;
            if (AcquiringConfig.ModuleEnable == false)
                return null;

            return instance.RabbitMqConnectionString;
        }

        public static string GetRabbitMqAcquiringExchange(this IAcquiringConfig instance)
        {
            if (instance == null)
                return null;
            if (AcquiringConfig.ModuleEnable == false)
                return null;

            return instance.AcquiringExchange;
        }

        public static string GetQueueName(this IAcquiringConfig instance)
        {
            if (instance == null)
                return null;
            if (AcquiringConfig.ModuleEnable == false)
                return null;

            // The queue name is built per registration key, so a RegKey of 42 gives the queue
            // Acquiring_42.
            return "Acquiring_" + instance.RegKey;
        }
    }


    public class AcquiringQueueProcessor
    {
        private static AcquiringQueueProcessor _instance;
        public static AcquiringQueueProcessor Instance
        {
            get
            {
                #region DoubleInstanceException

                // This is the fast path without locking. The lock and second check below make sure
                // only one processor is created when several threads race on first access.
                if (_instance != null)
                    return _instance;

                lock (StaticLock)
                {
                    Thread.MemoryBarrier();
                    var tmp = _instance;
                    if (tmp == null) _instance = tmp = new AcquiringQueueProcessor(RabbitMqManager.GetInstance());
                    return tmp;
                }

                #endregion DoubleInstanceException
            }
        }

        public RabbitMqManager QueueManager { get; }
        private AcquiringFactory AcquiringFactory { get; } = new AcquiringFactory();

        public AcquiringQueueProcessor(RabbitMqManager queueManager)
        {
            QueueManager = queueManager ?? throw new ArgumentNullException(nameof(queueManager));

            // Every constructed processor subscribes itself to the shared config's change event,
            // and this class never removes the handler.
            AcquiringConfig.Instance.SettingsChanged += InstanceOnSettingsChanged;
        }

        private void InstanceOnSettingsChanged(IAcquiringConfig old, IAcquiringConfig @new)
        {
            if (old == null) throw new ArgumentNullException(nameof(old));
            if (@new == null) throw new ArgumentNullException(nameof(@new));
            // The same config object passed as old and new means nothing changed, so nothing is
            // rebound.
            if (ReferenceEquals(@new, old))
                return;

            // When neither the old nor the new config has an exchange, nothing is changed here.
            var oldHadNoExchange = string.IsNullOrEmpty(old.AcquiringExchange);
            if (oldHadNoExchange && string.IsNullOrEmpty(@new.AcquiringExchange))
                return;

            // The comparison uses the values as the extension methods return them. While the
            // module is disabled, both sides are null and no reset happens.
            var newRabbitMqConnectionString = @new.GetRabbitMqConnectionString();
            var newAcquiringExchange = @new.GetRabbitMqAcquiringExchange();
            if (old.GetRabbitMqConnectionString() != newRabbitMqConnectionString ||
                newAcquiringExchange != old.GetRabbitMqAcquiringExchange())
            {
                ResetQueueConnection(newRabbitMqConnectionString, newAcquiringExchange);
            }

            var newQueueName = @new.GetQueueName();
            var oldQueueName = old.GetQueueName();
            // When the old config had no exchange, the listener is restarted even under an
            // unchanged queue name. For example, old and new are both Acquiring_42 but the
            // exchange is newly set.
            if (oldQueueName != newQueueName || oldHadNoExchange)
            {
                StopListener(oldQueueName);
                StartListener(newQueueName);
            }
        }

        private void ResetQueueConnection(string connectionString, string exchange)
        {
            // Failures are not thrown. When the call reports failure, the exception is logged as a
            // warning and the method returns normally.
            if (!ExceptionsEater.TryCallDefault(() =>
            {
                // A missing connection string or exchange unbinds the manager instead of rebinding
                // it.
                if (string.IsNullOrEmpty(connectionString) || string.IsNullOrEmpty(exchange))
                    QueueManager.Unbind();
                else
                    QueueManager.Rebind(connectionString, exchange);
            }, out var ex))
                Logger.Instance.Warning("AcquiringQueueProcessor ResetQueueConnection exchange=" + exchange, ex);
        }

        private void StartListener(string queueName)
        {
            // A null or empty name, as returned when the config is null or the module is off,
            // starts nothing.
            if (string.IsNullOrEmpty(queueName))
                return;

            if (!ExceptionsEater.TryCallDefault(() =>
            {
                // Each message on the queue is typed as AcquiringMetadata and passed to the
                // factory's ProcessMessageAsync.
                QueueManager.ConsumeQueue<AcquiringMetadata>(queueName, AcquiringFactory.ProcessMessageAsync);
            }, out var ex))
                Logger.Instance.Warning("AcquiringQueueProcessor StartListener queueName=" + queueName, ex);
        }

        private void StopListener(string queueName)
        {
            if (string.IsNullOrEmpty(queueName))
                return;

            if (!ExceptionsEater.TryCallDefault(() =>
            {
                QueueManager.UnconsumeQueue(queueName);
            }, out var ex))
                Logger.Instance.Warning("AcquiringQueueProcessor StopListener queueName=" + queueName, ex);
        }

        public void Init(IAcquiringConfig config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));

            var rabbitMqConnectionString = config.GetRabbitMqConnectionString();
            var acquiringExchange = config.GetRabbitMqAcquiringExchange();
            // Binding is done before the listener starts, the same order the change handler uses.
            ResetQueueConnection(rabbitMqConnectionString, acquiringExchange);

            var queueName = config.GetQueueName();
            StartListener(queueName);
        }

        public void Dispose()
        {
            QueueManager.Dispose();
        }

        private static object StaticLock { get; } = new object();
    }
}
