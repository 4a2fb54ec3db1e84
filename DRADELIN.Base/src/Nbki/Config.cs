#if !BUILDMODE_XlNbkiClient

using System.Web.Hosting;
using DRADELIN.Base.Helpers;
#endif

namespace DRADELIN.Base.Nbki
{
    public class Config : IConfig
    {
        private static Config _instance;
        public static Config Instance => _instance ?? (_instance = new Config());
        
        #region Initial Start

        private Config() { }

        public static bool Init(out string error)
        {
            error = "";

            return string.IsNullOrEmpty(error);
        }

        #endregion
    }
}
