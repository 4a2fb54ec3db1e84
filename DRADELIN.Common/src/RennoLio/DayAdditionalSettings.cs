/*
 * Holds a list of string flags, which starts out as an empty list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RennoLio
{
    public partial class Config
    {
        public class DayAdditionalSettings
        {
            public List<string> CheckedFlags { get; set; } = new List<string>();
        }
    }
}
