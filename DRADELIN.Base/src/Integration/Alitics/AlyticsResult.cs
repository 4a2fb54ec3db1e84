/*
 * Holds transaction DTOs in a list that starts empty instead of null.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.Alitics
{
    public class AlyticsResult
    {
        public List<AlyticsRequestDTO> transactions = new List<AlyticsRequestDTO>();
    }
}
