/*
 * Gives static entry points to the TPS provider services; each call builds a new CommonTpsService
 * from the enabled provider configuration and either sends a command to a vehicle or reads its
 * possible commands.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Modules.Configs.TpsEvents;
using DRADELIN.Base.Services.Interaction.Tps;
using DRADELIN.Services.TpsEventsCommon;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.TpsEvents
{
    /// <summary>
    /// Утилиты для работы с ТС
    /// </summary>
    public static class VehicleUtils
    {
        /// <summary>
        /// Исполнить команду для тс
        /// </summary>
        public static async Task ExecVehicleCommand(TpsEventProviders provider, string integrationId, Tuple<string, Object> commandInfo, CancellationToken ct)
        {
            var service = new CommonTpsService(TpsEventsConfig.Instance.GetEnabledProvidersConfig());
            await service.ExecVehicleCommand(provider, integrationId, commandInfo, ct);
        }

        /// <summary>
        /// Получить возможные команды для тс
        /// </summary>
        public static async Task<IEnumerable<Tuple<string, Object>>> GetPossibleAutoCommands(TpsEventProviders provider, string integrationId, CancellationToken ct)
        {
            var service = new CommonTpsService(TpsEventsConfig.Instance.GetEnabledProvidersConfig());
            var item = await service.GetVehicleAsync(provider, integrationId, ct);
            if (item == null)
            {
                // A vehicle that is not found is reported as a SimpleErrorMessageException
                // carrying a user-facing message, rather than as an empty list.
                throw new SimpleErrorMessageException(@"Автомобиль с таким идентификатором не найден");
            }

            return item.PossibleCommands;
        }
    }
}
