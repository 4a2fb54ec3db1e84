<%@ Application Language="C#" %>
<%@ Import Namespace="System.Configuration" %>
<%@ Import Namespace="DRADELIN.Base.Common.Utils.TaskManagment" %>
<script runat="server">
    // Start of the web program. Each step runs on its own: a step that fails (without SQL Server most do)
    // is logged and the start goes on.
    private static TaskRunner _tasks;

    private static void Step(string name, Action step)
    {
        try { step(); }
        catch (Exception ex) { DRADELIN.Base.Common.Utils.Logging.Logger.Instance.Error("start: " + name + " failed", ex); }
    }

    protected void Application_Start(object sender, EventArgs e)
    {
        var settings = ConfigurationManager.AppSettings;
        // The connection string of the engine and its ORM, and of the program's own transactions (TransactionHelper, the task tables).
        Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.ConnectionString = settings["connectionString"];
        OBBELOR.Libs.Services.Tasks.Settings.ConnectionString = settings["connectionString"];
        // The images client (DRADELIN.Images.Uploader) talks to the images handler of this program.
        DRADELIN.Images.Config.Init(settings["imagesApiUrl"], Server.MapPath("~/" + settings["imagesLocalStoragePath"]), "/images/", false);

        // The server's own session (user "system"), under which the tasks and the logs run.
        Step("server session", () => DRADELIN.Base.ClientSession.InitServerDefault());

        // What ApiService.InitConfiguration does: the core cache, the user and role caches, the product settings
        // (RennoLio.Config.Init, which also hands the XL methods to the JSON-RPC registration) and the LK settings.
        Step("configuration", () => new ApiService().InitConfiguration());
        // The database updates, in their fixed order.
        Step("migrations", DRADELIN.Common.DbMigrations.MigrationsManagment.InitMigrationManger);
        // The dashboards' metrics (DRADELIN.Common's and the contract ones), registered before any is collected.
        Step("metrics", DRADELIN.Common.Metrics.MetricsRegistrator.RegisterMetrics);

        // The JSON-RPC API of handlers/IntegrationApi/JsonRpc.ashx: its methods, their validations, and the check that both lists match.
        Step("JSON-RPC methods", DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.Helper.InitWebApi);
        Step("JSON-RPC validations", DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.Helper.InitValidationProcessors);
        Step("JSON-RPC registration check", DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.CommonApi.Instance.CheckTotalRegistration);

        // The queue consumers: telephony events to VatsClient, acquiring payments to AcquiringFactory.
        Step("telephony queue", () => DRADELIN.Telephony.TelephonyQueueProcessor.Instance.Init(
            DRADELIN.Base.Modules.Configs.Telephony.TelephonyConfig.Instance, DRADELIN.Base.Telephony.CallsServeCache.Instance));
        Step("acquiring queue", () => DRADELIN.Base.Acquiring.AcquiringQueueProcessor.Instance.Init(
            DRADELIN.Base.Modules.Configs.Acquiring.AcquiringConfig.Instance));

        // The task runner and the timers that start themselves.
        Step("task runner", () =>
        {
            _tasks = new TaskRunner(new ITask[]
            {
                new DRADELIN.Base.GlobalProcessor.VariousSystemTasks(),
                new DRADELIN.Base.GlobalProcessor.VariousHalfHourSystemTask(),
                new DRADELIN.Base.Analytics.ReportGeneratorTask(),
                new DRADELIN.Base.VehicleFines.VehicleFinesProcessorTask(),
                new DRADELIN.Base.TpsEvents.VehiclesBinderTask(),
                // Roistat's Run does its own work; the base action is not used.
                new DRADELIN.Base.Integration.RoistatSyncProcessorTask(ct => System.Threading.Tasks.Task.FromResult(0)),
                // Automatic SMS with DRADELIN.Common's processor; the task itself keeps to the configured send time (09:00 without one).
                new DRADELIN.Base.Smses.Tasks.SmsesAutoSendTask(new DRADELIN.Common.Smses.SmsesAutoProcessor(), TimeSpan.Zero, TimeSpan.FromHours(24)),
                new DRADELIN.Common.XLCustomTasks(),
                new DRADELIN.Common.XLHalfHourSystemTask(),
                // The circle check keeps to its configured week days and runs at most once an hour.
                new DRADELIN.Common.CircleCheck.CircleCheckTask(TimeSpan.Zero, TimeSpan.FromHours(24)),
                // The daily recalculation of the open contracts' state, page by page from the first id, at 01:00.
                new DRADELIN.Base.TasksManagment.ItemsUpdationTask<long, DRADELIN.Base.Dogovors.BaseDogovor>(
                    DRADELIN.Common.Contracts.ContractsStateUpdaterTask.GetContracts, DRADELIN.Common.Contracts.ContractsStateUpdaterTask.ProcessContract, TimeSpan.FromHours(1), 0L),
            });
            _tasks.Start(TimeSpan.FromMinutes(1));
        });
        Step("phone calls cleaner", DRADELIN.Base.Telephony.PhoneCallsCleaner.Instance.Start);
    }

    protected void Application_End(object sender, EventArgs e)
    {
        if (_tasks != null) _tasks.Stop();
        DRADELIN.Base.Telephony.PhoneCallsCleaner.Instance.Stop();
    }
</script>
