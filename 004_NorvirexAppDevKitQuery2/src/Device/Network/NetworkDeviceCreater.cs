/*
 * Builds NetworkDevice instances in two ways: by querying a live device, or by restoring one from
 * a NetworkDeviceDeviceSerializableObject. It can also produce that serializable object from an
 * existing NetworkDevice. The live path reads the device information first, because the status
 * command creator needs it. It then may sync the device clock, and asks each command creator in
 * turn for the status, scan count and fax memory commands. CreateSerializableObject and Create
 * mirror each other over the destination string, the device information and the three command
 * objects. CreateSimpleDeviceAsync builds a SimpleNetworkDevice without any network traffic.
 */
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.DeviceInformationMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.SyncDeviceDateTimeMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.StatusInformationMIB;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.ScanCountMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.MachineInfo.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.MaintenanceInfoMIB.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.ErrorHistory.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.SpecMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.XMLCommand.PageMemInformation;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.Real;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FirmVersionMIB;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo;
using Norvirex.AppDevKit.Query2.Device.SecureFunctionLockInfo;

namespace Norvirex.AppDevKit.Query2.Device.Network
{
    using Norvirex.AppDevKit.Common;
    using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;
    using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.Utility;

    /// <summary>
    /// NetworkDevice creater.
    /// </summary>
    public class NetworkDeviceCreater
    {
        /// <summary>
        /// Create device.
        /// </summary>
        /// <param name="factory">For <see cref="IBrNetworkClientFactory"/>.</param>
        /// <param name="ipAddress">For <see cref="IBrIPAddress"/>.</param>
        /// <param name="culture">Culture info.</param>
        /// <param name="token">For cancellationToken</param>
        /// <returns>Task&lt;<see cref="IDevice"/>&gt;</returns>
        public static async Task<IDevice> CreateDeviceAsync(IBrNetworkClientFactory factory,
                                                            IBrIPAddress ipAddress,
                                                            CultureInfo culture = null,
                                                            CancellationToken? token = null,
                                                            bool isViaPhoenix = false)
        {
            // This query runs first and is not guarded. If it throws or is cancelled, CreateAsync
            // fails before any clock sync or command creation takes place.
            DeviceInformation deviceInformation = await new DeviceInformationMibCommand().QueryAsync(factory, ipAddress, token).ConfigureAwait(false);

            // Only Scanner, MonochromePrinter and MultiFunctionCentre devices get their clock set.
            // ColorPrinter, Unknown and every other type go straight to command creation.
            if (deviceInformation.DeviceType == DeviceType.Scanner ||
                deviceInformation.DeviceType == DeviceType.MonochromePrinter ||
                deviceInformation.DeviceType == DeviceType.MultiFunctionCentre)
            {
                // Any exception from the clock sync, including one caused by cancellation through
                // token, is caught and dropped, so a failed sync never stops device creation.
                try
                {
                    // With isViaPhoenix set, the sync uses only the text from ipAddress.ToString()
                    // plus the token, and factory plays no part in it. Otherwise the MIB command
                    // uses both factory and ipAddress.
                    if (isViaPhoenix)
                    {
                        await new Rendatix.AppDevKit.Query2.Communication.Command.PhoenixCommand.SyncDeviceDateTimeMIB.SyncDeviceDateTimePhoenixCommand().SyncDateAsyncViaPhoenixAsync(ipAddress.ToString(), token).ConfigureAwait(false);
                    }
                    else
                    {
                        await new SyncDeviceDateTimeMibCommand().SyncDateAsync(factory, ipAddress, token).ConfigureAwait(false);
                    }
                }
                catch (Exception)
                {

                }
            }

            //  Create each acquired command according to capabilities.
            IStatusInformationMibCommand statusMibCommand = await StatusInformationMibCommandCreater.CreateAsync(factory, ipAddress, deviceInformation, culture, token).ConfigureAwait(false);
            // The three creators are awaited one after another with the same token. The status
            // creator also receives deviceInformation and culture. NetworkDevice.QueryCapabilities
            // later tests the scan count and fax memory commands returned here against
            // INotSupportedCommand.
            Communication.Command.MIBCommand.ScanCountMIB.IScanCountMibCommand scanCountMibCommand = await ScanCountMibCommandCreater.CreateAsync(factory, ipAddress, token).ConfigureAwait(false);
            
            Communication.Command.MIBCommand.FaxMemoryInformationMIB.Other.IFaxMemoryInformationMibCommand faxMemoryInfoMibCommand = await FaxMemoryInformationMibCommandCreater.CreateAsync(factory, ipAddress, token).ConfigureAwait(false);

            // !!!INotice!!!
            // Be sure to set UpdateStatusInformationMessageByDeviceType when using statusMibCommand with device instance.
            NetworkDevice device = new NetworkDevice(factory, ipAddress, deviceInformation, statusMibCommand, scanCountMibCommand, faxMemoryInfoMibCommand);

            // The device is returned as IDevice. NetworkDevice.QueryStatus applies
            // UpdateStatusInformationMessageByDeviceType itself, so callers get the device-type
            // message without extra steps.
            return device;
        }

