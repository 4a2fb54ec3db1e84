/*
 * A contract shape with an outer ID, a client ID, a contact ID and custom fields, together with a
 * status marker enum.
 */
using System.Collections.Generic;

namespace DRADELIN.Services.SmartAnalytics
{
    public interface IContract
    {
        string OuterId { get; set; }

        long ClientId { get; set; }

        string ContactId { get; set; }

        List<CustomFieldRequest> CustomFields { get; set; }
    }

    public enum StatusMarker
    {
        /// <summary>
        /// None comes first, so an unset marker reads as None.
        /// </summary>
        None, Failed, Success, Return, Pause
    }
}
