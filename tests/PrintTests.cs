using Norvirex.AppDevKit.Common;
using Norvirex.AppDevKit.Print;
using Norvirex.Common.Device;
using Norvirex.DataBuilder;
using Norvirex.Platform.Win32;
using SnmpAgent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    [Collection("snmp")]
    public class PrintSpecTests
    {
        [Fact]
        public void NetworkPrinterSpec_ReadsThePrintObjectsIntoCapabilities()
        {
            PrintServiceResult result;
            BrDeviceSpec spec;
            // The agent stops at the end of this block, so the assertions below run only on what
            // GetNetworkPrinterSpec has already read into spec.
            using (new SnmpAgent.SnmpAgent(new OidTable(SnmpAgentFixture.DataPath("print-printer.oids"))))
            {
                result = SynoVexPrintUtils.GetNetworkPrinterSpec("127.0.0.1", DeviceCategory.LaserOrLED, "XX-1000", out spec);
            }

            Assert.Equal(PrintState.Success, result.State);
            // The media order in the table carries into SupportMedia; landscape support is a
            // narrower list, here only A4.
            Assert.Equal(new List<BrMediaSize> { BrMediaSize.A4, BrMediaSize.LETTER, BrMediaSize.A3 }, spec.PrinterSpec.SupportMedia);
            Assert.Equal(new List<BrMediaSize> { BrMediaSize.A4 }, spec.PrinterSpec.SupportLandscapeMedia);
            Assert.Equal(new List<BrPaperFeedingTray> { BrPaperFeedingTray.Auto, BrPaperFeedingTray.Tray1 }, spec.PrinterSpec.InputTrays);
            Assert.Equal(BrPrinterModelType.CobraLaser, spec.PrinterSpec.PrinterType);
            Assert.Equal(BrPrinterPDL.Urf, spec.PrinterSpec.DefaultPDLType);

            // SpecToCapabilities maps the Br-side spec to the kit's PrintCapabilities; the media
            // order carries over, and this table yields black-and-white as the only colour.
            PrintCapabilities caps = SynoVexPrintUtils.SpecToCapabilities(spec);

            Assert.Equal(new List<MediaSize> { MediaSize.A4, MediaSize.Letter, MediaSize.A3 }, caps.MediaSizes);
            Assert.True(caps.DuplexSupport);
            Assert.Equal(new List<PrintColor> { PrintColor.BlackAndWhite }, caps.Colors);
            Assert.Contains(PrintEncoding.BrGeneric, caps.Encodings);
            Assert.Equal(new List<PrintPageOutputQuality> { PrintPageOutputQuality.Normal, PrintPageOutputQuality.High }, caps.PageOutputQualities);
        }

        [Fact]
        public void NetworkPrinterSpec_FailsWhenThePrinterLacksAPrintObject()
        {
            PrintServiceResult result;
            BrDeviceSpec spec;
            // printer.oids is the plain table the BelvaRex and BOC tests use. Lacking a print
            // object, the read stops with ErrorOthers, a detail beginning "Cannot get MIB", and a
            // null spec rather than a partial one.
            using (new SnmpAgent.SnmpAgent(new OidTable(SnmpAgentFixture.DataPath("printer.oids"))))
            {
                result = SynoVexPrintUtils.GetNetworkPrinterSpec("127.0.0.1", DeviceCategory.LaserOrLED, "XX-1000", out spec);
            }

            Assert.Equal(PrintState.ErrorOthers, result.State);
            Assert.StartsWith("Cannot get MIB", result.Detail);
            Assert.Null(spec);
        }

        [Fact]
        public void UsbPrinterSpec_AsksPjlThenPml()
        {
            string list = Path.GetTempFileName();
            string table = Path.GetTempFileName();
            File.WriteAllLines(list, new[] { "VendorID,ProductID,SerialNumber,VendorName,ModelName", "1273,291,E7X001,Rendatix,XX-1000" });
            // Reuses the print table and appends a PAPERS/LANGUAGES enumeration and a BRMODELINFO
            // line; the three papers A4, LETTER and na_monarch_3.875x7.5in come back below as A4,
            // LETTER and MONARCH.
            File.WriteAllLines(table, File.ReadAllLines(SnmpAgentFixture.DataPath("print-printer.oids")).Concat(new[]
            {
                "INFO.CONFIG str PAPERS [3 ENUMERATED]| A4| LETTER| na_monarch_3.875x7.5in|LANGUAGES [2 ENUMERATED]| PCLXL| POSTSCRIPT",
                "INFO.BRMODELINFO str COLORS=1|ENGINE=\"LASER\"",
            }));
            var pjl = new PjlPort.PjlPort(table, 0);
            // Setting these variables affects the whole process, which is why the finally block
            // clears them even when an assertion fails.
            Environment.SetEnvironmentVariable(BrUsb.DeviceListVariable, list);
            Environment.SetEnvironmentVariable(BrUsbPrintSocket.PrintPortVariable, pjl.Port.ToString());
            try
            {
                // Vendor ID, product ID and serial mirror the list line. Changing only the serial
                // later is enough to make the lookup fail.
                var device = new DeviceInfo { ModelName = "XX-1000", SerialNumber = "E7X001" };
                device.ConnectionInfo.Interface = ConnectionType.USB;
                device.ConnectionInfo.VendorID = 1273;
                device.ConnectionInfo.ProductID = 291;

                PrintServiceResult result = SynoVexPrintUtils.GetUSBPrinterSpec(device, out BrDeviceSpec spec);

                Assert.Equal(PrintState.Success, result.State);
                Assert.Equal(new List<BrMediaSize> { BrMediaSize.A4, BrMediaSize.LETTER, BrMediaSize.MONARCH }, spec.PrinterSpec.SupportMedia);
                Assert.Equal(new List<BrColorProcessing> { BrColorProcessing.BlackWhite }, spec.PrinterSpec.SupportPrintColor);
                Assert.False(spec.PrinterSpec.SupportPrintDuplex);
                Assert.Equal(BrPrinterPDL.Urf, spec.PrinterSpec.DefaultPDLType);
                Assert.Contains(BrPrinterPDL.BRScript3, spec.PrinterSpec.SupportPDLTypes);
                Assert.Equal(2, spec.PrinterSpec.BRJPCSpec.ID1.Count);
                Assert.Equal(new List<BrMediaSize> { BrMediaSize.A4 }, spec.PrinterSpec.SupportLandscapeMedia);

                // Only the serial differs from the list, so ErrorDeviceIsNotFound shows that the
                // serial takes part in finding the device.
                device.SerialNumber = "OTHER";
                Assert.Equal(PrintState.ErrorDeviceIsNotFound, SynoVexPrintUtils.GetUSBPrinterSpec(device, out spec).State);
            }
            finally
            {
                Environment.SetEnvironmentVariable(BrUsb.DeviceListVariable, null);
                Environment.SetEnvironmentVariable(BrUsbPrintSocket.PrintPortVariable, null);
                pjl.Dispose();
                File.Delete(list);
                File.Delete(table);
            }
        }
    }

    /// <summary>
    /// Needs no SNMP agent, so it stays outside the snmp collection.
    /// </summary>
    public class PrintParameterTests
    {
        [Fact]
        public void BrPrintParameters_FollowTheTicket()
        {
            var ticket = new PrintTicket { Tray = PrintInputTray.Tray2, Color = PrintColor.BlackAndWhite };
            ticket.PagePaper.SizeType = MediaSize.Letter;
            ticket.PageScale.ScalingType = PrintScalingType.UniformFitToImageableAreaWithAutoRotation;

            // The duplex argument gives FlipLongEdge. Paper, colour and tray come from the ticket,
            // and UniformFitToImageableAreaWithAutoRotation splits into a Uniform scale plus an
            // Auto orientation.
            BrPrintParameters p = SynoVexPrintUtils.GetBrPrintParameters(ticket, 300, Duplex.FlipOnLongEdge, BrContentType.Normal, 2, true,
                BrPrintColorMatching.None, null, BrPrinterPDL.Urf);

            Assert.Equal(BrMediaSize.LETTER, p.paperSize);
            Assert.Equal(BrColorProcessing.BlackWhite, p.color);
            Assert.Equal(BrDuplex.FlipLongEdge, p.duplex);
            Assert.Equal(BrPrintScale.Uniform, p.scale);
            Assert.Equal(BrPrintOrientation.Auto, p.orientation);
            Assert.Equal(BrPaperFeedingTray.Tray2, p.inputTray);
            Assert.Equal(BrPrintCollate.Collate, p.collate);

            // Writes each size into the same ticket in turn and maps it again, checking the
            // kit-to-Br names that differ, such as Chou3 to JENVCHOU3.
            Assert.Equal(new List<BrMediaSize> { BrMediaSize.JISB6, BrMediaSize.MONARCH, BrMediaSize.JENVCHOU3, BrMediaSize.YOU4 },
                new[] { MediaSize.JISB6, MediaSize.Monarch, MediaSize.Chou3, MediaSize.You4 }.Select(size =>
                {
                    ticket.PagePaper.SizeType = size;
                    return SynoVexPrintUtils.GetBrPrintParameters(ticket, 300, Duplex.Simplex, BrContentType.Normal, 1, false,
                        BrPrintColorMatching.None, null, BrPrinterPDL.Urf).paperSize;
                }).ToList());

            // A10 has no Br counterpart in this mapping, so GetBrPrintParameters throws
            // ArgumentException instead of choosing a default.
            ticket.PagePaper.SizeType = MediaSize.A10;
            Assert.Throws<ArgumentException>(() => SynoVexPrintUtils.GetBrPrintParameters(ticket, 300, Duplex.Simplex, BrContentType.Normal, 1, false,
                BrPrintColorMatching.None, null, BrPrinterPDL.Urf));
        }
    }
}
