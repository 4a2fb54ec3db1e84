/*
 * Tests two things: ServerApi.GetServerVars, which answers requested keys from appSettings for a
 * signed-in user, and the Base Config readers, which look up the static
 * ConfigurationManager.DbInfoKeys dictionary. Some tests swap shared static state: either the .NET
 * configuration system, through its non-public configSystem field, or DbInfoKeys. Each of them
 * saves the old value first and restores it in a finally block, so later tests see it unchanged.
 * The last test shows that a TelephonyConfigProxy keeps the values it was created with after the
 * keys are emptied.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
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
            // Duplicate keys collapse: four requested keys give two entries. A key that
            // appSettings lacks maps to null instead of being left out.
            var input = new GetServerVarsInputDto { CurrentUser = user, Keys = { "TimeZoneInfo", "noSuchKey", "TimeZoneInfo", "noSuchKey" } };

            var vars = new ServerApi().GetServerVars(input);

            Assert.Equal(2, vars.Count);
            Assert.Equal(TimeZoneInfo.Local.Id, vars["TimeZoneInfo"]);
            Assert.Null(vars["noSuchKey"]);
            input.CurrentUser = null;
            Assert.Throws<UnauthorizedAccessException>(() => new ServerApi().GetServerVars(input));
        }

        /// <summary>
        /// The application's appSettings as a configuration that holds only them (the tests have no config file).
        /// </summary>
        private class AppSettingsOnly : System.Configuration.Internal.IInternalConfigSystem
        {
            public NameValueCollection Settings { get; } = new NameValueCollection();
            /// <summary>
            /// Only the appSettings section is served; every other section reads as null.
            /// </summary>
            public object GetSection(string configKey) => configKey == "appSettings" ? Settings : null;
            public void RefreshConfig(string sectionName) { }
            public bool SupportsUserConfig => false;
        }

        [Fact]
        public void ServerVariablesLeaveOutTheConnectionString()
        {
            var user = (Tortalor.Aquilon2.Core.User)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Tortalor.Aquilon2.Core.User));
            // the web program's appSettings hold both keys; the first read sets up the configuration that is put back after
            Assert.Null(System.Configuration.ConfigurationManager.AppSettings["connectionString"]);
            // Uses reflection on ConfigurationManager's non-public static configSystem field.
            // Restoring the saved value in finally means a failing assert cannot leave
            // AppSettingsOnly in place for other tests.
            var configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var saved = configSystem.GetValue(null);
            configSystem.SetValue(null, new AppSettingsOnly { Settings = { { "connectionString", "Data Source=127.0.0.1;User ID=back;Password=back" }, { "rootPath", "/" } } });
            try
            {
                var vars = new ServerApi().GetServerVars(new GetServerVarsInputDto { CurrentUser = user, Keys = { "connectionString", "rootPath" } });

                // The key is present in appSettings yet comes back null, while rootPath from the
                // same source is returned, so GetServerVars withholds the connection string.
                Assert.Null(vars["connectionString"]);
                Assert.Equal("/", vars["rootPath"]);
            }
            finally
            {
                configSystem.SetValue(null, saved);
            }
        }

        [Fact]
        public void StoredSettingIsTakenFromTheLoadedKeys()
        {
            var keys = StoredSettings.DbInfoKeys;
            try
            {
                // Stored keys carry an "AZ_" prefix, so asking for "programRegion" finds
                // "AZ_programRegion" and gives "77". The default "0" goes unused because the key
                // exists, and the error text is empty on success.
                StoredSettings.DbInfoKeys = new Dictionary<string, string> { { "AZ_programRegion", "77" } };

                Assert.True(BaseConfig.InitConfigurationValue("programRegion", out var value, "0", out var error));
                Assert.Equal("77", value);
                Assert.Equal("", error);
                // A name absent from the loaded keys gives null.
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
                // Emptying the keys after the proxy is built shows that it holds its own values
                // rather than reading TelephonyConfig.Instance later.
                StoredSettings.DbInfoKeys = new Dictionary<string, string>();

                // Enabled reads as true from the stored "1".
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
