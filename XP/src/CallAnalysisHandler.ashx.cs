using System;
using System.Web;

using DRADELIN.Base.Modules.Configs.Integration;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Users;

/// <summary>
/// The call recording link of the telephony cards
/// (handlers/callanalysis.ashx?token=&lt;user key&gt;&amp;operation=getLink&amp;callid=&lt;call id&gt;).
/// The token must be the integration key or a user's key, as ApiKey and UserKey of the JSON-RPC API; the
/// cards put the viewing user's own key in the link. getLink redirects to the address
/// of the call's recording. A bad token, another operation, an unknown call or a failure is answered
/// with its message and no redirect.
/// </summary>
public class CallAnalysisHandler : IHttpHandler
{
    public bool IsReusable
    {
        get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "text/plain";
        string key = IntegrationConfig.Instance.IntegrationApiKey;
        string token = context.Request.QueryString["token"];
        if ((string.IsNullOrEmpty(key) || key != token)
            && (!Guid.TryParse(token, out _) || UserItemsFactory.Instance.GetUser(token) == null))
        {
            context.Response.StatusCode = 403;
            context.Response.Write("неверный токен");
            return;
        }
        try
        {
            if (context.Request.QueryString["operation"] != "getLink")
                throw new Exception("неизвестная операция: " + context.Request.QueryString["operation"]);

            long callId;
            PhoneCall call = long.TryParse(context.Request.QueryString["callid"], out callId)
                ? new PhoneCallsItemsFactory().GetById(callId)
                : null;
            if (call == null)
                throw new Exception("звонок не найден: " + context.Request.QueryString["callid"]);

            context.Response.Redirect(call.GetLinkForDownload(), false);
        }
        catch (Exception ex)
        {
            context.Response.StatusCode = 400;
            context.Response.Write(ex.Message);
        }
    }
}
