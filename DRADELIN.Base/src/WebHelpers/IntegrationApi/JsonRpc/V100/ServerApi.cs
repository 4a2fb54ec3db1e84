using System;
using System.Collections.Generic;
using System.Configuration;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Server;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова общих функций сервера в формате JSON-PRC
    /// </summary>
    public class ServerApi
    {
        /// <summary>
        /// Ключи конфигурации с секретами сервера (строки подключения к БД, ключ антикапчи), их значения не отдаются
        /// </summary>
        private static readonly HashSet<string> SecretKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "connectionString", "tl_connectionString", "antigateKey" };

        /// <summary>
        /// Возвращает параметры по списку ключей из конфигурации сервера приложений
        /// </summary>
        public Dictionary<string, string> GetServerVars(GetServerVarsInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            var result = new Dictionary<string, string>();
            if (parameters.Keys != null && parameters.Keys.Count > 0)
            {
                var timeZoneInfoPlus = false;

                foreach (var key in parameters.Keys)
                {
                    if (key == "TimeZoneInfo")
                    {
                        if (!timeZoneInfoPlus)
                        {
                            result.Add(key, System.TimeZoneInfo.Local.Id);
                            timeZoneInfoPlus = true;
                        }
                    }
                    else if (!result.ContainsKey(key))
                    {
                        var configValue = SecretKeys.Contains(key) ? null : ConfigurationManager.AppSettings[key];

                        result.Add(key, configValue);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Возвращает идентификаторы для получения формы ввода групповых действий
        /// </summary>
        /// <returns>List of string</returns>
        public static List<string> GetVoidValidationProcessors() =>
            new List<string>
            {
                "ServerApi.GetServerVars"
            };
    }
}
