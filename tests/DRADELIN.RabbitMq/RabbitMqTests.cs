using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.RabbitMq;
using RabbitMQ.Client;
using Xunit;

namespace Back.Tests.RabbitMq
{
    /// <summary>
    /// Against the real broker on 127.0.0.1 (.ci/rabbitmq.sh starts it); RABBITMQ_URL overrides
    /// the address. Every test uses its own exchange and queue and deletes them at the end.
    /// </summary>
    public class RabbitMqTests
    {
        public class Note
        {
            public string MessageId { get; set; }
            public string Text { get; set; }
        }

        private static readonly string Url =
            Environment.GetEnvironmentVariable("RABBITMQ_URL") ?? "amqp://guest:guest@127.0.0.1:5672/";

        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>Runs work on a channel of a connection of its own, apart from the managers under test.</summary>
        private static void OnChannel(Action<IModel> work)
        {
            using (var connection = new ConnectionFactory { Uri = new Uri(Url) }.CreateConnection())
            using (var channel = connection.CreateModel())
                work(channel);
        }

        private static QueueDeclareOk Declared(string queue)
        {
            QueueDeclareOk declared = null;
            OnChannel(channel => declared = channel.QueueDeclarePassive(queue));
            return declared;
        }

        private static void DeleteQueue(string exchange, string queue)
        {
            OnChannel(channel =>
            {
                channel.QueueDelete(queue);
                channel.ExchangeDelete(exchange);
            });
        }

        [Fact]
        public async Task ManagerDeliversSentMessageToConsumer()
        {
            var name = "test-" + Guid.NewGuid().ToString("N");
            var received = new TaskCompletionSource<Note>();
            using (var manager = RabbitMqManager.GetInstance())
            {
                manager.Bind(Url, name + "-x");
                manager.ConsumeQueue<Note>(name, (note, ct) =>
                {
                    received.TrySetResult(note);
                    return Task.FromResult<bool?>(true);
                });
                manager.SendMessage(name, new Note { MessageId = "1", Text = "привет" });

                Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(Wait)));
                Assert.Equal("привет", received.Task.Result.Text);
            }
            DeleteQueue(name + "-x", name);
        }

        [Fact]
        public async Task ManagerUnconsumeCancelsTheConsumerOnTheBroker()
        {
            var name = "test-" + Guid.NewGuid().ToString("N");
            using (var manager = RabbitMqManager.GetInstance())
            {
                manager.Bind(Url, name + "-x");
                manager.SendMessage(name, new Note { MessageId = "0", Text = "declare" });
                manager.ConsumeQueue<Note>(name, (note, ct) => Task.FromResult<bool?>(true));
                for (var i = 0; i < 100 && Declared(name).ConsumerCount == 0; i++)
                    await Task.Delay(100);
                Assert.Equal(1u, Declared(name).ConsumerCount);

                manager.UnconsumeQueue(name);

                Assert.Equal(0u, Declared(name).ConsumerCount);
            }
            DeleteQueue(name + "-x", name);
        }

        [Fact]
        public void QueuesManagerSendsAgainAfterTheBrokerClosedItsChannel()
        {
            var name = "test-" + Guid.NewGuid().ToString("N");
            OnChannel(channel => channel.QueueDeclare(name + "-other", false, false, false, null));
            using (var manager = RabbitMqQueuesManager.GetInstance())
            {
                manager.Bind(Url, name + "-x");
                // The queue exists with other flags, so the broker refuses the declaration and closes the channel.
                Assert.ThrowsAny<Exception>(() => manager.SendMessage(name + "-other", new Note { MessageId = "1", Text = "refused" }));

                manager.SendMessage(name, new Note { MessageId = "2", Text = "sent" });
            }
            OnChannel(channel => channel.QueueDelete(name + "-other"));
            Assert.Equal(1u, Declared(name).MessageCount);
            DeleteQueue(name + "-x", name);
        }

        [Fact]
        public async Task QueuesManagerRepublishesOnFalseThenAcks()
        {
            var name = "test-" + Guid.NewGuid().ToString("N");
            var seen = new List<string>();
            var done = new TaskCompletionSource<bool>();
            using (var manager = RabbitMqQueuesManager.GetInstance())
            {
                manager.Bind(Url, name + "-x");
                manager.ConsumeQueue<Note>(name, 100, (note, ct) =>
                {
                    lock (seen) seen.Add(note.Text);
                    // The first delivery asks for a retry, the second one succeeds.
                    if (seen.Count == 1) return Task.FromResult<bool?>(false);
                    done.TrySetResult(true);
                    return Task.FromResult<bool?>(true);
                });
                await manager.SendMessageAsync(name, new Note { MessageId = "2", Text = "again" }, CancellationToken.None);

                Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(Wait)));
                manager.UnconsumeQueue(name);
            }
            Assert.Equal(new[] { "again", "again" }, seen);
            DeleteQueue(name + "-x", name);
        }

        [Fact]
        public async Task QueuesManagerRejectsBodyThatIsNoMessage()
        {
            var name = "test-" + Guid.NewGuid().ToString("N");
            var calls = 0;
            using (var manager = RabbitMqQueuesManager.GetInstance())
            {
                manager.Bind(Url, name + "-x");
                manager.SendMessage(name, "not an object");
                manager.ConsumeQueue<Note>(name, 100, (note, ct) =>
                {
                    Interlocked.Increment(ref calls);
                    return Task.FromResult<bool?>(true);
                });

                // The rejected body leaves the queue without reaching the handler.
                uint left = 1;
                for (var i = 0; i < 100 && left > 0; i++)
                {
                    await Task.Delay(100);
                    left = Declared(name).MessageCount;
                }
                manager.UnconsumeQueue(name);
                Assert.Equal(0u, left);
            }
            Assert.Equal(0, calls);
            DeleteQueue(name + "-x", name);
        }
    }
}
