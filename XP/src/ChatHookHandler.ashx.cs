using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;

using DRADELIN.Base.Chat;
using DRADELIN.Base.Common.Utils.Logging;
using IntegrationSettings = DRADELIN.Base.Integration.Config;

/// <summary>
/// The messengers' webhooks (handlers/chathook.ashx?messenger=wazzup24|umnico|teletype, the addresses
/// of the Wazzap24_HookUrl, Umnico_HookUrl and Teletype_HookUrl settings). The posted body, as it came,
/// goes to the ChatManager processor of the messenger, on the system user; Wazzup24 by the API version
/// of its settings. The processor's logs and its failure go to the program's log, and the messenger
/// is answered 200 either way.
/// </summary>
public class ChatHookHandler : IHttpHandler
{
    public bool IsReusable
    {
        get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
        string messenger = context.Request.QueryString["messenger"];
        string body;
        using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
            body = reader.ReadToEnd();

        var chat = new ChatManager(-1, "", null);
        List<Pair> logs = null;
        try
        {
            switch (messenger)
            {
                case "wazzup24":
                    if (IntegrationSettings.Wazzup24_ApiVersion == "3")
                        chat.ProcessMessagesV3(body, out logs);
                    else
                        chat.ProcessMessages(body);
                    break;
                case "umnico":
                    chat.ProcessMessagesUmnico(body, out logs);
                    break;
                case "teletype":
                    chat.ProcessTeletypeMessage(body, out logs);
                    break;
                default:
                    context.Response.StatusCode = 400;
                    context.Response.Write("неизвестный мессенджер: " + messenger);
                    return;
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Error("chat hook " + messenger + " failed", ex);
        }
        finally
        {
            if (logs != null)
                foreach (Pair log in logs)
                    Logger.Instance.Info("chat hook " + messenger + ": " + log.First + ": " + log.Second);
        }
    }
}
