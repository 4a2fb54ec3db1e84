/*
 * Wraps a Wazzup24 error response; errors stays null when the JSON has no errors field.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class WazzupErrorList
    {
        //DRADELIN.Base.Integration.Wazzup24.Classes.WazzupErrorList
        public List<WazzaupError> errors { get; set; }
    }
}
