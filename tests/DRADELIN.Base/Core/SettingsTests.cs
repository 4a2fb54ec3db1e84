using System;
using System.Collections.Generic;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Server;
using Xunit;
using BaseConfig = DRADELIN.Base.Config;
using StoredSettings = DRADELIN.Base.ConfigurationManagment.ConfigurationManager;

namespace Back.Tests.Base.Core
{
    /// <summary>
    /// Settings from the application's appSettings (server variables) and from the loaded config keys.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void ServerVariablesAreReadFromAppSettingsForASignedInUserOnly()
        {
            // any signed-in user will do; one built without the user catalog (it sits in the database)
            var user = (Tortalor.Aquilon2.Core.User)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Tortalor.Aquilon2.Core.User));
            var input = new GetServerVarsInputDto { CurrentUser = user, Keys = { "TimeZoneInfo", "noSuchKey", "TimeZoneInfo", "noSuchKey" } };

            var vars = new ServerApi().GetServerVars(input);

            Assert.Equal(2, vars.Count);
            Assert.Equal(TimeZoneInfo.Local.Id, vars["TimeZoneInfo"]);
            Assert.Null(vars["noSuchKey"]);
            input.CurrentUser = null;
            Assert.Throws<UnauthorizedAccessException>(() => new ServerApi().GetServerVars(input));
        }

        [Fact]
        public void ServerVariablesLeaveOutTheConnectionString()
        {
            var user = (Tortalor.Aquilon2.Core.User)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Tortalor.Aquilon2.Core.User));
            // the web program's appSettings hold these two; the tests have no config file, so they are put into
            // the configuration that Mono's ConfigurationManager keeps (it builds AppSettings from it on each read;
            // the first read sets that configuration up)
            Assert.Null(System.Configuration.ConfigurationManager.AppSettings["connectionString"]);
            var configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            var appSettings = ((System.Configuration.Configuration)configSystem.GetType().GetProperty("Configuration", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(configSystem)).AppSettings.Settings;
            appSettings.Add("connectionString", "Data Source=127.0.0.1;User ID=back;Password=back");
            appSettings.Add("rootPath", "/");
            try
            {
                var vars = new ServerApi().GetServerVars(new GetServerVarsInputDto { CurrentUser = user, Keys = { "connectionString", "rootPath" } });

                Assert.Null(vars["connectionString"]);
                Assert.Equal("/", vars["rootPath"]);
            }
            finally
            {
                appSettings.Remove("connectionString");
                appSettings.Remove("rootPath");
            }
        }

        [Fact]
        public void StoredSettingIsTakenFromTheLoadedKeys()
        {
            var keys = StoredSettings.DbInfoKeys;
            try
            {
                StoredSettings.DbInfoKeys = new Dictionary<string, string> { { "AZ_programRegion", "77" } };

                Assert.True(BaseConfig.InitConfigurationValue("programRegion", out var value, "0", out var error));
                Assert.Equal("77", value);
                Assert.Equal("", error);
                Assert.Null(BaseConfig.GetConfigurationValue("regKey"));
            }
            finally
            {
                StoredSettings.DbInfoKeys = keys;
            }
        }

        [Fact]
        public void TheTelephonySettingsCopyKeepsTheValuesItWasTakenWith()
        {
            var keys = StoredSettings.DbInfoKeys;
            try
            {
                StoredSettings.DbInfoKeys = new Dictionary<string, string>
                {
                    { "AZ_Enabled", "1" }, { "AZ_MangoKey", "key-1" },
                    { "AZ_TelephonyRabbitMqConnectionString", "amqp://broker-1/" }, { "AZ_TelephonyExchange", "exchange-1" },
                };
                // what ApiService.InitConfiguration takes before a reload, to compare with after it
                var old = new TelephonyConfigProxy(TelephonyConfig.Instance);
                StoredSettings.DbInfoKeys = new Dictionary<string, string>();

                Assert.True(old.Enabled);
                Assert.Equal("key-1", old.MangoKey);
                Assert.Equal("amqp://broker-1/", old.RabbitMqConnectionString);
                Assert.Equal("exchange-1", old.TelephonyExchange);
            }
            finally
            {
                StoredSettings.DbInfoKeys = keys;
            }
        }
    }
}
