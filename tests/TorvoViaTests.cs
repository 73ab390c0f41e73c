using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TorvoVia.ZALDENO;
using TorvoVia.ZALDENO.API;
using TorvoVia.ZALDENO.Exceptions;
using TorvoVia.ZALDENO.Setup;
using TorvoVia.ZALDENO.WebCallback;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Loopback HTTP server playing the printer's web API (JSON, as TorvoVia.ZALDENO.Phoenix sends
    /// it) and the account API's link call, on a free port.
    /// </summary>
    public class FakePrinterAndAccount : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Found by binding a TcpListener to port 0 and stopping it, then reused in the
        /// HttpListener prefix.
        /// </summary>
        public readonly int Port;
        /// <summary>
        /// Returned as the status of approval token AT1: "2" lets the link go on, and "3" gives the
        /// refusal the second link test expects.
        /// </summary>
        public string ApprovalStatus = "2";
        /// <summary>
        /// When set, any /phoenix/ request without matching Basic admin credentials gets 401; null
        /// turns the check off.
        /// </summary>
        public string AdminPassword;
        /// <summary>
        /// A concurrent queue, because Serve enqueues on its own task while the tests read the
        /// queue.
        /// </summary>
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

        public FakePrinterAndAccount()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            Port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            // Runs for the fake's lifetime without being awaited; it ends when Dispose closes the
            // listener.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener makes GetContextAsync throw, and that is how the loop
                // stops.
                try { context = await _listener.GetContextAsync(); } catch { return; }
                var path = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Each entry is method, path, a space, then the query and body run together, for
                // example "POST /api/link_device_to_account ?token=DEVTOKEN", which the link test
                // matches by prefix.
                Requests.Enqueue(path + " " + context.Request.Url.Query + body);
                var auth = context.Request.Headers["Authorization"];
                string reply = "{}";
                var status = 200;
                // The password check comes first, so a wrong password gives 401 on every /phoenix/
                // route. Routes are then tried in order: polls of job J1 or J2 report finished
                // with resource R1, only J2's resource holds the device token, DELETE to any path
                // gets 200 with "{}", and anything else unmatched gets 404.
                if (AdminPassword != null && path.Contains(" /phoenix/") && auth != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + AdminPassword)))
                    status = 401;
                else if (path == "POST /phoenix/approval_tokens") reply = "{\"error_code\":0,\"approval_token\":\"AT1\"}";
                else if (path == "GET /phoenix/approval_tokens/AT1") reply = "{\"status\":\"" + ApprovalStatus + "\"}";
                else if (path == "GET /phoenix/online_functions") reply = "{\"status\":1}";
                else if (path == "POST /phoenix/online_functions/enable_jobs") reply = "{\"error_code\":0,\"job_id\":\"J1\"}";
                else if (path == "POST /phoenix/device_token/jobs") reply = "{\"error_code\":0,\"job_id\":\"J2\"}";
                else if (path.StartsWith("GET /phoenix/jobs/J") && !path.Contains("/resources/")) reply = "{\"status\":2,\"error_code\":0,\"resources\":[{\"id\":\"R1\"}]}";
                else if (path == "GET /phoenix/jobs/J2/resources/R1") reply = "{\"token\":\"DEVTOKEN\"}";
                else if (path == "POST /api/link_device_to_account") reply = "";
                else if (!path.StartsWith("DELETE ")) status = 404;
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }

    /// <summary>The user's profile (where the token store lives) goes to a temporary folder.</summary>
    public class TorvoViaFixture : IDisposable
    {
        /// <summary>
        /// A unique name per run, so concurrent test runs do not share a token store.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "torvovia-" + Guid.NewGuid().ToString("N"));

        public TorvoViaFixture()
        {
            // xUnit builds the class fixture once before the class's tests, so every test here
            // sees this value; it is never restored.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
        }

        public void Dispose()
        {
            // Cleanup errors are swallowed so that a leftover file cannot fail the run.
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    public class TorvoViaTests : IClassFixture<TorvoViaFixture>
    {
        /// <summary>
        /// Splits a URL's query into a map with unescaped values. Pairs without '=' are dropped,
        /// and the value is everything after the first '=', so "a=b=c" gives key a and value "b=c".
        /// A repeated key makes ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> Query(string url) =>
            new Uri(url).Query.TrimStart('?').Split('&').Where(p => p.Contains("="))
               .ToDictionary(p => p.Split('=')[0], p => Uri.UnescapeDataString(p.Substring(p.IndexOf('=') + 1)));

        /// <summary>
        /// Polls every 25 ms for up to 200 tries, about 5 s, then returns null whether or not done
        /// became true, leaving the later assertion to catch a timeout.
        /// </summary>
        private static string WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(25);
            return null;
        }

        [Fact]
        public async Task LoginPage_CallbackTokenIsStoredAndReadBack_AndCancelIsReported()
        {
            var login = new ZaldenoLoginPageListenService();
            var states = new List<LoginState>();
            login.Initialize(s => { lock (states) states.Add(s); });
            // The login base URL only goes into result.Url; the test never fetches it.
            var result = login.CreateUrlAndStartListening("http://127.0.0.1:9/login", "windows_easysetup_1-0-0_initial", "SERIAL0001", "MFC-1", "US", "en");
            try
            {
                Assert.Equal(BaseWebPageListenService.ListenState.Success, result.State);
                var query = Query(result.Url);
                Assert.Equal("YOUR_CLIENT_ID", query["client_id"]);
                Assert.StartsWith("http://localhost:55751/", query["redirect_uri"]);

                // The test plays the login page, which redirects to the URL the code built.
                using (var browser = new WebClient())
                {
                    // The state from the built URL is echoed back, as a real login page would, so
                    // the token is accepted.
                    Assert.Contains("Complete", browser.DownloadString(query["redirect_uri"] + "?token=tok-123&token_type=Bearer&state=" + query["state"] + "&cancel=0"));
                    // Each redirect raises one callback; waiting for the count keeps the next
                    // request from racing the previous callback.
                    WaitFor(() => states.Count == 1);
                    // A redirect that does not bring back the sent state saves no token.
                    browser.DownloadString(query["redirect_uri"] + "?token=forged&state=forged&cancel=0");
                    WaitFor(() => states.Count == 2);
                    browser.DownloadString(query["redirect_uri"] + "?cancel=1");
                    WaitFor(() => states.Count == 3);
                }
                // The forged redirect still reports Login, so only the stored token, checked
                // below, shows it was not taken.
                Assert.Equal(new[] { LoginState.Login, LoginState.Login, LoginState.Cancel }, states.ToArray());

                TokenInfo stored = null;
                // The token may not be stored yet when the callbacks fire, so the load is retried
                // up to 100 times, about 2 s.
                for (int i = 0; i < 100 && stored == null; i++) { stored = await new ZaldenoAccountService().LoadZaldenoAccountInfo(); Thread.Sleep(20); }
                Assert.Equal("tok-123", stored?.AccessToken);
            }
            finally
            {
                login.CancelListening();
            }
        }

        /// <summary>Runs the link as the wizard does and returns the reported states.</summary>
        private static async Task<List<(RegisterServiceState State, Exception Error)>> Link(FakePrinterAndAccount fake, string password)
        {
            // Seeds the account token the link flow uses, in the fixture's config folder.
            await new ZaldenoAccountService().SaveZaldenoAccountInfo(new TokenInfo { AccessToken = "acc-1" });
            // The account API base ends in /api, so the link call arrives as POST
            // /api/link_device_to_account.
            var api = new ZaldenoApiService(new ApiCommandService($"http://127.0.0.1:{fake.Port}/api"));
            // The device address carries the fake's port; password is null when the printer
            // demands none.
            var setup = new SetupService($"127.0.0.1:{fake.Port}", api);
            var states = new List<(RegisterServiceState, Exception)>();
            await setup.RegisterService((s, e) => states.Add((s, e)), password);
            return states;
        }

        /// <summary>
        /// Unwraps the reported error through ToInitialization to the device error code string;
        /// either cast throws if the error has another type.
        /// </summary>
        private static string Code(Exception e) => ((DeviceException)((OnlineConfigException)e).ToInitialization()).ErrorCode.ConvertToString();

        [Fact]
        public async Task Link_UserConfirmsOnPrinter_DeviceTokenIsLinkedAndApprovalReleased()
        {
            using (var fake = new FakePrinterAndAccount())
            {
                var states = await Link(fake, null);
                Assert.Equal(new[] { RegisterServiceState.UserConfirming, RegisterServiceState.RegisteringBoc, RegisterServiceState.LinkingAccount, RegisterServiceState.Finishing },
                    states.Select(s => s.State).ToArray());
                Assert.All(states, s => Assert.Null(s.Error));
                // DEVTOKEN comes from J2's resource R1, and the link call carries it as the token
                // query value.
                Assert.Contains(fake.Requests, r => r.StartsWith("POST /api/link_device_to_account ?token=DEVTOKEN"));
                // The approval token is deleted at the end; the fake accepts this through its
                // DELETE rule.
                Assert.Contains(fake.Requests, r => r.StartsWith("DELETE /phoenix/approval_tokens/AT1"));
            }
        }

        [Fact]
        public async Task Link_RefusedOnPrinterOrWrongPassword_StopsWithTheCodeTheWizardMaps()
        {
            // Approval status "3" ends the flow at user confirmation, before any enable_jobs
            // request is sent.
            using (var fake = new FakePrinterAndAccount { ApprovalStatus = "3" })
            {
                var states = await Link(fake, null);
                Assert.Equal(new[] { RegisterServiceState.UserConfirming, RegisterServiceState.FailedUserConfirming }, states.Select(s => s.State).ToArray());
                Assert.Equal("BS0102-00000003", Code(states[1].Error));
                Assert.DoesNotContain(fake.Requests, r => r.Contains("enable_jobs"));
            }
            using (var fake = new FakePrinterAndAccount { AdminPassword = "right" })
            {
                var states = await Link(fake, "wrong");
                // this fake answers 401 to any request without the password, the panel's approval request too
                Assert.Equal(new[] { RegisterServiceState.PasswordConfirming, RegisterServiceState.FailedPasswordConfirming, RegisterServiceState.UserConfirming, RegisterServiceState.FailedUserConfirming },
                    states.Select(s => s.State).ToArray());
                Assert.Equal("BS0101-01910001", Code(states[1].Error));

                // The same fake completes with the right password, so the earlier failure came
                // from the credentials alone.
                states = await Link(fake, "right");
                Assert.Equal(RegisterServiceState.Finishing, states.Last().State);
            }
        }
    }
}
