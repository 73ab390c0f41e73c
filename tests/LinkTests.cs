using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norvirex.Common.DeviceControl;
using TorvoVia.ZALDENO;
using TorvoVia.ZALDENO.API;
using TorvoVia.ZALDENO.MIB;
using TorvoVia.ZALDENO.Setup;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Linking the printer to the signed-in account through SetupService, against the printer's
    /// web API stand-in and the cloud stand-in (tests/data/cloud).
    /// </summary>
    public class LinkTests : IClassFixture<TorvoViaFixture>, IDisposable
    {
        private readonly VendorWebServer.WebServer cloud = new VendorWebServer.WebServer(AccountTests.FreePort(), AccountTests.DataPath("cloud"));
        private readonly PrinterWebApi.PrinterWebApi printer = new PrinterWebApi.PrinterWebApi(AccountTests.FreePort()) { DeviceToken = "DT-E7X001", AdminPassword = "right" };

        public LinkTests(TorvoViaFixture profile)
        {
            cloud.Start();
            printer.Start();
        }

        public void Dispose()
        {
            printer.Dispose();
            cloud.Dispose();
        }

        private ZaldenoApiService Api() => new ZaldenoApiService(new ApiCommandService(cloud.ServerUrl + "/zaldeno.example/api"));

        private async Task<List<(RegisterServiceState State, Exception Error)>> Link(string password = null, SetupService setup = null)
        {
            await new ZaldenoAccountService().SaveZaldenoAccountInfo(new TokenInfo { AccessToken = "acc-1" });
            setup = setup ?? new SetupService(printer.Host, Api());
            var states = new List<(RegisterServiceState, Exception)>();
            await setup.RegisterService((s, e) => { lock (states) states.Add((s, e)); }, password);
            return states;
        }

        private async Task<DeviceLinkStatusResponse.DeviceLinkStatus> CloudStatus() =>
            (await Api().GetLinkStatus("E7X001")).Value.GetStatus();

        [Fact]
        public async Task Link_ApprovedOnThePrinter_RegistersItAndTheCloudReportsItLinked()
        {
            printer.Panel = "2";
            var states = await Link();

            Assert.Equal(new[] { RegisterServiceState.UserConfirming, RegisterServiceState.RegisteringBoc, RegisterServiceState.LinkingAccount, RegisterServiceState.Finishing },
                states.Select(s => s.State).ToArray());
            Assert.Equal(2, printer.OnlineFunctionsStatus);
            Assert.Equal(DeviceLinkStatusResponse.DeviceLinkStatus.Linked, await CloudStatus());
            Assert.Contains("DELETE /phoenix/approval_tokens/A1", printer.Requests);

            // Linking it a second time, with the right password (no panel), is refused by the cloud.
            states = await Link("right");
            Assert.Equal(new[] { RegisterServiceState.PasswordConfirming, RegisterServiceState.RegisteringBoc, RegisterServiceState.LinkingAccount, RegisterServiceState.FailedLinkingAccount },
                states.Select(s => s.State).ToArray());
            Assert.IsType<TorvoVia.ZALDENO.Exceptions.InitializationAlreadyRegisteredException>(states.Last().Error);
        }

        [Fact]
        public async Task Link_RefusedOnThePrinterOrWrongPassword_StopsBeforeTheCloud()
        {
            printer.Panel = "3";
            var refused = await Link();
            Assert.Equal(new[] { RegisterServiceState.UserConfirming, RegisterServiceState.FailedUserConfirming }, refused.Select(s => s.State).ToArray());

            var wrong = await Link("wrong");
            Assert.Equal(new[] { RegisterServiceState.PasswordConfirming, RegisterServiceState.FailedPasswordConfirming, RegisterServiceState.UserConfirming, RegisterServiceState.FailedUserConfirming },
                wrong.Select(s => s.State).ToArray());

            Assert.Equal(1, printer.OnlineFunctionsStatus);
            Assert.Equal(DeviceLinkStatusResponse.DeviceLinkStatus.NotLinked, await CloudStatus());
            Assert.DoesNotContain(cloud.Requests, r => r.Contains("link_device_to_account"));
        }

        [Fact]
        public async Task Link_AbortedWhileWaitingForThePrinter_EndsWithoutFurtherSteps()
        {
            var setup = new SetupService(printer.Host, Api());
            var running = Link(setup: setup);
            AccountTests.WaitFor(() => printer.Requests.Any(r => r.StartsWith("GET /phoenix/approval_tokens/")));

            await setup.AbortRegisterService();
            var states = await running;
            printer.Panel = "2";

            Assert.Equal(new[] { RegisterServiceState.UserConfirming }, states.Select(s => s.State).ToArray());
            Assert.DoesNotContain(printer.Requests, r => r.Contains("enable_jobs"));
            Assert.Equal(DeviceLinkStatusResponse.DeviceLinkStatus.NotLinked, await CloudStatus());
        }
    }

    /// <summary>The wizard's link and first-setup pages through 014's services.</summary>
    public class WizardLinkTests : IClassFixture<TorvoViaFixture>, IDisposable
    {
        private readonly VendorWebServer.WebServer cloud = new VendorWebServer.WebServer(AccountTests.FreePort(), AccountTests.DataPath("cloud"));
        private readonly PrinterWebApi.PrinterWebApi printer = new PrinterWebApi.PrinterWebApi(AccountTests.FreePort()) { DeviceToken = "DT-E7X001", Panel = "2" };
        private readonly EasySetup.Core.DeviceSearching.FoundDeviceInfo device;

        public WizardLinkTests(TorvoViaFixture profile)
        {
            cloud.Start();
            printer.Start();
            device = new EasySetup.Core.DeviceSearching.FoundDeviceInfo("MFC-X", "node", printer.Host, "E7X001", "", "", 0, 0, EasySetup.Core.DeviceSearching.ConnectionTypes.Network);
        }

        public void Dispose()
        {
            printer.Dispose();
            cloud.Dispose();
        }

        [Fact]
        public async Task LinkBocZaldeno_LinksThePrinter_AndTheLinkStatusFollows()
        {
            await new ZaldenoAccountService().SaveZaldenoAccountInfo(new TokenInfo { AccessToken = "acc-1" });
            var capability = new EasySetup.Core.SSS.ServiceCapability("MFC-X") { BaseUrl = cloud.ServerUrl + "/zaldeno.example/api" };
            var service = new EasySetup.Core.ZALDENO.ZaldenoSetupService(device, capability);
            Assert.Equal(EasySetup.Core.ZALDENO.LinkStatus.NoLinked, await service.GetLinkStatus());

            // A refused admin password goes on to approval on the printer's panel.
            var results = new List<EasySetup.Core.ZALDENO.LinkBocZaldenoResult>();
            await service.LinkBocZaldeno(r => { lock (results) results.Add(r); }, "wrong");

            Assert.Equal(new[] { "PasswordConfirming", "FailedPasswordConfirming", "UserConfirming", "RegisteringBoc", "LinkingAccount", "Finishing" },
                results.Select(r => r.state.ToString()).ToArray());
            Assert.Equal(EasySetup.Core.ZALDENO.LinkStatus.me, await service.GetLinkStatus());
            Assert.True(await service.CheckBocZaldenoLink());
        }

        [Fact]
        public async Task AdminPasswordAndSetupStart_ArePostedToThePrinter()
        {
            var setup = new EasySetup.Core.MIB.Phoenix.DeviceInitialSetupStartService(device);
            Assert.True(await setup.SetAdminPassword("n3w-pass"));
            Assert.Equal("n3w-pass", printer.Mib["1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.2.1.0"]);
            Assert.True(await setup.StartDeviceSetup());
            Assert.Equal("2", printer.Mib["1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.90.0"]);
            Assert.Equal(16, printer.Mib["1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.6.0"].Length);
        }
    }

    /// <summary>The printer's registration status, read by SNMP from the agent stand-in.</summary>
    [Collection("snmp")]
    public class BocStatusTests : IClassFixture<SnmpAgentFixture>
    {
        private const string ClientStatus = "1.3.6.1.4.1.2435.99.8.0";
        private readonly SnmpAgentFixture agent;

        public BocStatusTests(SnmpAgentFixture agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void RegistrationStatus_IsReadByMib_AndOnlyUnregisteredStatesCountAsNotRegistered()
        {
            var api = new ZaldenoApiService(new ApiCommandService("http://127.0.0.1:9"));
            Assert.True(api.IsBocRegisteredViaMib("127.0.0.1"));

            agent.Table.Set(ClientStatus, new BrAsn1Integer((int)BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_UNREGISTERED));
            var read = new QueryBocService().GetBrMySoraClientStatus("127.0.0.1");
            Assert.Equal(BrSnmpResult.SnmpState.Success, read.State);
            Assert.Equal(1, read.Value);
            Assert.False(api.IsBocRegisteredViaMib("127.0.0.1"));

            agent.Table.Set(ClientStatus, new BrAsn1Integer((int)BocRegistrationStatus.MIB_VAL_BR_MYSORACLIENTSTATUS_DNSERROR_B));
            Assert.True(api.IsBocRegisteredViaMib("127.0.0.1"));
        }
    }
}
