/*
 * Converts a Stels Vehicle into the common TpsAutoInfo. It reads the vehicle's text flags without
 * regard to case and uses them to build the list of commands offered for that vehicle.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Services.StelsTps.Dto;
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Services.StelsTps
{
    public static class StelsExtention
    {
        /// <summary>
        /// Throws ArgumentNullException on a null vehicle. Id and GosNumber are copied across
        /// unchanged.
        /// </summary>
        public static TpsAutoInfo ToCommonTpsAuto(this Vehicle auto)
        {
            if (auto == null)
            {
                throw new ArgumentNullException(nameof(auto));
            }
            var tempBlocked = auto?.Blocked ?? "";
            // Each flag stays null unless its text is "true" or "false" in any case, so values
            // such as "1" or an empty string add no command.
            bool? blocked = null;
            bool? allowBlockingControl = null;
            if (String.Equals(tempBlocked, "true", StringComparison.InvariantCultureIgnoreCase))
            {
                blocked = true;
            }
            else if (String.Equals(tempBlocked, "false", StringComparison.InvariantCultureIgnoreCase))
            {
                blocked = false;
            }
            var tempAllowCarControl = auto?.AllowBlockingControl ?? "";
            if (String.Equals(tempAllowCarControl, "true", StringComparison.InvariantCultureIgnoreCase))
            {
                allowBlockingControl = true;
            }
            else if (String.Equals(tempAllowCarControl, "false", StringComparison.InvariantCultureIgnoreCase))
            {
                allowBlockingControl = false;
            }
            // Each tuple pairs a command label with the value that command carries, and both
            // labels can be present. For example, Blocked "TRUE" with AllowBlockingControl "yes"
            // gives only ("Разблокировать", false).
            var resp = new List<Tuple<string, object>>();
            if (allowBlockingControl == true)
            {
                resp.Add(new Tuple<string, object>("Заблокировать", true));
            }
            if (blocked == true)
            {
                resp.Add(new Tuple<string, object>("Разблокировать", false));
            }
            var result = new TpsAutoInfo
            {
                Id = auto.Id,
                ProviderType = TpsEventProviders.Stels,
                GosNumber = auto.GosNumber,
                PossibleCommands = resp
            };
            return result;
        }
    }
}
