using System;
using System.Web;

using DRADELIN.Base.Modules.Configs.Integration;
using DRADELIN.Base.Telephony;

/// <summary>
/// The call recording link of the telephony cards
/// (handlers/callanalysis.ashx?token=&lt;IntegrationApiKey&gt;&amp;operation=getLink&amp;callid=&lt;call id&gt;).
/// The token must be the integration key, as for the JSON-RPC API; getLink redirects to the address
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
        if (string.IsNullOrEmpty(key) || key != context.Request.QueryString["token"])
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