        /// <summary>
        /// Create simple device.
        /// </summary>
        /// <param name="factory">For <see cref="IBrNetworkClientFactory"/>.</param>
        /// <param name="ipAddress">For <see cref="IBrIPAddress"/>.</param>
        /// <returns>
        /// <see cref="NetworkDevice"/>
        /// </returns>
        public static ISimpleDevice CreateSimpleDeviceAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress)
        {
            // This method runs synchronously and does no network I/O. No IDiagnosisPJLCommand is
            // passed, so the SimpleNetworkDevice falls back to its default diagnosis command.
            var device = new SimpleNetworkDevice(factory, ipAddress);
            return device;
        }



        /// <summary>
        /// Create serializable object.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static NetworkDeviceDeviceSerializableObject CreateSerializableObject(NetworkDevice device)
        {
            // Each injected command is converted by the creator that matches its kind.
            // DeviceInformation is assigned by reference, so the device and this object share one
            // instance until it is serialized.
            NetworkDeviceDeviceSerializableObject serializableObject = new NetworkDeviceDeviceSerializableObject()
            {
                Destination = device.IPAddress.ToString(),
                DeviceInformation = device.DeviceInformation,
                StatusInformationMibCommand = StatusInformationMibCommandCreater.CreateSerializableObject(device.GetStatusInformationMibCommand()),
                ScanCountMIB = ScanCountMibCommandCreater.CreateSerializableObject(device.GetScanCountMibCommand()),
                FaxMemoryInformationMIB = FaxMemoryInformationMibCommandCreater.CreateSerializableObject(device.GetFaxMemoryInformationMibCommand()),
                CommunicationTimeout = device.CommunicationTimeout,
            };
            return serializableObject;
        }

        /// <summary>
        /// Creater device.
        /// </summary>
        /// <param name="factory">For <see cref="Network.IBrNetworkClientFactory"/></param>
        /// <param name="obj">SerializableObject for network device.</param>
        /// <returns><see cref="IDevice"/></returns>
        public static IDevice Create(IBrNetworkClientFactory factory, NetworkDeviceDeviceSerializableObject obj)
        {
            // Destination is parsed back with BrIPAddress.Create, and each command is rebuilt by
            // its matching creator. The stored CommunicationTimeout is not read here, because
            // NetworkDevice takes its timeout from the factory passed in.
            IDevice device = new NetworkDevice(
                factory,
                BrIPAddress.Create(obj.Destination),
                obj.DeviceInformation,
                StatusInformationMibCommandCreater.Create(obj.StatusInformationMibCommand),
                ScanCountMibCommandCreater.Create(obj.ScanCountMIB),
                FaxMemoryInformationMibCommandCreater.Create(obj.FaxMemoryInformationMIB));

            return device;
        }
    }

    /// <summary>
    /// SerializableObject for NetworkDevice.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class NetworkDeviceDeviceSerializableObject : SerializableObject
    {
        /// <summary>
        /// Destination.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Destination { get; set; }

        /// <summary>
        /// Device inforamtion.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DeviceInformation DeviceInformation { get; set; }

        /// <summary>
        /// StatusInforamtionMIBCommand object.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public StatusInformationMibCommandSerializableObject StatusInformationMibCommand { get; set; }

        /// <summary>
        /// ScanCount mib object.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ScanCountMIBSerializableObject ScanCountMIB { get; set; }

        /// <summary>
        /// FaxMemoryInformationMIB mib object.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public FaxMemoryInformationMIBSerializableObject FaxMemoryInformationMIB { get; set; }

        /// <summary>
        /// Communication timeout.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public System.TimeSpan CommunicationTimeout { get; set; }
    }
}
