/*
 * Exposes one lazily created Config through Instance, whose Init sets an empty error and reports
 * success.
 */
using System.Xml.Serialization;

namespace DRADELIN.Base.Services.Interaction.Equifax
{
    public class Config : IConfig
    {
        private static Config _instance;
        public static Config Instance => _instance ?? (_instance = new Config());

        private Config() { }

        public bool Init(out string error)
        {
            error = "";
            // Always true, because error was just set to empty.
            return string.IsNullOrEmpty(error);
        }
    }
}
