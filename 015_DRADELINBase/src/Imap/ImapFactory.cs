using System;
using System.Net.Security;

namespace DRADELIN.Base.Imap
{
    /// <summary>
    /// Opens an IMAP session for a known mail provider by its display name.
    /// </summary>
    public class ImapFactory
    {
        public static ImapClient GetImapClient(string provider, string login, string password)
        {
            ImapClient client = null;

            // Only this exact provider name is recognized; any other value throws before
            // connecting.
            if (provider == "Яндекс.Почта")
            {
                client = new ImapClient("imap.yandex.com", 993, true, null);
            }
            else
            {
                throw new Exception("Неизвестный тип почтового сервиса: " + provider);
            }

            // The returned client is already logged in and must be disposed by the caller.
            client.Login(login, password, AuthMethod.Login);

            return client;
        }
    }
}
