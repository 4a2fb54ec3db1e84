/*
 * One registered Umnico webhook; Manager.SetHookUrl compares its url to the requested address
 * without regard to letter case.
 */
using DRADELIN.Base.Chat;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    //DRADELIN.Base.Integration.Umnico.Classes.HookInfo
    public class HookInfo
    {
        public string id { get; set; } = "";
        public string url { get; set; } = "";
    }
}
