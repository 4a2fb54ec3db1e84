using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRADELIN.Base.ConfigurationManagment;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.Telephony;
using DRADELIN.RabbitMq;
using DRADELIN.Telephony;
using MangoCalls.Dto;
using RabbitMQ.Client;
using Xunit;

namespace Back.Tests.Telephony
{
    /// <summary>
    /// Against the real broker on 127.0.0.1 (.ci/rabbitmq.sh starts it); RABBITMQ_URL overrides the address.
    /// The settings are read by the program's own TelephonyConfig from the loaded config keys (no database).
    /// </summary>
    public class TelephonyQueueProcessorTests
    {
        private static readonly string Url =
            Environment.GetEnvironmentVariable("RABBITMQ_URL") ?? "amqp://guest:guest@127.0.0.1:5672/";

        [Fact]
        public async Task MessageOnTheConfiguredQueueReachesTheVatsClientCache()
        {
            var key = Guid.NewGuid().ToString("N");
            var exchange = "test-" + key + "-x";
            var queue = "Telephony_MANGO_" + key;
            var keys = ConfigurationManager.DbInfoKeys;
            ConfigurationManager.DbInfoKeys = new Dictionary<string, string>(keys)
            {
                ["AZ_Enabled"] = "1",
                ["AZ_ProviderType"] = ((long)TelephonyProvider.Mango).ToString(),
                ["AZ_MangoKey"] = key,
                ["AZ_TelephonyRabbitMqConnectionString"] = Url,
                ["AZ_TelephonyExchange"] = exchange,
            };
            var cache = new CallsServeCache();
            try
            {
                using (var processor = new TelephonyQueueProcessor(RabbitMqQueuesManager.GetInstance()))
                using (var sender = RabbitMqQueuesManager.GetInstance())
                {
                    processor.Init(TelephonyConfig.Instance, cache);
                    sender.Bind(Url, exchange);
                    // An event type the client does not handle: it is logged on arrival, then rejected, so no database is reached.
                    sender.SendMessage(queue, new MangoEvent { Type = (MangoEventType)99, JsonValue = "{\"entry_id\":\"" + key + "\"}" });

                    for (var i = 0; i < 300 && cache.Logs.Count == 0; i++)
                        await Task.Delay(100);
                }
            }
            finally
            {
                ConfigurationManager.DbInfoKeys = keys;
                using (var connection = new ConnectionFactory { Uri = new Uri(Url) }.CreateConnection())
                using (var channel = connection.CreateModel())
                {
                    channel.QueueDelete(queue);
                    channel.ExchangeDelete(exchange);
                }
            }

            var log = cache.Logs.Single();
            Assert.Equal("ProcessTelephonyMessageAsync-begin", log.Message);
            Assert.Contains(key, ((MangoEvent)log.OriginalObject).JsonValue);
        }
    }
}
