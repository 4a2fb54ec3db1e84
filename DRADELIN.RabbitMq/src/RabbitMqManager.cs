/*
 * Wraps one RabbitMQ connection and channel tied to a topic exchange, publishes serialized
 * messages to durable queues routed by queue name, and runs one background consumer per queue. The
 * public Bind stores the connection string and exchange; the private Bind lazily connects, or
 * replaces a closed channel, and runs before every send and every consumer start. ConsumeQueue
 * records a cancellation source in Consumers and starts a loop that retries binding and queue
 * setup every second until the subscription is registered. From then on, delivery callbacks
 * deserialize each message, run the caller's action, and ack, republish, requeue or reject it.
 * Lock guards binding state, disposal and Consumers, while ChannelLock serializes publish,
 * consume, ack and nack calls on the shared channel.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.Utils.Logging;
using DRADELIN.Base.Common.Utils.Tasks;
using DRADELIN.RabbitMq.DelayManager;

namespace DRADELIN.RabbitMq
{
    public class RabbitMqManager : IDisposable
    {
        /// <summary>
        /// Each call creates a separate manager with its own connection, and the caller must
        /// Dispose it.
        /// </summary>
        public static RabbitMqManager GetInstance()
        {
            return new RabbitMqManager();
        }

        /// <summary>
        /// Holds one cancellation source per consumed queue name; cancelling it stops that queue's
        /// retry loop and the broker subscription registered in ProcessQueue.
        /// </summary>
        private ConcurrentDictionary<string, CancellationTokenSource> Consumers { get; } =
            new ConcurrentDictionary<string, CancellationTokenSource>();

        /// <summary>
        /// Guards Binded, Disposed, the connection fields and Consumers; it is taken re-entrantly,
        /// for example by Rebind and then Bind.
        /// </summary>
        private object Lock { get; } = new object();
        /// <summary>
        /// Serializes calls on the shared IModel, since publishing, the callback handlers and
        /// cancellation can all reach it from different threads.
        /// </summary>
        private object ChannelLock { get; } = new object();

        private RabbitMqManager()
        {
        }

        /// <summary>
        /// Checks are repeated inside the lock, so a concurrent Dispose or Bind between the checks
        /// still throws. Binding an already bound manager throws InvalidOperationException, so
        /// callers must Unbind or Rebind first.
        /// </summary>
        public void Bind(string connectionString, string exchangeName)
        {
            if (string.IsNullOrEmpty(exchangeName))
                throw new ArgumentNullException(nameof(exchangeName));

            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            if (Disposed)
                throw new ObjectDisposedException(nameof(RabbitMqManager));
            if (Binded)
                throw new InvalidOperationException();

            lock (Lock)
            {
                if (Disposed)
                    throw new ObjectDisposedException(nameof(RabbitMqManager));

                if (Binded)
                    throw new InvalidOperationException();

                ExchangeName = exchangeName;
                ConnectionString = connectionString;

                // The settings are stored before connecting. If connecting fails, ClearResources
                // runs but the settings stay and Binded stays false, so a later call of either
                // Bind retries with them.
                Bind();
            }
        }

        /// <summary>
        /// Has three outcomes: it returns when bound with an open channel, replaces the channel
        /// when bound with a closed channel but an open connection, or otherwise builds a new
        /// connection from ConnectionString. When bound but the connection is down, it changes
        /// nothing and leaves recovery to the client's automatic recovery.
        /// </summary>
        private void Bind()
        {
            if (Disposed)
                throw new ObjectDisposedException(nameof(RabbitMqManager));

            // This unlocked fast path spares the common case, an open channel, from taking Lock on
            // every send.
            if (Binded && Channel?.IsOpen == true)
                return;

            lock (Lock)
            {
                if (Disposed)
                    throw new ObjectDisposedException(nameof(RabbitMqManager));

                if (Binded && Channel?.IsOpen == true)
                    return;

                if (Binded)
                {
                    // A channel closed by the broker is replaced while the connection stays up.
                    if (Connection?.IsOpen == true)
                    {
                        ExceptionsEater.CallDefault(() => Channel?.Dispose());
                        Channel = Connection.CreateModel();
                    }
                    return;
                }

                try
                {
                    ConnectionFactory = new ConnectionFactory
                    {
                        AutomaticRecoveryEnabled = true,
                        Uri = new Uri(ConnectionString)
                    };
                    // A 10-second heartbeat lets both sides notice a dead connection after a few
                    // missed beats.
                    ConnectionFactory.RequestedHeartbeat = TimeSpan.FromSeconds(10);

                    Connection = ConnectionFactory.CreateConnection() ?? throw new InvalidOperationException();
                    Channel = Connection.CreateModel();

                    // Both handlers only log, and ClearResources detaches them.
                    Connection.ConnectionBlocked += ConnectionOnConnectionBlocked;
                    Connection.ConnectionShutdown += ConnectionOnConnectionShutdown;

                    // Set only after both connection and channel exist, so any failure above
                    // leaves the manager unbound and the catch releases whatever was partly
                    // created.
                    Binded = true;
                }
                catch
                {
                    ClearResources();
                    throw;
                }
            }
        }

        private void
            ConnectionOnConnectionShutdown(object sender, ShutdownEventArgs shutdownEventArgs) =>
            Logger.Instance.Warning(
                $"{nameof(RabbitMqQueuesManager)} {nameof(ConnectionOnConnectionShutdown)} {shutdownEventArgs?.ClassId} {shutdownEventArgs?.Cause}");

        private void ConnectionOnConnectionBlocked(object sender,
            RabbitMQ.Client.Events.ConnectionBlockedEventArgs connectionBlockedEventArgs) =>
            Logger.Instance.Warning(
                $"{nameof(RabbitMqQueuesManager)} {nameof(ConnectionOnConnectionBlocked)} {connectionBlockedEventArgs?.Reason}");

        /// <summary>
        /// Binded and Disposed are read without the lock for fast paths and checked again under
        /// Lock before anything changes.
        /// </summary>
        private bool Binded { get; set; }
        private bool Disposed { get; set; }
        private ConnectionFactory ConnectionFactory { get; set; }
        private IConnection Connection { get; set; }
        private IModel Channel { get; set; }
        private string ConnectionString { get; set; }
        private string ExchangeName { get; set; }

        /// <summary>
        /// Unbinds, cancels every consumer and then marks the manager disposed. After that, Bind,
        /// SendMessage and ConsumeQueue throw ObjectDisposedException, and repeated calls return at
        /// once.
        /// </summary>
        public void Dispose()
        {
            if (Disposed)
                return;

            lock (Lock)
            {
                if (Disposed)
                    return;

                Unbind();

                UnconsumeAllQueues();

                Disposed = true;
            }
        }

        /// <summary>
        /// Consumer loops keep running after Unbind. They see Binded false and retry the private
        /// Bind every second, which fails on the cleared connection string until Bind is called
        /// again.
        /// </summary>
        public void Unbind()
        {
            if (!Binded)
                return;

            lock (Lock)
            {
                if (!Binded)
                    return;

                Binded = false;
                ExchangeName = null;
                ConnectionString = null;

                ClearResources();
            }
        }

        /// <summary>
        /// Also used by Bind's catch with partly built state, so every step tolerates nulls.
        /// Handlers are detached before disposal, and disposal errors are swallowed so the
        /// remaining fields are still cleared.
        /// </summary>
        private void ClearResources()
        {
            ConnectionFactory = null;

            if (Connection != null)
            {
                Connection.ConnectionBlocked -= ConnectionOnConnectionBlocked;
                Connection.ConnectionShutdown -= ConnectionOnConnectionShutdown;

                ExceptionsEater.CallDefault(() => Connection.Dispose());
            }

            Connection = null;

            ExceptionsEater.CallDefault(() => Channel?.Dispose());
            Channel = null;
        }

        /// <summary>
        /// Holding Lock across both calls keeps a consumer loop from running the private Bind with
        /// the cleared settings in between. If Bind throws, the manager stays unbound.
        /// </summary>
        public void Rebind(string connectionString, string exchangeName)
        {
            lock (Lock)
            {
                Unbind();
                Bind(connectionString, exchangeName);
            }
        }

        /// <summary>
        /// The token only prevents the publish from starting; once SendMessage runs, it is not
        /// interrupted.
        /// </summary>
        public async Task SendMessageAsync<T>(string queueName, T message, CancellationToken ct)
        {
            await Task.Run(() => SendMessage(queueName, message), ct);
        }

        /// <summary>
        /// Requires a prior Bind and calls the private Bind to restore a closed channel. On every
        /// publish it declares the durable queue, the durable topic exchange and a binding whose
        /// routing key is the queue name, so a message can be sent before any consumer exists.
        /// </summary>
        public void SendMessage<T>(string queueName, T message)
        {
            if (string.IsNullOrEmpty(queueName))
                throw new ArgumentNullException(nameof(queueName));

            if (Disposed)
                throw new ObjectDisposedException(nameof(RabbitMqManager));
            if (!Binded)
                throw new InvalidOperationException();
            Bind();

            lock (ChannelLock)
            {
                // The channel is read once so the whole declare-and-publish sequence uses a single
                // channel even if Bind replaces Channel meanwhile.
                var channel = Channel;


                if (channel == null)
                    throw new InvalidOperationException();

                // Durable, not exclusive, not auto-deleted; ProcessQueue declares the same
                // arguments.
                channel.QueueDeclare(queueName, true, false, false, null);
                channel.ExchangeDeclare(ExchangeName, "topic", true, false, null);
                channel.QueueBind(queueName, ExchangeName, queueName, null);

                // A null serialization result is sent as an empty body, which the consumer treats
                // as a deserialization failure if it yields no item.
                var content = message.Serialize() ?? "";

                var m = Encoding.UTF8.GetBytes(content);

                var ps = channel.CreateBasicProperties();
                // A persistent message in a durable queue is kept on disk by the broker.
                ps.Persistent = true;
                channel.BasicPublish(ExchangeName, queueName, ps, m);
            }
        }

        /// <summary>
        /// At most one consumer per queue name: a second call throws until UnconsumeQueue removes
        /// the first. The call returns at once, and consuming continues on IndependentTaskRunner.
        /// </summary>
        public void ConsumeQueue<T>(string queueName, Func<T, CancellationToken, Task<bool?>> action)
            where T : class
        {
            if (string.IsNullOrEmpty(queueName))
                throw new ArgumentNullException(nameof(queueName));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (Disposed)
                throw new ObjectDisposedException(nameof(RabbitMqManager));

            CancellationTokenSource cts = null;

            lock (Lock)
            {
                if (Disposed)
                    throw new ObjectDisposedException(nameof(RabbitMqManager));

                cts = new CancellationTokenSource();

                // GetOrAdd returns the existing source for a known name, so an identity mismatch
                // means a duplicate, and the unused new source is disposed.
                CancellationTokenSource existCts = Consumers.GetOrAdd(queueName, q => cts);
                if (cts != existCts)
                {
                    cts.Dispose();
                    throw new InvalidOperationException();
                }
            }

            IndependentTaskRunner.Instance.ProcessTask(() => ConsumeQueueAsyncSafe(queueName, action, cts.Token));
        }

        /// <summary>
        /// An unknown name does nothing. Cancelling fires the registration in ProcessQueue, which
        /// cancels the broker subscription, and it also ends any pending retry delay.
        /// </summary>
        public void UnconsumeQueue(string queueName)
        {
            if (string.IsNullOrEmpty(queueName))
                throw new ArgumentNullException(nameof(queueName));

            lock (Lock)
            {
                if (Consumers.TryRemove(queueName, out var cts))
                {
                    cts.Cancel();
                    cts.Dispose();
                }
            }
        }

        public void UnconsumeAllQueues()
        {
            lock (Lock)
            {
                foreach (var pair in Consumers)
                {
                    pair.Value.Cancel();
                    pair.Value.Dispose();
                }

                Consumers.Clear();
            }
        }

        /// <summary>
        /// Cancellation during the retry delays ends the loop with an info log instead of a faulted
        /// task.
        /// </summary>
        private async Task ConsumeQueueAsyncSafe<T>(string queueName, Func<T, CancellationToken, Task<bool?>> action,
            CancellationToken ct) where T : class
        {
            try
            {
                await ConsumeQueueAsync(queueName, action, ct);
            }
            catch (OperationCanceledException e)
            {
                Logger.Instance.Info($"{nameof(RabbitMqManager)} {nameof(ConsumeQueueAsyncSafe)} cancellation requested", e);
            }
        }

        /// <summary>
        /// TryCallDefaultAsync returns the caught exception, or null on success. The loop ends as
        /// soon as ProcessQueue registers the subscription, and deliveries then arrive through
        /// callbacks. It does not watch for later channel loss.
        /// </summary>
        private async Task ConsumeQueueAsync<T>(string queueName,
            Func<T, CancellationToken, Task<bool?>> action, CancellationToken ct) where T : class
        {
            Exception ex = null;

            while (true)
            {
                while (!Binded)
                {
                    // Bind runs on the thread pool because it blocks on network I/O.
                    ex = await ExceptionsEater.TryCallDefaultAsync(cancellationToken => Task.Run(() => Bind(), cancellationToken), ct);

                    if (ex != null)
                    {
                        Logger.Instance.Warning($"{nameof(RabbitMqManager)} {nameof(ConsumeQueueAsync)} Connection binding failed", ex);
                        await Task.Delay(1000, ct);
                    }
                }

                ex = await ExceptionsEater.TryCallDefaultAsync(cancellationToken => ProcessQueue(queueName, action, cancellationToken), ct);

                if (ex == null)
                    break;

                Logger.Instance.Error($"{nameof(RabbitMqManager)} {nameof(ConsumeQueueAsync)} Unhandled exception in {nameof(ProcessQueue)}", ex);
                await Task.Delay(1000, ct);
            }
        }

        /// <summary>
        /// Connects if needed, declares the same queue, exchange and binding as SendMessage, and
        /// attaches the delivery handler. It then subscribes with manual acknowledgement and
        /// returns once subscribed.
        /// </summary>
        private async Task ProcessQueue<T>(string queueName, Func<T, CancellationToken, Task<bool?>> action, CancellationToken ct)
            where T : class
        {
            Bind();
            var channel = Channel;

            if (channel == null)
            {
                Logger.Instance.Warning($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} channel is null");
                throw new InvalidOperationException();
            }

            var queueException = await ExceptionsEater.TryCallDefaultAsync(cancellationToken => Task.Run(() =>
            {
                channel.QueueDeclare(queueName, true, false, false, null);
                channel.ExchangeDeclare(ExchangeName, "topic", true, false, null);
                channel.QueueBind(queueName, ExchangeName, queueName, null);
            }, cancellationToken), ct);

            if (queueException != null)
            {
                Logger.Instance.Error($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} queue creation failed", queueException);
                // Rethrown so ConsumeQueueAsync logs it and retries a second later.
                throw queueException;
            }

            var consumer = new EventingBasicConsumer(channel);

            // The consumer does not await this async handler, so the client keeps delivering while
            // earlier messages are still awaiting. Handlers can therefore overlap, and every
            // channel call they make goes through ChannelLock.
            consumer.Received += async (model, deliverEventArgs) =>
            {
                T item = null;
                Exception exception = null;
                // The client lends the body only while this handler runs synchronously, so it is
                // copied before the first await.
                var body = deliverEventArgs.Body.ToArray();

                Logger.Instance.Debug($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} item getted");

                exception = await ExceptionsEater.TryCallDefaultAsync(async cancellationToken =>
                {
                    var content = await Task.Run(() => Encoding.UTF8.GetString(body), ct);

                    item = await Task.Run(() => content.Deserialize<T>(), ct);
                }, ct);

                // A null item, such as from a JSON null body, counts as a failure. The message is
                // nacked without requeue so it is not redelivered endlessly.
                if (exception != null || item == null)
                {
                    Logger.Instance.Error($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} item deserialization failed", exception);

                    exception = await TryReject(channel, deliverEventArgs.DeliveryTag, ct);
                    if (exception != null)
                    {
                        Logger.Instance.Error($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} rejection failed", exception);
                    }
                    return;
                }

                Logger.Instance.Debug($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} item deserialized");

                var rabbitDelaySession = RabbitSession.Instance;
                // Starting from Fail means any outcome not mapped below ends in rejection.
                var result = RabbitMessageProcessingResult.Fail;
                exception = await ExceptionsEater.TryCallDefaultAsync(async cancellationToken =>
                {
                    const bool success = true;

                    var resultT = await action.Invoke(item, cancellationToken);
                    if (resultT != null)
                    {
                        switch (resultT.Value == success)
                        {
                            case true:
                                // True lets the session derive the result from the item.
                                result = rabbitDelaySession.GetSuccess(item);
                                break;
                            case false:
                                // False defers to the session's CallDelay, and the result it
                                // returns decides below between ack, republish, requeue and
                                // reject.
                                result = await rabbitDelaySession.CallDelay(item, cancellationToken);
                                break;
                        }
                    }
                    else
                    {
                        // Null asks for a plain requeue. The 20 ms pause slightly delays the
                        // broker's redelivery of the same message.
                        result = RabbitMessageProcessingResult.ReSimple;
                        await Task.Delay(20, cancellationToken);
                    }
                }, ct);
                if (exception != null)
                {
                    Logger.Instance.Error($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} action failed", exception);
                    // An exception from the action or the session overrides any partial result
                    // with a rejection.
                    result = RabbitMessageProcessingResult.Fail;
                }

                Logger.Instance.Debug($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} item completed");
                // Ack acks, Re republishes a copy and acks the original, ReSimple nacks with
                // requeue, and anything else nacks without requeue.
                switch (result)
                {
                    case RabbitMessageProcessingResult.Ack:
                        Logger.Instance.Info($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} action succeeded");
                        exception = await TryAckAsync(channel, deliverEventArgs.DeliveryTag, ct);
                        if (exception != null)
                        {
                            Logger.Instance.Error($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} ack failed", exception);
                        }
                        break;
                    case RabbitMessageProcessingResult.Re:
                        Logger.Instance.Info($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} action re hard");
                        exception = await TryRequeue(channel, queueName, body, deliverEventArgs.DeliveryTag, ct);
                        if (exception != null)
                        {
                            Logger.Instance.Error($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} requeue failed", exception);
                        }
                        break;
                    case RabbitMessageProcessingResult.ReSimple:
                        Logger.Instance.Info($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} action re simple");
                        exception = await TryRequeue(channel, deliverEventArgs.DeliveryTag, ct);
                        if (exception != null)
                        {
                            Logger.Instance.Error($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} simple requeue failed", exception);
                        }
                        break;
                    default:
                        Logger.Instance.Info($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} action failed");
                        exception = await TryReject(channel, deliverEventArgs.DeliveryTag, ct);
                        if (exception != null)
                        {
                            Logger.Instance.Error($"{nameof(RabbitMqManager)} {nameof(ProcessQueue)} requeue failed", exception);
                        }
                        break;
                }
            };

            string consumerTag;
            lock (ChannelLock)
                consumerTag = channel.BasicConsume(queueName, false, consumer);
            // If the token is already cancelled, Register runs the callback at once. BasicCancel
            // errors, such as on a closed channel, are swallowed.
            ct.Register(() => ExceptionsEater.CallDefault(() => { lock (ChannelLock) channel.BasicCancel(consumerTag); }));
        }

        /// <summary>
        /// Acks only this delivery tag, not earlier ones.
        /// </summary>
        private async Task<Exception> TryAckAsync(IModel channel, ulong messageId, CancellationToken ct)
        {
            return await ExceptionsEater.TryCallDefaultAsync(cancellationToken =>
                Task.Run(() => { lock (ChannelLock) channel.BasicAck(messageId, false); }, cancellationToken), ct);
        }

        /// <summary>
        /// Republishes the body as a new persistent message to the tail of the queue, then acks the
        /// original. If the publish fails, the ack is skipped and the original stays unacked.
        /// Properties other than persistence are not carried over.
        /// </summary>
        private async Task<Exception> TryRequeue(IModel channel, string queueName, byte[] message, ulong messageId, CancellationToken ct)
        {
            return await ExceptionsEater.TryCallDefaultAsync(async cancellationToken =>
            {
                var ps = channel.CreateBasicProperties();
                ps.Persistent = true;

                await Task.Run(() =>
                {
                    lock (ChannelLock)
                        channel.BasicPublish(ExchangeName, queueName, ps, message);
                }, cancellationToken);

                await Task.Run(() => { lock (ChannelLock) channel.BasicAck(messageId, false); }, cancellationToken);
            }, ct);
        }

        /// <summary>
        /// Nack with requeue true: the broker puts the message back for redelivery.
        /// </summary>
        private async Task<Exception> TryRequeue(IModel channel, ulong messageId, CancellationToken ct)
        {
            return await ExceptionsEater.TryCallDefaultAsync(cancellationToken =>
                Task.Run(() => { lock (ChannelLock) channel.BasicNack(messageId, false, true); }, cancellationToken), ct);
        }

        /// <summary>
        /// Nack with requeue false: the broker drops the message or dead-letters it according to
        /// its own queue settings.
        /// </summary>
        private async Task<Exception> TryReject(IModel channel, ulong messageId, CancellationToken ct)
        {
            return await ExceptionsEater.TryCallDefaultAsync(cancellationToken =>
                Task.Run(() => { lock (ChannelLock) channel.BasicNack(messageId, false, false); }, cancellationToken), ct);
        }
    }
}
