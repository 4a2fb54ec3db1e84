/*
 * Declares two static flags for the embedded browser, both false at startup.
 */
namespace DRADELIN.Base.CefBrowser
{
    public class Config
    {

        public static bool CefBrowserReadyToInit = false;
        public static bool CefBrowserIdReady = false;
    }
}
