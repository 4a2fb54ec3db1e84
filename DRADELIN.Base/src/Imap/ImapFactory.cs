/*
 * Opens an IMAP connection through S22.Imap and logs in, choosing host, port and SSL by an exact
 * match on the provider string; any other provider throws before connecting. The settings are
 * mutable public static fields read by every call.
 */
using System;
using System.Net.Security;
using S22.Imap;

namespace DRADELIN.Base.Imap
{
    public class ImapFactory
    {
        /// <summary>
        /// IMAP server of Яндекс.Почта (host, port, SSL).
        /// </summary>
        public static string YandexImapHost = "imap.yandex.com";
        public static int YandexImapPort = 993;
        public static bool YandexImapSsl = true;

        public static ImapClient GetImapClient(string provider, string login, string password)
        {
            ImapClient client = null;

            if (provider == "Яндекс.Почта")
            {
                client = new ImapClient(YandexImapHost, YandexImapPort, YandexImapSsl, null);
            }
            else
            {
                throw new Exception("Неизвестный тип почтового сервиса: " + provider);
            }

            client.Login(login, password, AuthMethod.Login);

            return client;
        }
    }
}
