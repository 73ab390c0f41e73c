using System;
using System.Diagnostics;
using System.IO;
using Norvirex.Common.DeviceControl;
using SnmpAgent;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs BelvaRex.exe under mono as users run it, against the stand-ins of its hosts, each test
    /// with a temp directory of its own (TMPDIR, where Mono puts its pipes, the bus's device list and
    /// the service's registrations file).
    /// </summary>
    [Collection("snmp")]
    public class BelvaRexTests : IDisposable
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly string dir = Path.Combine(Path.GetTempPath(), "belvarex-" + Guid.NewGuid().ToString("N"));
        string Registrations => Path.Combine(dir, "registrations.txt");
        string Devices => Path.Combine(dir, "usb-devices.csv");
        Process service;

        public BelvaRexTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            if (service != null)
            {
                service.StandardInput.Close();
                if (!service.WaitForExit(5000)) service.Kill();
            }
            Directory.Delete(dir, true);
        }

        Process Mono(string exe, string args, bool stdin = false)
        {
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, exe)}\" {args}")
            { UseShellExecute = false, RedirectStandardInput = stdin, RedirectStandardOutput = true };
            psi.EnvironmentVariables["TMPDIR"] = dir;
            psi.EnvironmentVariables["NORVIREX_USB_DEVICES"] = Devices;
            return Process.Start(psi);
        }

        int BelvaRex(string args)
        {
            using (var p = Mono("BelvaRex.exe", args))
            {
                Assert.True(p.WaitForExit(120000), "BelvaRex did not end: " + args);
                return p.ExitCode;
            }
        }

        void StartService()
        {
            service = Mono("WorkflowServiceStandIn.exe", $"\"{Registrations}\"", stdin: true);
            service.StandardOutput.ReadLine(); // "serving ..." once both pipes listen
        }

        string Registered => File.Exists(Registrations) ? File.ReadAllText(Registrations) : "";

        [Fact]
        public void UsbDeviceIsRegisteredThenUnregistered()
        {
            File.WriteAllText(Devices, "VendorID,ProductID,SerialNumber,ButtonNumForButtonRegistration,VendorName\n1273,291,E7X001,4,Rendatix\n");
            StartService();
            Assert.Equal(0, BelvaRex("MFC-X E7X001 1273 291 \"\" FALSE REGISTER"));
            Assert.Contains("USBControlServicePipe\t04F9_0123_E7X001", Registered);
            Assert.Equal(0, BelvaRex("MFC-X E7X001 1273 291 \"\" FALSE UNREGISTER"));
            Assert.DoesNotContain("04F9_0123_E7X001", Registered);
            // the service answers an error for an ID it does not hold: RegistrationError
            Assert.Equal(3, BelvaRex("MFC-X E7X001 1273 291 \"\" FALSE UNREGISTER"));
        }

        [Fact]
        public void ArgumentAndUsbDeviceErrorsGiveTheirCodes()
        {
            Assert.Equal(4, BelvaRex("MFC-X E7X001 1273 291 \"\" FALSE"));
            Assert.Equal(4, BelvaRex("MFC-X \"\" 1273 291 \"\" FALSE REGISTER"));
            Assert.Equal(4, BelvaRex("MFC-X \"\" \"\" \"\" \"\" TRUE REGISTER"));
            // ConnectionError: no device of the maker on the bus
            File.WriteAllText(Devices, "VendorID,ProductID,SerialNumber,ButtonNumForButtonRegistration,VendorName\n1234,1,OTHER,4,Other\n");
            Assert.Equal(2, BelvaRex("MFC-X E7X001 1273 291 \"\" FALSE REGISTER"));
            // NotSupportButtonRegistration: the device is not listed, or has no buttons
            File.AppendAllText(Devices, "1273,291,E7X001,0,Rendatix\n");
            Assert.Equal(1, BelvaRex("MFC-X E7X002 1273 291 \"\" FALSE REGISTER"));
            Assert.Equal(1, BelvaRex("MFC-X E7X001 1273 291 \"\" FALSE REGISTER"));
        }

        [Fact]
        public void NetworkDeviceIsRegisteredThenUnregistered()
        {
            StartService();
            using (new SnmpAgent.SnmpAgent(new OidTable(SnmpAgentFixture.DataPath("printer.oids"))))
            {
                // the ID joins the LAN and WLAN MACs; the device has no WiDi MAC
                Assert.Equal(0, BelvaRex("XX-1000 \"\" \"\" \"\" 127.0.0.1 TRUE REGISTER"));
                Assert.Contains("AppControlServicePipe\t001BA9010203_001BA9040506", Registered);
                Assert.Equal(0, BelvaRex("XX-1000 \"\" \"\" \"\" 127.0.0.1 TRUE UNREGISTER"));
                Assert.DoesNotContain("001BA9010203", Registered);
            }
        }

        [Fact]
        public void NetworkDeviceErrorsGiveTheirCodes()
        {
            var table = new OidTable(SnmpAgentFixture.DataPath("printer.oids"));
            using (new SnmpAgent.SnmpAgent(table))
            {
                // ConnectionError: no SNMP agent answers at the address
                Assert.Equal(2, BelvaRex("XX-1000 \"\" \"\" \"\" 127.0.0.3 TRUE REGISTER"));
                // NotSupportButtonRegistration: the device reports no button registration support
                table.Set(new BrOID.OID_ButtonRegistrationSupport().Mib.Original, new BrAsn1Integer(0));
                Assert.Equal(1, BelvaRex("XX-1000 \"\" \"\" \"\" 127.0.0.1 TRUE REGISTER"));
            }
        }
    }
}
