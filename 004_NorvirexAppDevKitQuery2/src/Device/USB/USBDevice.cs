/*
 * Builds USB-connected devices that are queried over PJL and exposes them through small device
 * classes. USBDeviceCreater opens short-lived connections to set the device clock, read model
 * information and choose a status command, then builds a new connection from that command's base
 * strings and wraps it in a USBDevice. USBDevice forwards status and firmware queries to its
 * commands over the connection it owns and throws for queries it does not advertise.
 * SimpleUSBDevice skips the probing step and only reads firmware and diagnosis data or sets the
 * clock. USBDeviceDeviceSerializableObject keeps enough state for Create to rebuild a device
 * later.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.ModelInfo;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.SecureFunctionLockMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.FirmVersionPJL;
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.InquireMachineInfoPJL;
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.InquireResourceUsageStatusPJL;
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.ModelInfoPJL;
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.StatusInformationPJL;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
using Norvirex.AppDevKit.Query2.Device.ScanCountInfo;
using Norvirex.AppDevKit.Query2.Device.StatusInfo;
using Norvirex.AppDevKit.Query2.LibraryInterface;

namespace Norvirex.AppDevKit.Query2.Device.USB
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Query2.BRDevKitQueryCommonDataLib.CommonData;
    using Query2.Communication.Common;
    using Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB;
    using Query2.Communication.Command.MIBCommand.SecureFunctionLockMIB;
    using Query2.Communication.Command.PJLCommand.DiagnosisPJL;
    using Query2.Communication.Command.PJLCommand.FirmVersionPJL;
    using Query2.Communication.Command.PJLCommand.StatusInformationPJL;
    using Query2.Communication.Command.PJLCommand.StatusInformationPJL.SyncDeviceDateTimePJL;
    using Query2.Communication.USB.Connection;
    using Query2.Communication.USB.Connection.Real;
    using Query2.Device.DeviceInfo.FirmwareInfo;
    using Query2.Device.DeviceInfo.SubscInfo;
    using Query2.Device.DeviceInfo.Supply;
    using Query2.Device.StatusInfo;
    using Query2.LibraryInterface;
    using Query2.LibraryInterface.ETC.Diagnosis;
    using Query2.Device.ScanCountInfo;

    /// <summary>
    /// Holds the two WinUSB interface GUIDs; CreateSimpleScannerDevice falls back to
    /// FitModelWinUSBGuid when no GUID is supplied.
    /// </summary>
    internal class ScannerWinUSBGuids
    {
        public static Guid BrDSModelWinUSBGuid = new Guid(
            0xC88C9CC8,
            0xA67A,
            0x44D4,
            0x9C,
            0xAC,
            0x2A,
            0x49,
            0x52,
            0x92,
            0xA6,
            0xF6);

        public static Guid FitModelWinUSBGuid = new Guid(
            0xBB6CDDCC,
            0x9817,
            0x446A,
            0x99,
            0xC9,
            0x37,
            0x66,
            0x00,
            0x7D,
            0x15,
            0x37);
    }

    /// <summary>
    /// A lightweight device that keeps one PJL connection and no device information or status
    /// command, so it needs no probing before use.
    /// </summary>
    public class SimpleUSBDevice : ISimpleDevice, IDisposable
    {
        /// <summary>
        /// Both commands can be injected; when they are omitted, default instances are created, and
        /// the diagnosis command is created with two null arguments.
        /// </summary>
        public SimpleUSBDevice(string destination, ICommunicationByPJL communication, IFirmVersionPJLCommand firmVersionPJLCommand = null, IDiagnosisPJLCommand diagnosisPJLCommand = null)
        {
            this.FirmVersionPJLCommand = firmVersionPJLCommand ?? new FirmVersionPJLCommand();
            this.DiagnosisPJLCommand = diagnosisPJLCommand ?? new DiagnosisPJLCommand(null, null);
            this.Destination = destination;
            this.Communication = communication;
        }

        public void Dispose()
        {
            // Disposes the injected connection, so the caller must not keep using that connection
            // after disposing this device.
            this.Communication.Dispose();
        }

        private IFirmVersionPJLCommand FirmVersionPJLCommand { get; }
        private IDiagnosisPJLCommand DiagnosisPJLCommand { get; }
        private ICommunicationByPJL Communication { get; }
        private string Destination { get; }
        
        public Task<FirmwareInformation> QueryFirmwareInformation(CancellationToken? token = null)
        {
            return this.FirmVersionPJLCommand.QueryAsync(this.Communication,token);
        }

        public Task<DiagnosisData> QueryDiagnosisInformation(CancellationToken? token = null)
        {
            return this.DiagnosisPJLCommand.QueryAsync(this.Communication, token);
        }

        public Task<bool> SetCurrentTime(CancellationToken? token = null)
        {
            // A new clock command is created on every call, and its boolean result is returned
            // unchanged.
            return new SyncDeviceDateTimePJLCommand().SetCurrentTimeAsync(this.Communication, token);
        }
    }

    public partial class USBDevice : IDevice, IDisposable
    {
        #region Constructor

        /// <summary>
        /// The device takes ownership of communication, because both Dispose and the finalizer
        /// release it. CreateDevice builds that connection from the status command's base strings
        /// before calling this constructor.
        /// </summary>
        public USBDevice(string destination, ICommunicationByPJL communication, DeviceInformation deviceInfo,
            IStatusInformationPJLCommand statusInformationPJLCommand,IFirmVersionPJLCommand firmVersionPJLCommand)
        {
            this.Communication = communication;
            this.Destination = destination;
            this.DeviceInformation = deviceInfo;
            this.StatusInformationPJLCommand = statusInformationPJLCommand;
            this.FirmVersionPJLCommand = firmVersionPJLCommand;
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which still releases Communication unless Dispose
        /// has already run.
        /// </summary>
        ~USBDevice()
        {
            this.Dispose(false);
        }
        #endregion Construcotr

        #region IDevice

        public string Destination { get; }

        public DeviceInformation DeviceInformation { get; }

        /// <summary>
        /// Exposes the status command so that CreateSerializableObject can store its serializable
        /// form.
        /// </summary>
        public IStatusInformationPJLCommand GetStatusInformationPJLCommand()
        {
            return this.StatusInformationPJLCommand;
        }

        public Task<FirmwareInformation> QueryFirmwareInformation(CancellationToken? token = null)
        {
            return this.FirmVersionPJLCommand.QueryAsync(this.Communication,token);
        }

        /// <summary>
        /// Scan counts, fax memory and secure function lock information are not available on this
        /// device, and none of them appears in QueryCapabilities.
        /// </summary>
        public Task<List<ScanCountInformation>> QueryScanCount(CancellationToken? token = null)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Read from the live connection, so a serialized device stores the timeout the connection
        /// holds rather than the nullable argument given to the creator.
        /// </summary>
        public TimeSpan CommuncationTimeout => this.Communication.CommunicationTimeout;

        public Task<Query2.Device.StatusInfo.StatusInformation> QueryStatus(CancellationToken? token = null)
        {
            // The raw PJL status is passed through an extension that adjusts the message for the
            // device type taken from DeviceInformation, so DeviceInformation must be set when this
            // is called.
            return this.StatusInformationPJLCommand.QueryAsync(this.Communication, token).UpdateStatusInformationMessageByDeviceType(this.DeviceInformation.DeviceType);
        }

        public Task<FaxMemoryInformation> QueryFaxMemoryInformation(CancellationToken? token = null)
        {
            throw new System.NotSupportedException();
        }

        public Task<SecureFucntionLockInformation> QuerySecureFunctionLockInformation(CancellationToken? token = null)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Never contacts the device: Task.Run wraps a SubscInformation built from constant flags,
        /// so every call returns the same values.
        /// </summary>
        public Task<SubscInformation> QuerySubscInfo(System.Nullable<System.Threading.CancellationToken> token = null)
        {
            return Task.Run(() =>
            {
                return new SubscInformation(false,true,true,true,false,false);
            });
        }

        /// <summary>
        /// A new list is built on each read, and it advertises only the status and firmware
        /// queries.
        /// </summary>
        public IEnumerable<QueryParam> QueryCapabilities => new List<QueryParam>
        {
            QueryParam.GetStatus,
            QueryParam.GetFirmwareInfo
        };

        private ICommunicationByPJL Communication { get; }
        private IStatusInformationPJLCommand StatusInformationPJLCommand { get; }
        private IFirmVersionPJLCommand FirmVersionPJLCommand { get; }
        #endregion IDevice

        #region IDisposable Support
        private bool disposedValue;

        /// <summary>
        /// The disposedValue flag ensures Communication is released only once, whichever of Dispose
        /// or the finalizer runs first; the disposing argument does not change what is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Communication.Dispose();
                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the connection has already been released.
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    public class USBDeviceCreater
    {
        /// <summary>
        /// Carries the probed device information and the chosen status command from the query step
        /// to CreateDevice.
        /// </summary>
        private class DeviceInfoAndStatusCommand
        {
            public DeviceInformation DeviceInformation { get; set; }

            public IStatusInformationPJLCommand StatusInformationPJLCommand { get; set; }
        }

        /// <summary>
        /// When bSyncTime is true, a separate connection is opened only to set the device clock and
        /// is closed before probing starts. Probing then reads the model information and picks a
        /// status command, and CreateDevice opens the device's long-lived connection by printer
        /// name.
        /// </summary>
        public static async Task<IDevice> CreatePrinterDeviceAsync(string printerName, System.Globalization.CultureInfo culture = null, System.TimeSpan? communicationTimeout = null, CancellationToken? token = null,bool bSyncTime = false)
        {
            if (bSyncTime)
            {
                using (Norvirex.AppDevKit.Query2.Communication.USB.Connection.Real.BrUsbCommunication communication = new Norvirex.AppDevKit.Query2.Communication.USB.Connection.Real.BrUsbCommunication(printerName, true))
                {
                    using (Norvirex.AppDevKit.Query2.Communication.USB.Connection.Real.UsbCommunicationByPJL communicationByPJL = new Norvirex.AppDevKit.Query2.Communication.USB.Connection.Real.UsbCommunicationByPJL(communication: communication, communcationTimeout: communicationTimeout))
                    {
                        Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.StatusInformationPJL.SyncDeviceDateTimePJL.SyncDeviceDateTimePJLCommand syncDeviceDateTimePJLCommand = new Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.StatusInformationPJL.SyncDeviceDateTimePJL.SyncDeviceDateTimePJLCommand();
                        await syncDeviceDateTimePJLCommand.SetCurrentTimeAsync(communicationByPJL, token).ConfigureAwait(false);
                    }
                }
            }

            DeviceInfoAndStatusCommand deviceInfoAndStatusCommand = await QueryDeviceInfoAndStatusCommandAsync(printerName,culture,communicationTimeout,token).ConfigureAwait(false);
            return CreateDevice(printerName, deviceInfoAndStatusCommand, communicationTimeout);
        }
        
        /// <summary>
        /// Scanner path: the device information comes from CreateScannerDeviceInformation instead
        /// of being read from the device, the clock is always set, and the status command comes
        /// from the scanner-specific creator. CreateDevice runs inside the using blocks, so the
        /// device's own connection is opened while the probing connection is still open; the
        /// probing connection closes when the method returns.
        /// </summary>
        public static async Task<IDevice> CreateDocumentScannerDeviceAsync(string venderID, string productID, Guid guid, System.Globalization.CultureInfo culture = null, System.TimeSpan? communicationTimeout = null, CancellationToken? token = null)
        {
            using (var communication = new BrUsbCommunication(venderID, productID, guid, true))
            {
                using (var communicationByPJL = new UsbCommunicationByPJL(communication: communication, communcationTimeout: communicationTimeout))
                {
                    var deviceInfo = DeviceInformation.CreateScannerDeviceInformation();
                    var syncDeviceDateTimePJLCommand = new SyncDeviceDateTimePJLCommand();
                    await syncDeviceDateTimePJLCommand.SetCurrentTimeAsync(communicationByPJL, token).ConfigureAwait(false);
                    IStatusInformationPJLCommand documntScannerStatusInformationPJLCommand = await new StatusInformationPJLCommadCreater().CreateForDocumentScannerAsync(communicationByPJL, culture, token).ConfigureAwait(false);
                    var deviceInfoAndStatusCommand = new DeviceInfoAndStatusCommand
                    {
                        DeviceInformation = deviceInfo,
                        StatusInformationPJLCommand = documntScannerStatusInformationPJLCommand
                    };
               
                    return CreateDevice(venderID, productID, guid ,deviceInfoAndStatusCommand, communicationTimeout);
                }
            }
        }

        /// <summary>
        /// The device is constructed on a worker thread, and any category other than printer is
        /// returned right away. For a printer, the clock is set over HTTP by vendor and product ID
        /// when isViaPhoenix is true. Otherwise it is set over a PJL connection opened with the
        /// resolved printer name, which is disposed afterwards. communicationTimeout is used only
        /// for that PJL connection.
        /// </summary>
        public static async Task<IDevice> CreateHttpOverUSBDeviceAsync(Norvirex.AppDevKit.Common.DeviceInfo deviceInfo, System.Globalization.CultureInfo culture = null, TimeSpan? communicationTimeout = null, System.Nullable<System.Threading.CancellationToken> token = null, bool isViaPhoenix = false)
        {
            IDevice device = null;
            await Task.Run(() =>
            {
                device = new HttpOverUSBDevice(deviceInfo,culture,token);
            }).ConfigureAwait(false);

            if (deviceInfo.Category != Norvirex.AppDevKit.Common.DeviceCategory.Printer)
            {
                return device;
            }

            if (isViaPhoenix)
            {
                await Rendatix.AppDevKit.Query2.Communication.USB.HttpOverUSB.UsbCommunicationByHttpOverUsb.SetTimeSyncViaHttp(deviceInfo.ConnectionInfo.VendorID, deviceInfo.ConnectionInfo.ProductID, token);
            }
            else
            {
                using (BrUsbCommunication communication = new BrUsbCommunication(Query2.LibraryInterface.Real.DeviceInfoEx.ResolvePrinterName(deviceInfo), true))
                using (UsbCommunicationByPJL communicationByPJL = new UsbCommunicationByPJL(communication: communication, communcationTimeout: communicationTimeout))
                {
                    SyncDeviceDateTimePJLCommand syncDeviceDateTimePJLCommand = new SyncDeviceDateTimePJLCommand();
                    await syncDeviceDateTimePJLCommand.SetCurrentTimeAsync(communicationByPJL, token).ConfigureAwait(false);
                }
            }

            return device;
        }

        /// <summary>
        /// Formats each ID as at least four uppercase hex digits after a prefix. For example,
        /// vendor 0x1A2B becomes "VID_1A2B" and product 0x42 becomes "PID_0042"; values above
        /// 0xFFFF produce more digits.
        /// </summary>
        public static Task<IDevice> CreateDocumentScannerDeviceAsync(int venderID, int productID, Guid guid, System.Globalization.CultureInfo culture = null, System.TimeSpan? communicationTimeout = null, CancellationToken? token = null)
        {
            var venderIDText = "VID_" + string.Format("{0:X4}", venderID);
            var productIDText = "PID_" + string.Format("{0:X4}", productID);

            return CreateDocumentScannerDeviceAsync(venderIDText, productIDText, guid, culture, communicationTimeout, token);
        }

        /// <summary>
        /// Opens a connection by printer name and hands it to the shared overload; the using block
        /// disposes it once that overload finishes.
        /// </summary>
        private static async Task<DeviceInfoAndStatusCommand> QueryDeviceInfoAndStatusCommandAsync(string printerName, System.Globalization.CultureInfo culture = null, System.TimeSpan? communicationTimeout = null, CancellationToken? token = null)
        {
            using (var communication = new BrUsbCommunication(printerName, true))
            {
                return await QueryDeviceInfoAndStatusCommandAsync(communication, culture, communicationTimeout, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same as the printer-name overload, but opens the connection by vendor ID, product ID and
        /// interface GUID.
        /// </summary>
        private static async Task<DeviceInfoAndStatusCommand> QueryDeviceInfoAndStatusCommandAsync(string venderID, string prodcutID, Guid guid, System.Globalization.CultureInfo culture = null, System.TimeSpan? communicationTimeout = null, CancellationToken? token = null)
        {
            using (var communication = new BrUsbCommunication(venderID, prodcutID, guid, true))
            {
                return await QueryDeviceInfoAndStatusCommandAsync(communication, culture, communicationTimeout, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Wraps the caller's connection for PJL and reads model information, which is mapped to
        /// DeviceInformation with false and an Unknown supplies method. The creator then picks a
        /// status command over the same connection. The PJL wrapper is disposed here, while the
        /// caller's using block disposes usbCommuncation.
        /// </summary>
        private static async Task<DeviceInfoAndStatusCommand> QueryDeviceInfoAndStatusCommandAsync(BrUsbCommunication usbCommuncation,System.Globalization.CultureInfo culture = null, System.TimeSpan? communicationTimeout = null, CancellationToken? token = null)
        {
            using (var communicationByPJL = new UsbCommunicationByPJL(communication: usbCommuncation, communcationTimeout: communicationTimeout))
            {
                ModelInfoPJLData modelInfoPJLData = await new ModelInfoPJLCommand().QueryAsyncIfQuestionReturnedThenLaserModel(communicationByPJL, token).ConfigureAwait(false);
                var deviceInfo = DeviceInformationHelper.ToDeviceInformation(modelInfoPJLData, false, SuppliesMethodType.Unknown);

                IStatusInformationPJLCommand statusInformationPJLCommand = await new StatusInformationPJLCommadCreater().CreateAsync(communicationByPJL, culture, token);

                var deviceInfoAndStatusCommand = new DeviceInfoAndStatusCommand
                {
                    DeviceInformation = deviceInfo,
                    StatusInformationPJLCommand = statusInformationPJLCommand
                };
                return deviceInfoAndStatusCommand;
            }
        }

        /// <summary>
        /// Opens the connection that the returned USBDevice owns, built from the status command's
        /// PjlCommandBaseStrings, so the status command must be chosen first. The printer name also
        /// becomes the device's Destination.
        /// </summary>
        private static IDevice CreateDevice(string printerName, DeviceInfoAndStatusCommand deviceInfoAndStatusCommand, System.TimeSpan? communicationTimeout = null)
        {
            var communicationByPJL = new UsbCommunicationByPJL(new BrUsbCommunication(printerName, true), deviceInfoAndStatusCommand.StatusInformationPJLCommand.PjlCommandBaseStrings, communicationTimeout);
            return new USBDevice(printerName, communicationByPJL, deviceInfoAndStatusCommand.DeviceInformation, deviceInfoAndStatusCommand.StatusInformationPJLCommand ,new FirmVersionPJLCommand());
        }

        private static IDevice CreateDevice(string venderID, string productID, Guid guid, DeviceInfoAndStatusCommand deviceInfoAndStatusCommand, System.TimeSpan? communicationTimeout = null)
        {
            var communicationByPJL = new UsbCommunicationByPJL(new BrUsbCommunication(venderID, productID, guid, true), deviceInfoAndStatusCommand.StatusInformationPJLCommand.PjlCommandBaseStrings, communicationTimeout);
            // The destination joins the two IDs with "&", for example "VID_1A2B&PID_0042".
            return new USBDevice(venderID + "&" + productID, communicationByPJL, deviceInfoAndStatusCommand.DeviceInformation, deviceInfoAndStatusCommand.StatusInformationPJLCommand,new FirmVersionPJLCommand());
        }

        /// <summary>
        /// Rebuilds a device without probing the hardware. The status command is restored from its
        /// serialized form, and the stored destination and timeout go to the printer-name
        /// CreateDevice, which opens a new connection.
        /// </summary>
        public static IDevice Create(USBDeviceDeviceSerializableObject obj)
        {
            var statusInformationPJLCommand = new StatusInformationPJLCommadCreater().Create(obj.StatusInformationPJLCommand);
            var deviceInfoAndStatusCommand = new DeviceInfoAndStatusCommand
            {
                DeviceInformation = obj.DeviceInformation,
                StatusInformationPJLCommand = statusInformationPJLCommand
            };

            return CreateDevice(obj.Destination, deviceInfoAndStatusCommand, obj.CommunicationTimeout);
        }

        /// <summary>
        /// The counterpart of Create: captures the destination, the device information, the status
        /// command's serializable form and the connection's current timeout.
        /// </summary>
        public static USBDeviceDeviceSerializableObject CreateSerializableObject(USBDevice device)
        {
            var statusInformationPJLCommandSerializatleObject = new StatusInformationPJLCommadCreater().CreateSerializableObject(device.GetStatusInformationPJLCommand());
            return new USBDeviceDeviceSerializableObject
            {
                Destination = device.Destination,
                DeviceInformation = device.DeviceInformation,
                StatusInformationPJLCommand = statusInformationPJLCommandSerializatleObject,
                CommunicationTimeout = device.CommuncationTimeout
            };
        }

        /// <summary>
        /// No probing is done here: the connection is built with false as the second
        /// BrUsbCommunication argument and no base strings, and the printer name becomes the
        /// destination.
        /// </summary>
        public static ISimpleDevice CreateSimplePrinterDevice(string printerName, System.TimeSpan? communicationTimeout = null ,CancellationToken? token = null)
        {
            var communicationByPJL = new UsbCommunicationByPJL(new BrUsbCommunication(printerName, false), null, communicationTimeout);
            return new SimpleUSBDevice(printerName, communicationByPJL);
        }

        public static ISimpleDevice CreateSimpleScannerDevice(int venderID, int productID, Guid? guid, System.TimeSpan? communicationTimeout = null, System.Globalization.CultureInfo culture = null)
        {
            var venderIDText = "VID_" + string.Format("{0:X4}", venderID);
            var productIDText = "PID_" + string.Format("{0:X4}", productID);
            // A null guid falls back to FitModelWinUSBGuid, and the device's destination is the
            // fixed text "Scanner".
            Guid winUSBGuid = guid??ScannerWinUSBGuids.FitModelWinUSBGuid;
            var communicationByPJL =
                new UsbCommunicationByPJL(
                    new BrUsbCommunication(venderIDText, productIDText, winUSBGuid, true), null, communicationTimeout);
            return new SimpleUSBDevice("Scanner", communicationByPJL);
        }

    }

    /// <summary>
    /// Data contract that stores the state of a USBDevice; each property is a data member that
    /// USBDeviceCreater.Create reads back.
    /// </summary>
    [DataContract]
    public class USBDeviceDeviceSerializableObject : Norvirex.AppDevKit.Common.SerializableObject
    {
        [DataMember]
        public string Destination { get; set; }

        [DataMember]
        public DeviceInformation DeviceInformation { get; set; }

        [DataMember]
        public StatusInformationPJLCommandSerializableObject StatusInformationPJLCommand { get; set; }

        /// <summary>
        /// Stored as a non-nullable TimeSpan, so Create always passes a concrete timeout to
        /// CreateDevice.
        /// </summary>
        [DataMember]
        public TimeSpan CommunicationTimeout { get; set; }
    }
}
