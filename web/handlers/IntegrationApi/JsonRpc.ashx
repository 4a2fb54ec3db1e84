<%@ WebHandler Language="C#" Class="JsonRpcHandler" %>
using System.Web;

// The program's JSON-RPC endpoint: the request goes to the API's helper, its answer is written back.
public class JsonRpcHandler : IHttpHandler
{
    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "application/json";
        context.Response.Write(DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.Helper.GetResultString(context.Request.InputStream, context.Request));
    }

    public bool IsReusable { get { return true; } }
}
