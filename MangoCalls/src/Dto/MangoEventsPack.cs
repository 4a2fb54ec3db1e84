namespace MangoCalls.Dto
{
    using System.Collections.Generic;

    /// <summary>
    /// Several telephony events sent together, as a JSON array.
    /// </summary>
    public class MangoEventsPack : List<MangoEvent>
    {
    }
}
