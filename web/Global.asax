<%@ Application Language="C#" %>
<%@ Import Namespace="System.Configuration" %>
<script runat="server">
    // Start of the web program: each start step joins here as its class comes into the build.
    protected void Application_Start(object sender, EventArgs e)
    {
        var settings = ConfigurationManager.AppSettings;
        // The connection string of the engine and its ORM.
        Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.ConnectionString = settings["connectionString"];
        // The images client (DRADELIN.Images.Uploader) talks to the images handler of this program.
        DRADELIN.Images.Config.Init(settings["imagesApiUrl"], Server.MapPath("~/" + settings["imagesLocalStoragePath"]), "/images/", false);
    }
</script>
