/*
 * Wraps one RabbitMQ connection and channel to publish JSON-serialized messages to durable queues
 * through a topic exchange, and to run polling consumers that pull those messages one at a time.
 * Callers first call the public Bind with a connection URI and an exchange name. SendMessage and
 * each consumer loop call the private Bind again, so a channel closed by the broker is recreated.
 * Lock guards the binding state and the consumer registry, while ChannelLock serializes the calls
 * made on the shared channel. ConsumeQueue registers one cancellation source per queue name and
 * starts a background loop. That loop binds, declares the queue, gets a message and runs the
 * caller's handler, then settles the message according to the handler's result.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.Utils.Logging;
using DRADELIN.Base.Common.Utils.Tasks;

namespace DRADELIN.RabbitMq
{
    public class RabbitMqQueuesManager : IDisposable
    {
        /// <summary>
        /// Returns a new manager on every call, since the constructor is private, so two callers
        /// never share connections or consumer registrations.
        /// </summary>
        public static RabbitMqQueuesManager GetInstance()
        {
            return new RabbitMqQueuesManager();
        }

        /// <summary>
        /// Maps each queue name to the token source of its running consumer loop. ConsumeQueue
        /// enforces at most one consumer per queue name. UnconsumeQueue and UnconsumeAllQueues
        /// remove entries and cancel and dispose their sources.
        /// </summary>
        private ConcurrentDictionary<string, CancellationTokenSource> Consumers { get; }
            = new ConcurrentDictionary<string, CancellationTokenSource>();

        private object Lock { get; } = new object();
        /// <summary>
        /// Serializes the calls made on the shared IModel, which the send path and every consumer
        /// loop use from different threads. An IModel is not meant for concurrent use.
        /// </summary>
        private object ChannelLock { get; } = new object();

        private RabbitMqQueuesManager()
        {
        }

        #region Binding

        /// <summary>
        /// The checks run once outside the lock to fail early, and again inside it because another
        /// thread may dispose or bind in between. Binding an already bound manager throws instead
        /// of switching targets; Rebind is the way to change them.
        /// </summary>
        public void Bind(string connectionString, string exchangeName)
        {
            if (string.IsNullOrEmpty(exchangeName)) throw new ArgumentNullException(nameof(exchangeName));
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentNullException(nameof(connectionString));
            if (Disposed) throw new ObjectDisposedException(GetType().Name);
            if (Binded) throw new InvalidOperationException();

            lock (Lock)
            {
                if (Disposed) throw new ObjectDisposedException(GetType().Name);
                if (Binded) throw new InvalidOperationException();

                // These must be set before the private Bind runs, because it reads
                // ConnectionString to build the URI.
                ExchangeName = exchangeName;
                ConnectionString = connectionString;
                Bind();
            }
        }

        /// <summary>
        /// Connects only when not yet bound, and replaces a closed channel while the connection is
        /// up. Lock is a Monitor and so reentrant, which lets the
        /// public Bind and Rebind call this while already holding it.
        /// </summary>
        private void Bind()
        {
            if (Disposed) throw new ObjectDisposedException(GetType().Name);
            // Lock-free fast path for the usual case, where the manager is already bound and the
            // channel is open. This runs on every send and every consumer iteration.
            if (Binded && Channel?.IsOpen == true) return;
            lock (Lock)
            {
                if (Disposed) throw new ObjectDisposedException(GetType().Name);
                if (Binded && Channel?.IsOpen == true) return;
                // When the connection itself is also down, the old channel is left in place. The
                // client's automatic recovery is relied on to restore the connection.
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
                    // The Uri constructor throws on a null or malformed string. That exception
                    // lands in the catch below, just like a failed connect.
                    ConnectionFactory = new ConnectionFactory
                    {
                        AutomaticRecoveryEnabled = true,
                        Uri = new Uri(ConnectionString)
                    };
                    Connection = ConnectionFactory.CreateConnection()
                                 ?? throw new InvalidOperationException();
                    Channel = Connection.CreateModel();

                    // Both handlers only log. ClearResources detaches them before it disposes the
                    // connection.
                    Connection.ConnectionBlocked += ConnectionOnConnectionBlocked;
                    Connection.ConnectionShutdown += ConnectionOnConnectionShutdown;

                    Binded = true;
                    return;
                }
                catch
                {
                    // A failure part-way, such as a channel that can't be opened after the
                    // connection succeeded, disposes whatever was created. Binded stays false, so
                    // the next Bind starts from scratch.
                    ClearResources();
                    throw;
                }
            }
        }

        private void ConnectionOnConnectionShutdown(object sender, ShutdownEventArgs shutdownEventArgs)
        {
            Logger.Instance.Warning($"{nameof(RabbitMqQueuesManager)} {nameof(ConnectionOnConnectionShutdown)} {shutdownEventArgs?.ClassId} {shutdownEventArgs?.Cause}");
        }

        private void ConnectionOnConnectionBlocked(object sender, RabbitMQ.Client.Events.ConnectionBlockedEventArgs connectionBlockedEventArgs)
        {
            Logger.Instance.Warning($"{nameof(RabbitMqQueuesManager)} {nameof(ConnectionOnConnectionBlocked)} {connectionBlockedEventArgs?.Reason}");
        }

        /// <summary>
        /// True from a successful connect until Unbind. It means a connection was set up, not that
        /// it is open right now.
        /// </summary>
        private bool Binded { get; set; }

        /// <summary>
        /// Once set it is never reset. Every public entry point and each consumer iteration checks
        /// it.
        /// </summary>
        private bool Disposed { get; set; }
        private ConnectionFactory ConnectionFactory { get; set; }
        private IConnection Connection { get; set; }
        private IModel Channel { get; set; }
        private string ConnectionString { get; set; }
        private string ExchangeName { get; set; }

        /// <summary>
        /// Unbinds first, then cancels every consumer. A loop waiting on a delay ends through
        /// OperationCanceledException. Repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (Disposed) return;
            lock (Lock)
            {
                if (Disposed) return;
                Unbind();
                UnconsumeAllQueues();
                Disposed = true;
            }
        }

        /// <summary>
        /// Consumer loops keep running after this. Their next Bind attempt fails because
        /// ConnectionString is null, so they retry every second until Bind or Rebind supplies a
        /// target again.
        /// </summary>
        public void Unbind()
        {
            if (!Binded) return;
            lock (Lock)
            {
                if (!Binded) return;
                Binded = false;
                ExchangeName = null;
                ConnectionString = null;
                ClearResources();
            }
        }

        /// <summary>
        /// Called only while Lock is held. Each dispose goes through ExceptionsEater.CallDefault,
        /// so a throwing dispose still lets the fields be nulled.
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
        /// Holding Lock across both steps hides the gap between unbinding and binding from other
        /// threads. Unlike Bind, this does not fail when the manager is already bound. If the new
        /// Bind throws, the manager is left unbound.
        /// </summary>
        public void Rebind(string connectionString, string exchangeName)
        {
            lock (Lock)
            {
                Unbind();
                Bind(connectionString, exchangeName);
            }
        }

        #endregion

        #region Queue send

        /// <summary>
        /// The token only keeps the work from starting. Once SendMessage runs on the pool thread,
        /// it finishes regardless of cancellation.
        /// </summary>
        public async Task SendMessageAsync<T>(string queueName, T message, CancellationToken ct)
        {
            await Task.Run(() => SendMessage(queueName, message), ct);
        }

        public void SendMessage<T>(string queueName, T message)
        {
            if (string.IsNullOrEmpty(queueName)) throw new ArgumentNullException(nameof(queueName));
            if (Disposed) throw new ObjectDisposedException(GetType().Name);
            if (!Binded) throw new InvalidOperationException();
            // Replaces a channel that was closed since the last call before publishing on it.
            Bind();
            lock (ChannelLock)
            {
                var channel = Channel
                              ?? throw new InvalidOperationException();
                // The queue, the durable topic exchange and the binding are declared on every
                // send. The broker accepts repeated declares with matching arguments, so the first
                // message to a new queue name creates that queue. The routing key equals the queue
                // name, so this binding delivers the message to this queue.
                channel.QueueDeclare(queueName, true, false, false, null);
                channel.ExchangeDeclare(ExchangeName, ExchangeType.Topic, true);

                channel.QueueBind(queueName, ExchangeName, queueName);
                // A null serialization becomes an empty body. Persistent asks the broker to store
                // the message on disk in the durable queue.
                var payload = Encoding.UTF8.GetBytes(message.Serialize() ?? "");
                var props = channel.CreateBasicProperties();
                props.Persistent = true;
                
                channel.BasicPublish(ExchangeName, queueName,props, payload);
            }
        }

        #endregion

        #region Queue receive

        /// <summary>
        /// processDelay is the wait in milliseconds after an empty poll. The handler returns true
        /// to ack, false to republish the message at the tail of the queue, and null to nack with
        /// requeue. If the handler throws, the message is rejected. This method returns right away.
        /// </summary>
        public void ConsumeQueue<T>(string queueName, int processDelay,
            Func<T, CancellationToken, Task<bool?>> action) where T : class
        {
            if (string.IsNullOrEmpty(queueName)) throw new ArgumentNullException(nameof(queueName));
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (Disposed) throw new ObjectDisposedException(GetType().Name);
            CancellationTokenSource cts = null;
            lock (Lock)
            {
                if (Disposed) throw new ObjectDisposedException(GetType().Name);

                cts = new CancellationTokenSource();
                // The factory hands back the source created just above. If the key already
                // existed, another loop owns this queue, so the new source is disposed and the
                // call throws. Lock keeps this check-and-insert from interleaving with
                // UnconsumeAllQueues.
                var existCts = Consumers.GetOrAdd(queueName, q =>
                {
                    return cts;
                });
                if (!ReferenceEquals(cts, existCts))
                {
                    cts.Dispose();
                    throw new InvalidOperationException();
                }
            }

            // The loop does not need the manager to be bound yet. It retries Bind every second
            // until it succeeds.
            IndependentTaskRunner.Instance.ProcessTask(() => ConsumeQueueAsyncSafe(queueName, processDelay, action, cts.Token));
        }

        /// <summary>
        /// An unknown name is ignored. Cancelling stops the loop at its next await on the token.
        /// </summary>
        public void UnconsumeQueue(string queueName)
        {
            if (string.IsNullOrEmpty(queueName)) throw new ArgumentNullException(nameof(queueName));
            lock (Lock)
            {
                if (Consumers.TryRemove(queueName, out var cts))
                {
                    cts.Cancel();
                    cts.Dispose();
                }
            }
        }

        /// <summary>
        /// Cancelling and clearing under Lock means ConsumeQueue cannot add a source in between
        /// that would then be removed without being cancelled.
        /// </summary>
        public void UnconsumeAllQueues()
        {
            lock (Lock)
            {
                foreach (var v in Consumers)
                {
                    v.Value.Cancel();
                    v.Value.Dispose();
                }

                Consumers.Clear();
            }
        }

        /// <summary>
        /// Cancellation is logged at Info and ends the loop quietly, including when Task.Delay
        /// throws on the cancelled token in the retry paths. Any other exception escapes to
        /// IndependentTaskRunner.
        /// </summary>
        private async Task ConsumeQueueAsyncSafe<T>(string queueName, int processDelay,
            Func<T, CancellationToken, Task<bool?>> action, CancellationToken ct) where T : class
        {
            try
            {
                await ConsumeQueueAsync(queueName, processDelay, action, ct);
            }
            catch (OperationCanceledException e)
            {
                Logger.Instance.Info(nameof(RabbitMqQueuesManager) + " " + nameof(ConsumeQueueAsyncSafe) + " cancellation requested", e);
            }
        }

        private async Task ConsumeQueueAsync<T>(string queueName, int processDelay,
            Func<T, CancellationToken, Task<bool?>> action, CancellationToken ct) where T : class
        {
            // Each iteration handles at most one message. Dispose also cancels ct, so a loop
            // waiting in a delay leaves through OperationCanceledException.
            while (!Disposed && !ct.IsCancellationRequested)
            {
                var bindException = await ExceptionsEater.TryCallDefaultAsync(async c =>
                {
                    // Bind runs on the thread pool because connecting blocks. A failure, such as
                    // an unreachable broker or no connection string after Unbind, backs off for
                    // one second.
                    await Task.Run(() => Bind(), c);
                }, ct);
                if (bindException != null)
                {
                    Logger.Instance.Warning($"{nameof(RabbitMqQueuesManager)} {nameof(ConsumeQueueAsync)} " +
                                            $"{nameof(Connection)} binding failed", bindException);
                    await Task.Delay(1000, ct);
                    continue;
                }

                var consumeException = await ExceptionsEater.TryCallDefaultAsync(async c =>
                {
                    // ProcessQueue handles its own channel errors. Anything it lets escape is
                    // logged as unhandled and also backs off for one second.
                    await ProcessQueue(queueName, processDelay, action, c);
                }, ct);
                if (consumeException != null)
                {
                    Logger.Instance.Error($"{nameof(RabbitMqQueuesManager)} {nameof(ConsumeQueueAsync)} " +
                                          "Unhandled exception in " + nameof(ProcessQueue), consumeException);
                    await Task.Delay(1000, ct);
                    continue;
                }
            }
        }

        private async Task ProcessQueue<T>(string queueName, int processDelay,
            Func<T, CancellationToken, Task<bool?>> action, CancellationToken ct) where T : class
        {
            // Captured once, so the get and the final ack or nack use the same channel. Delivery
            // tags are valid only on the channel that received the message. If Bind replaces
            // Channel meanwhile, settling on the old channel fails and the broker redelivers the
            // unacked message.
            var channel = Channel;
            if (channel == null)
            {
                Logger.Instance.Warning(nameof(RabbitMqQueuesManager) + " " + nameof(ProcessQueue) + " " +
                                        nameof(channel) + " is null");
                await Task.Delay(1000, ct);
                return;
            }
            var queueDeclareException = await ExceptionsEater.TryCallDefaultAsync(
                async c => {
                    // Declaring here creates the queue even if nothing was ever sent to it.
                    // Without it, BasicGet on a missing queue would get a channel error that
                    // closes the channel.
                    await Task.Run(() => { lock (ChannelLock) { channel.QueueDeclare(queueName, true, false, false, null); } }, c);
                }, ct);
            if (queueDeclareException != null)
            {
                Logger.Instance.Error(
                    $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} queue creation failed",
                    queueDeclareException);
                await Task.Delay(1000, ct);
                return;
            }

            BasicGetResult rmqMessage = null;
            var getException = await ExceptionsEater.TryCallDefaultAsync(async c =>
            {
                // autoAck is false, so the message stays unacked until one of the settle calls
                // below. A null result means the queue was empty.
                rmqMessage = await Task.Run(() => { lock (ChannelLock) { return channel.BasicGet(queueName, false); } }, c);
            }, ct);

            if (getException != null)
            {
                await Task.Delay(1000, ct);
                Logger.Instance.Error(
                    $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} item get failed",
                    getException);
                return;
            }
            if (rmqMessage == null)
            {
                // For example, 0 or 50 becomes a 100 ms wait and 500 stays 500. Only the local
                // copy changes, so the check repeats on every empty poll.
                if (processDelay < 100)
                {
                    processDelay = 100;
                }
                await Task.Delay(processDelay, ct);
                return;
            }


            Logger.Instance.Debug(
                $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} item getted");

            T message = null;
            var deserializeException = await ExceptionsEater.TryCallDefaultAsync(async c =>
            {
                // Decoded as UTF-8, matching SendMessage.
                var content = await Task.Run(() => Encoding.UTF8.GetString(rmqMessage.Body.ToArray()), ct);
                message = await Task.Run(() => content.Deserialize<T>(), ct);
            }, ct);
            // Deserializing to null counts as a failure, the same as an exception.
            if (deserializeException != null || message == null)
            {
                Logger.Instance.Error(
                    $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} item deserialization failed",
                    deserializeException);

                // Nacked without requeue so an unreadable message is not redelivered forever.
                // Whether it is dropped or dead-lettered depends on the queue's broker settings.
                var rejectionException = await TryReject(channel, rmqMessage.DeliveryTag, ct);
                if (rejectionException != null)
                {
                    Logger.Instance.Error(
                        $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} rejection failed",
                        rejectionException);
                }
                return;
            }


            Logger.Instance.Debug(
                $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} item deserialized");

            // Fail is the default. A handler exception before any assignment therefore rejects the
            // message.
            var result = RabbitMessageProcessingResult.Fail;
            var actionException = await ExceptionsEater.TryCallDefaultAsync(async c =>
            {
                // Mapping is true to Ack, false to Re and null to ReSimple. The 20 ms pause on the
                // two retry outcomes slows the loop on a message that keeps failing.
                const bool success = true;
                var res = await action(message, c);
                if(res.HasValue)
                {
                    
                    if (res.GetValueOrDefault() == success)
                    {
                        result = RabbitMessageProcessingResult.Ack;
                    }
                    else
                    {
                        result = RabbitMessageProcessingResult.Re;
                        await Task.Delay(20, c);
                    }
                }
                else
                {
                    result = RabbitMessageProcessingResult.ReSimple;
                    await Task.Delay(20, c);
                }
            }, ct);

            if (actionException != null)
            {
                Logger.Instance.Error(
                    $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} {nameof(action)} failed",
                    actionException);
                // Reset here because the 20 ms delays run after result is set and can throw on
                // cancellation. Such a throw then rejects the message rather than requeuing it.
                result = RabbitMessageProcessingResult.Fail;
            }
            Logger.Instance.Debug(
                $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} item completed");
            switch (result)
            {
                case RabbitMessageProcessingResult.Ack:
                {
                    Logger.Instance.Info(nameof(RabbitMqQueuesManager) + " " + nameof(ProcessQueue) + " " + nameof(action) + " succeeded");
                    
                    var ackException = await TryAckAsync(channel, rmqMessage.DeliveryTag, ct);
                    if (ackException != null)
                    {
                        Logger.Instance.Error(
                            $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} ack failed",
                            ackException);
                    }
                    break;
                }
                case RabbitMessageProcessingResult.Re:
                {
                        Logger.Instance.Info(nameof(RabbitMqQueuesManager) + " " + nameof(ProcessQueue) + " " + nameof(action) + " re hard");
                        // Republishes the same body through the exchange, with the queue name as
                        // routing key, so the copy joins the tail of the queue. The original
                        // delivery is then acked. Only persistence is set on the copy; the other
                        // original properties are not carried over.
                        var requeueException = await TryRequeue(channel, queueName,rmqMessage.Body.ToArray(), rmqMessage.DeliveryTag, ct);
                        if (requeueException != null)
                        {
                            Logger.Instance.Error(
                                $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} requeue failed",
                                requeueException);
                        }

                        break;
                }
                case RabbitMessageProcessingResult.ReSimple:
                {
                        Logger.Instance.Info(nameof(RabbitMqQueuesManager) + " " + nameof(ProcessQueue) + " " + nameof(action) + " re simple");

                        // Nack with requeue returns the same delivery to the queue, so it can be
                        // fetched again at once.
                        var requeueException = await TryRequeue(channel, rmqMessage.DeliveryTag, ct);
                        if (requeueException != null)
                        {
                            Logger.Instance.Error(
                                $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} simple requeue failed",
                                requeueException);
                        }

                        break;
                }
                case RabbitMessageProcessingResult.Fail:
                default:
                {
                    Logger.Instance.Info(nameof(RabbitMqQueuesManager) + " " + nameof(ProcessQueue) + " " + nameof(action) + " failed");
                    // Fail and any other value reject without requeue.
                    var rejectionException = await TryReject(channel, rmqMessage.DeliveryTag, ct);
                    if (rejectionException != null)
                    {
                        Logger.Instance.Error(
                            $"{nameof(RabbitMqQueuesManager)} {nameof(ProcessQueue)} requeue failed",
                            rejectionException);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// multiple=false acks only this delivery tag, not every earlier one on the channel.
        /// </summary>
        private async Task<Exception> TryAckAsync(IModel channel, ulong messageId, CancellationToken ct)
        {
            return await ExceptionsEater.TryCallDefaultAsync(async c =>
            {
                await Task.Run(() => { lock (ChannelLock) { channel.BasicAck(messageId, false); } }, c);
            }, ct);
        }

        /// <summary>
        /// Publish comes before ack, so a crash between the two leaves the message twice rather
        /// than losing it. Both steps share one TryCallDefaultAsync, so a failed publish skips the
        /// ack.
        /// </summary>
        private async Task<Exception> TryRequeue(IModel channel, string queueName, byte[] message, ulong messageId, CancellationToken ct)
        {
            return await ExceptionsEater.TryCallDefaultAsync(async c =>
            {
                var properties = channel.CreateBasicProperties();
                properties.Persistent = true;
                await Task.Run(() => { lock (ChannelLock) { channel.BasicPublish(ExchangeName, queueName,properties, message); } }, c);

                await Task.Run(() => { lock (ChannelLock) { channel.BasicAck(messageId, false); } }, c);
            }, ct);
        }

        /// <summary>
        /// multiple=false limits the nack to this tag, and requeue=true gives the message back to
        /// the broker.
        /// </summary>
        private async Task<Exception> TryRequeue(IModel channel, ulong messageId, CancellationToken ct)
        {
            return await ExceptionsEater.TryCallDefaultAsync(async c =>
            {
                await Task.Run(() => { lock (ChannelLock) { channel.BasicNack(messageId, false, true); } }, c);
            }, ct);
        }

        /// <summary>
        /// requeue=false, so the broker does not put the message back into this queue.
        /// </summary>
        private async Task<Exception> TryReject(IModel channel, ulong messageId, CancellationToken ct)
        {
            return await ExceptionsEater.TryCallDefaultAsync(async c =>
            {
                await Task.Run(() => { lock (ChannelLock) { channel.BasicNack(messageId, false, false); } }, c);
            }, ct);
        }

        #endregion
    }
}
