/*
 * Drives the printer link flow and the device status fetch of the core library. It runs them
 * against a local cloud API server, a local printer web API and an SNMP agent. Each test saves an
 * access token through ZaldenoAccountService before it builds its service, and
 * ServiceCapability.BaseUrl points the service at the cloud server. Link results arrive through a
 * callback as state changes, which are collected under a lock and waited for by count. The printer
 * server's Panel and Requests let a test steer and observe the printer side.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.SSS;
using EasySetup.Core.ZALDENO;
using Norvirex.Common.DeviceControl;
using TorvoVia.ZALDENO;
using TorvoVia.ZALDENO.MIB;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The wizard's link page through 014's ZaldenoSetupService when the link does not complete,
    /// against the printer's web API stand-in and the cloud stand-in.
    /// </summary>
    public class LinkCoreTests : IClassFixture<TorvoViaFixture>, System.IDisposable
    {
        private readonly VendorWebServer.WebServer cloud = new VendorWebServer.WebServer(AccountTests.FreePort(), AccountTests.DataPath("cloud"));
        /// <summary>
        /// The printer server uses this device token and admin password, so linking with "wrong"
        /// fails password confirmation.
        /// </summary>
        private readonly PrinterWebApi.PrinterWebApi printer = new PrinterWebApi.PrinterWebApi(AccountTests.FreePort()) { DeviceToken = "DT-E7X001", AdminPassword = "right" };
        private readonly List<LinkBocZaldenoResult> results = new List<LinkBocZaldenoResult>();

        public LinkCoreTests(TorvoViaFixture profile)
        {
            cloud.Start();
            printer.Start();
        }

        public void Dispose()
        {
            printer.Dispose();
            cloud.Dispose();
        }

        /// <summary>
        /// Saves the token first so the service has an account to link with. The device's address
        /// is the printer server's host.
        /// </summary>
        private async Task<ZaldenoSetupService> Service()
        {
            await new ZaldenoAccountService().SaveZaldenoAccountInfo(new TokenInfo { AccessToken = "acc-1" });
            var device = new FoundDeviceInfo("Rendatix MFC-X", "node", printer.Host, "E7X001", "", "", 0, 0, ConnectionTypes.Network);
            return new ZaldenoSetupService(device, new ServiceCapability("Rendatix MFC-X") { BaseUrl = cloud.ServerUrl + "/zaldeno.example/api" });
        }

        private void Collect(LinkBocZaldenoResult result)
        {
            // The lock guards the list while link states may be reported from another thread and
            // the test reads Count.
            lock (results) results.Add(result);
        }

        [Fact]
        public async Task LinkBocZaldeno_WrongPasswordThenRefusedOnThePrinter_EndsInItsFailedState()
        {
            printer.Panel = "3";
            var service = await Service();
            await service.LinkBocZaldeno(Collect, "wrong");
            // The test still waits for four results after the await, so states may arrive after
            // LinkBocZaldeno returns.
            AccountTests.WaitFor(() => results.Count == 4);
            // The wrong password fails password confirmation, the flow goes on to user
            // confirmation, and that fails too, giving four states in this order.
            Assert.Equal(new[] { LinkBocZaldenoState.PasswordConfirming, LinkBocZaldenoState.FailedPasswordConfirming, LinkBocZaldenoState.UserConfirming, LinkBocZaldenoState.FailedUserConfirming },
                results.Select(r => r.state).ToArray());
            // The last result carries the refusal error and its server code.
            Assert.Equal((LinkBocZaldenoError.AuthorizationError_Refuse, "BS0102-00000003"), (results[3].error, results[3].errorCode));

            Assert.Equal(LinkStatus.NoLinked, await service.GetLinkStatus());
            // No link request reaches the cloud after the refusal.
            Assert.DoesNotContain(cloud.Requests, r => r.Contains("link_device_to_account"));
        }

        [Fact]
        public async Task AbortLinkBocZaldeno_WhileThePrinterWaits_EndsTheLink()
        {
            var service = await Service();
            // Not awaited: the link runs until the printer is polled for an approval token, and
            // then the test aborts it.
            var running = service.LinkBocZaldeno(Collect);
            AccountTests.WaitFor(() => printer.Requests.Any(r => r.StartsWith("GET /phoenix/approval_tokens/")));

            await service.AbortLinkBocZaldeno();
            await running;
            printer.Panel = "2";

            // Only UserConfirming was reported, so the abort ends the flow without a failed state.
            Assert.Equal(new[] { LinkBocZaldenoState.UserConfirming }, results.Select(r => r.state).ToArray());
            Assert.False(await service.CheckBocZaldenoLink());
            // The printer never received the enable_jobs request.
            Assert.DoesNotContain(printer.Requests, r => r.Contains("enable_jobs"));
        }
    }

    /// <summary>
    /// The device-list page's status fetch (services in use, link status, registration) through
    /// 014's BPlusSetUpService, against the cloud stand-in and the SNMP agent stand-in.
    /// </summary>
    [Collection("snmp")]
    public class DeviceServiceStatusTests : IClassFixture<TorvoViaFixture>, IClassFixture<SnmpAgentFixture>, System.IDisposable
    {
        /// <summary>
        /// The agent object the registration check reads; the test sets it and then restores it.
        /// </summary>
        private const string ClientStatus = "1.3.6.1.4.1.2435.99.8.0";
        private readonly VendorWebServer.WebServer cloud = new VendorWebServer.WebServer(AccountTests.FreePort(), AccountTests.DataPath("cloud"));
        private readonly SnmpAgentFixture agent;

        public DeviceServiceStatusTests(TorvoViaFixture profile, SnmpAgentFixture agent)
        {
            this.agent = agent;
            cloud.Start();
        }

        public void Dispose()
        {
            cloud.Dispose();
        }

        [Fact]
        public async Task ServiceStatusLinkStatusAndRegistration_AreReadAsTheDeviceListDoes()
        {
            await new ZaldenoAccountService().SaveZaldenoAccountInfo(new TokenInfo { AccessToken = "acc-1" });
            var device = new FoundDeviceInfo("Rendatix MFC-X", "node", "127.0.0.1", "E7X001", "", "", 0, 0, ConnectionTypes.Network);
            var service = new EasySetup.Core.BPlus.BPlusSetUpService(device, new ServiceCapability("Rendatix MFC-X") { BaseUrl = cloud.ServerUrl + "/zaldeno.example/api" });

            // Lists the service types in the order the service returns them.
            Assert.Equal(new List<ServiceType> { ServiceType.Bplus, ServiceType.Ecopro, ServiceType.CloudMPS }, await service.GetServiceStatus());
            Assert.Equal(LinkStatus.NoLinked, await service.GetLinkStatus());
            try
            {
                // Set to unregistered inside try and put back to registered in finally, so the
                // shared agent fixture is left registered even if the assert fails.
                agent.Table.Set(ClientStatus, new BrAsn1Integer((int)BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_UNREGISTERED));
                Assert.False(service.CheckBocRegisterStatus());
            }
            finally
            {
                agent.Table.Set(ClientStatus, new BrAsn1Integer((int)BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_REGISTERED));
            }
            // After the restore the check reads registered again, so it queries the agent on each
            // call rather than reusing the earlier answer.
            Assert.True(service.CheckBocRegisterStatus());
        }
    }
}
