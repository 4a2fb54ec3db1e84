/*
 * Runs web handlers in-process and checks what they answer. PostedRequest is a SimpleWorkerRequest
 * that builds an HttpContext, runs the handler's ProcessRequest inside its own constructor and
 * keeps the bytes written to the response. The chat hook tests attach a log4net MemoryAppender to
 * the program's repository and read back the logged messages and exceptions. They restore the
 * integration settings they change in Dispose. The call analysis tests build the links that the
 * telephony cards show and post them back, with the connection string pointed at a free port so
 * that loading a call fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Back.Tests.Libs;
using DRADELIN.Base.ConfigurationManagment;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Modules.DtoFactory.Telephony;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;
using Xunit;
using IntegrationSettings = DRADELIN.Base.Integration.Config;
using TasksSettings = OBBELOR.Libs.Services.Tasks.Settings;

namespace Back.Tests.XP
{
    /// <summary>
    /// A request posted to a handler of web/handlers as the web host gives it, with the answer's status, redirect and text.
    /// </summary>
    internal class PostedRequest : SimpleWorkerRequest
    {
        private readonly byte[] _body;
        private readonly MemoryStream _output = new MemoryStream();
        public readonly HttpContext Context;

        /// <summary>
        /// The virtual root is "/" and the physical path is the temp folder. The base writer is
        /// TextWriter.Null because the output is collected through SendResponseFromMemory instead.
        /// </summary>
        public PostedRequest(IHttpHandler handler, string page, string query, string body)
            : base("/", Path.GetTempPath(), page, query, TextWriter.Null)
        {
            _body = Encoding.UTF8.GetBytes(body);
            Context = new HttpContext(this);
            // The handler runs synchronously in the constructor, so its exceptions leave the
            // constructor. The tests rely on this with ThrowsAny.
            handler.ProcessRequest(Context);
            // Flushing pushes buffered output through SendResponseFromMemory into _output; without
            // it Text would stay empty.
            Context.Response.Flush();
        }

        public string Text => Encoding.UTF8.GetString(_output.ToArray());

        public override string GetHttpVerbName() => "POST";
        /// <summary>
        /// Only content length and content type are supplied; every other known header reads as
        /// null.
        /// </summary>
        public override string GetKnownRequestHeader(int index) =>
            index == HeaderContentLength ? _body.Length.ToString() : index == HeaderContentType ? "text/plain; charset=utf-8" : null;
        public override byte[] GetPreloadedEntityBody() => _body;
        /// <summary>
        /// Tells the runtime the whole body is already loaded, so it reads nothing beyond _body.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override void SendResponseFromMemory(byte[] data, int length) => _output.Write(data, 0, length);
    }

    /// <summary>
    /// handlers/chathook.ashx hands the posted body to the ChatManager processor of the messenger named in its query
    /// and writes the processor's logs and failure to the program's log (log4net's "DRADELIN"); the messenger gets 200.
    /// </summary>
    public class ChatHookHandlerTests : IDisposable
    {
        /// <summary>
        /// Holds the settings this class changes, so Dispose can put them back.
        /// </summary>
        private readonly string[] saved = { IntegrationSettings.Wazzup24_ApiVersion, IntegrationSettings.Umnico_EnableDebug };
        private readonly MemoryAppender log = new MemoryAppender();
        /// <summary>
        /// The repository of the assembly that holds Log4NetLogger, which is where the program's
        /// "DRADELIN" logger writes.
        /// </summary>
        private readonly Hierarchy repository = (Hierarchy)LogManager.GetRepository(typeof(DRADELIN.Logging.Log4NetLogger).Assembly);

        public ChatHookHandlerTests()
        {
            DRADELIN.Base.Common.Utils.Logging.Logger.Instance.Debug("");
            // Adds the memory appender to that repository's root; Dispose removes it again.
            BasicConfigurator.Configure(repository, log);
        }

        public void Dispose()
        {
            repository.Root.RemoveAppender(log);
            IntegrationSettings.Wazzup24_ApiVersion = saved[0];
            IntegrationSettings.Umnico_EnableDebug = saved[1];
        }

        /// <summary>
        /// Clears the log, posts to the chat hook, checks the status, and returns each logged
        /// message with its exception, one per line.
        /// </summary>
        private string Post(string messenger, string body, int status = 200)
        {
            log.Clear();
            var request = new PostedRequest(new ChatHookHandler(), "handlers/chathook.ashx", "messenger=" + messenger, body);
            Assert.Equal(status, request.Context.Response.StatusCode);
            return string.Join("\n", log.GetEvents().Select(e => e.RenderedMessage + " " + e.ExceptionObject));
        }

        [Fact]
        public void EachMessengersHookReachesItsProcessorAndIsAnswered200()
        {
            // With API version 2 the wazzup24 processor parses the body as JSON. "not json" fails,
            // the failure is logged, and the messenger still gets 200.
            IntegrationSettings.Wazzup24_ApiVersion = "2";
            Assert.Contains("chat hook wazzup24 failed Newtonsoft.Json.JsonReaderException", Post("wazzup24", "not json"));

            IntegrationSettings.Umnico_EnableDebug = "1";
            // With debug on, the umnico processor logs the input body it received.
            Assert.Contains("chat hook umnico: input data: {\"type\":\"integration.created\"}", Post("umnico", "{\"type\":\"integration.created\"}"));

            Assert.Contains("chat hook teletype failed System.IndexOutOfRangeException", Post("teletype", "event"));

            // A messenger the handler does not know gets 400, and nothing is logged.
            Assert.Empty(Post("other", "{}", 400));
        }
    }

    /// <summary>
    /// handlers/callanalysis.ashx, the recording link of the telephony cards: the token is the JSON-RPC API's
    /// integration key or a user's key (the cards give the viewing user's own), and getLink loads the call to
    /// redirect to its recording.
    /// </summary>
    public class CallAnalysisHandlerTests
    {
        private const string ViewerKey = "6f1f5b3e-2a59-4c1e-9d1a-0b6d1c0f4e21";

        private static PostedRequest Get(string query) => new PostedRequest(new CallAnalysisHandler(), "handlers/callanalysis.ashx", query, "");

        /// <summary>
        /// The call has a recording, so the card includes a Link field; the call id is 0, which
        /// gives callid=0.
        /// </summary>
        private static PhoneCall RecordedCall() => new PhoneCall { Recording = new TalkRecordingData { RecordingId = "rec-1" } };

        private static UserProfileDto Viewer() => new UserProfileDto { CurrentUserToken = ViewerKey };

        /// <summary>
        /// The card's link carries the viewer's key, not the integration key, and the handler takes it to the
        /// user's lookup (which fails here without SQL Server) instead of refusing it.
        /// </summary>
        private static void AssertTheLinkCarriesTheViewersKey(GroupViewDto callInfo)
        {
            // Single throws unless the card has exactly one Link field.
            var link = (string)callInfo.Fields.Single(f => f.Code == "Link").Value;
            Assert.Equal("handlers/callanalysis.ashx?token=" + ViewerKey + "&operation=getLink&callid=0", link);

            // Posts the link's query part, the text after "?", back to the handler.
            var handled = Assert.ThrowsAny<Exception>(() => Get(link.Split('?')[1]));
            // The stack trace shows that the request reached the user lookup, meaning the viewer's
            // key was taken as a user key and not refused as a wrong token.
            Assert.Contains("UserItemsFactory.GetUser", handled.StackTrace);
        }

        [Fact]
        public void ThePrimaryCardsLinkCarriesTheViewersKey()
        {
            // An integration key is set so the test can show that the card uses the viewer's key
            // instead.
            ConfigurationManager.DbInfoKeys["AZ_IntegrationApiKey"] = "test-key";
            AssertTheLinkCarriesTheViewersKey(new PrimaryTelephonyDto(RecordedCall(), Viewer()).CallInfo);
        }

        [Fact]
        public void TheLiteCardsLinkCarriesTheViewersKey()
        {
            ConfigurationManager.DbInfoKeys["AZ_IntegrationApiKey"] = "test-key";
            AssertTheLinkCarriesTheViewersKey(new LiteViewTelephonyDto(RecordedCall(), Viewer()).CallInfo);
        }

        [Fact]
        public void TheLinkIsRefusedWithoutTheKeyAndOtherwiseGoesToTheCallsLoad()
        {
            ConfigurationManager.DbInfoKeys["AZ_IntegrationApiKey"] = "test-key";
            var saved = TasksSettings.ConnectionString;
            // A free port with a one-second timeout makes every database load fail quickly.
            TasksSettings.ConnectionString = "Data Source=127.0.0.1," + LocalServer.FreePort() + ";Connect Timeout=1;User ID=u;Password=p";
            try
            {
                var refused = Get("token=wrong&operation=getLink&callid=5");
                // A token matching neither key gets 403 and the text "неверный токен".
                Assert.Equal(403, refused.Context.Response.StatusCode);
                Assert.Equal("неверный токен", refused.Text);

                var other = Get("token=test-key&operation=delete&callid=5");
                Assert.Equal("неизвестная операция: delete", other.Text);

                // The direct load's own exception provides the message the handler is expected to
                // pass on.
                var load = Assert.ThrowsAny<Exception>(() => new PhoneCallsItemsFactory().GetById(5));
                var link = Get("token=test-key&operation=getLink&callid=5");
                Assert.Equal(400, link.Context.Response.StatusCode);
                // When the call cannot be loaded, the handler answers 400 with the load error's
                // first line and sets no redirect.
                Assert.Equal(load.Message.Split('\n')[0], link.Text.Split('\n')[0]);
                Assert.Null(link.Context.Response.RedirectLocation);
            }
            finally
            {
                // Restores the shared connection string even when an assertion has failed.
                TasksSettings.ConnectionString = saved;
            }
        }
    }
}
