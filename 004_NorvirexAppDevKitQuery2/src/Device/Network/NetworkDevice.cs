/*
 * Wraps one networked device, reached through a client factory and an IP address, and answers
 * status, firmware, scan count, fax memory, secure function lock, localization country and
 * subscription queries through MIB commands. Three of these commands (status, scan count and fax
 * memory) are injected when the object is built and kept for its whole lifetime. The other queries
 * build a fresh command on each call. Every query passes the shared factory and IP address to its
 * command and returns that command's task. QueryCapabilities decides which queries to advertise by
 * testing the injected scan count and fax memory commands against INotSupportedCommand. The
 * getters for the injected commands let NetworkDeviceCreater serialize the device and rebuild it
 * later.
 */
using Norvirex.AppDevKit.Query2.BrMem;
using Norvirex.AppDevKit.Query2.BrPort;
using Norvirex.AppDevKit.Query2.Communication.Common.Argument.Snmp;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Common.Response.Snmp;
using Norvirex.AppDevKit.Query2.Communication.Command.Common;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.DeviceMibUtility;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.ErrorHistory.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FirmVersionMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.MachineInfo.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.MaintenanceInfoMIB.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.ScanCountMIB.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.SpecMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.XMLCommand.PageMemInformation;
using Norvirex.AppDevKit.Query2.Communication.Drive.TcpDriver.Connect;
using Norvirex.AppDevKit.Query2.Communication.Mib;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.MIB.BrOIDs;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo;
using Norvirex.AppDevKit.Query2.Device.ErrorHistory;
using Norvirex.AppDevKit.Query2.Device.FaxMemoryInformationInfo;
using Norvirex.AppDevKit.Query2.Device.MachineInfo;
using Norvirex.AppDevKit.Query2.Device.MediaTypeInfo;
using Norvirex.AppDevKit.Query2.Device.MlaudInfo;
using Norvirex.AppDevKit.Query2.Device.MtMeasurementValueInfo;
using Norvirex.AppDevKit.Query2.Device.PaperTypeInfo;
using Norvirex.AppDevKit.Query2.Device.PageCountInfo;
using Norvirex.AppDevKit.Query2.Device.PageMemInfo;
using Norvirex.AppDevKit.Query2.Device.SecureFunctionLockInfo;
using Norvirex.AppDevKit.Query2.Device.SpecMIBInfo;
using Norvirex.AppDevKit.Query2.Device.StatusInfo;
using Norvirex.AppDevKit.Query2.Device.Supply;
using Norvirex.AppDevKit.Query2.LibraryInterface;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Norvirex.AppDevKit.Query2.Device.Network
{
    using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.Utility;

    /// <summary>
    /// Network device
    /// </summary>
    public class NetworkDevice : IDevice, IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">For <see cref="Network.IBrNetworkClientFactory"/></param>
        /// <param name="ipAddress"><see cref="IBrIPAddress"/></param>
        /// <param name="deviceInfo"><see cref="DeviceInformation"/></param>
        /// <param name="statusInformationMibCommand"><see cref="Query2.Communication.Command.MIBCommand.StatusInformationMIB.IStatusInformationMibCommand"/></param>
        /// <param name="scanCountMibCommand">Scancount MibCommand</param>
        /// <param name="faxMemoryInfoMibCommand">Faxmemory MibCommand</param>
        public NetworkDevice(
            IBrNetworkClientFactory factory,
            IBrIPAddress ipAddress,
            DeviceInformation deviceInfo,
            Query2.Communication.Command.MIBCommand.StatusInformationMIB.IStatusInformationMibCommand statusInformationMibCommand,
            Communication.Command.MIBCommand.ScanCountMIB.IScanCountMibCommand scanCountMibCommand,
            Communication.Command.MIBCommand.FaxMemoryInformationMIB.Other.IFaxMemoryInformationMibCommand faxMemoryInfoMibCommand) 
        {
            // The arguments are stored as given, with no null checks.
            // NetworkDeviceCreater.CreateAsync passes commands it obtained from its creators, and
            // NetworkDeviceCreater.Create passes commands rebuilt from a serializable object.
            _Factory = factory;
            IPAddress = ipAddress;
            // QueryStatus reads DeviceInformation.DeviceType to pick the localized status message,
            // so the device type stored here decides that message text.
            DeviceInformation = deviceInfo;
            _StatusInformationMibCommand = statusInformationMibCommand;
            _ScanCountMibCommand = scanCountMibCommand;
            _FaxMemoryInformationMibCommand = faxMemoryInfoMibCommand;
        }

        /// <summary>
        /// Get status inforamtion mib command.
        /// </summary>
        /// <returns>StatusInformationMIB.IStatusInformationMibCommand</returns>
        public Query2.Communication.Command.MIBCommand.StatusInformationMIB.IStatusInformationMibCommand GetStatusInformationMibCommand()
        {
            // This getter and the two below hand the injected command objects to
            // NetworkDeviceCreater.CreateSerializableObject, which converts each one into its
            // serializable form.
            return _StatusInformationMibCommand;
        }

        /// <summary>
        /// Get ScanCount mib command
        /// </summary>
        /// <returns>Communication.Command.MIBCommand.ScanCountMIB.IScanCountMibCommand</returns>
        public Communication.Command.MIBCommand.ScanCountMIB.IScanCountMibCommand GetScanCountMibCommand()
        {
            return _ScanCountMibCommand;
        }

        /// <summary>
        /// Get FaxMemoryInformation mib command.
        /// </summary>
        /// <returns>FaxMemoryInformationMIB.Other.IFaxMemoryInformationMibCommand</returns>
        public Communication.Command.MIBCommand.FaxMemoryInformationMIB.Other.IFaxMemoryInformationMibCommand GetFaxMemoryInformationMibCommand()
        {
            return _FaxMemoryInformationMibCommand;
        }

        /// <summary>
        /// Get IP address.
        /// </summary>
        /// <returns><see cref="IBrIPAddress"/></returns>
        public IBrIPAddress IPAddress { get; }

        /// <summary>
        /// Get device inforamtion.
        /// </summary>
        /// <returns><see cref="Device.DeviceInfo.DeviceInformation"/></returns>
        public DeviceInformation DeviceInformation { get; }

        /// <summary>
        /// Query status informaiton.
        /// </summary>
        /// <remarks>Support MIB only</remarks>
        /// <param name="token"><see cref="CancellationToken"/></param>
        /// <returns>Task&lt;<see cref="StatusInformation"/>&gt;</returns>
        public Task<StatusInformation> QueryStatus(CancellationToken? token = null)
        {
            // The MIB query task is chained through UpdateStatusInformationMessageByDeviceType,
            // which uses ContinueWith. When the UI culture is sr, th or vi, it rebuilds the
            // StatusInformation with the message for this device type. For any other culture the
            // queried object is returned unchanged. Because the continuation reads t.Result, a
            // faulted or cancelled query makes the returned task fault with an AggregateException
            // rather than end as cancelled.
            return _StatusInformationMibCommand.QueryAsync(_Factory, IPAddress, token).UpdateStatusInformationMessageByDeviceType(DeviceInformation.DeviceType);
        }

        /// <summary>
        /// Query firmware information.
        /// </summary>
        /// <remarks>Support MIB only</remarks>
        /// <param name="token"><see cref="CancellationToken"/></param>
        /// <returns>Task&lt;Firmware information.&gt;</returns>
        public Task<FirmwareInformation> QueryFirmwareInformation(CancellationToken? token = null)
        {
            // A new FirmVersionMibCommand is built on every call, so concurrent calls never share
            // a command instance.
            return new FirmVersionMibCommand().QueryAsync(_Factory, IPAddress, token);
        }

        /// <summary>
        /// Query scancount information.
        /// </summary>
        /// <remarks>Support MIB only</remarks>
        /// <param name="token"><see cref="CancellationToken"/></param>
        /// <returns>Task&lt;ScanCountInfo&gt;</returns>
        public Task<List<ScanCountInfo.ScanCountInformation>> QueryScanCount(CancellationToken? token = null)
        {
            // Whatever command was injected answers here. QueryCapabilities leaves out
            // GetScanCount when that command is an INotSupportedCommand, but this method does not
            // check that itself.
            return _ScanCountMibCommand.QueryAsync(_Factory, IPAddress, token);
        }

        /// <summary>
        /// Query FaxMemoryInformation.
        /// </summary>
        /// <remarks>Support MIB only</remarks>
        /// <param name="token"><see cref="CancellationToken"/></param>
        /// <returns>Task&lt;FaxMemoryInformation&gt;</returns>
        public Task<Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB.FaxMemoryInformation> QueryFaxMemoryInformation(CancellationToken? token = null)
        {
            // The same rule applies as for the scan count query: the capability check lives only
            // in QueryCapabilities, and this call always goes to the injected command.
            return _FaxMemoryInformationMibCommand.QueryAsync(_Factory, IPAddress, token);
        }

        /// <summary>
        /// Query secure function lock information.
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/></param>
        /// <returns>Task&lt;SecureFucntionLockInformation&gt;</returns>
        public Task<Communication.Command.MIBCommand.SecureFunctionLockMIB.SecureFucntionLockInformation> QuerySecureFunctionLockInformation(CancellationToken? token = null)
        {
            // The command is built per call, like the firmware query. GetSecureFunctionLockInfo is
            // always listed in QueryCapabilities, so no capability test guards this query.
            return new Communication.Command.MIBCommand.SecureFunctionLockMIB.SecureFucntionLockMibCommand().QueryAsync(_Factory, IPAddress, token);
        }

        #region Analog signal2
        /// <summary>
        /// Query device's localization.
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/></param>
        /// <returns></returns>
        public Task<string> QueryLocalizationCountry(CancellationToken? token = null)
        {
            // The query goes through the nested LocalizationCountryMibComamnd, which sends one MIB
            // request and returns the reported string directly.
            return new LocalizationCountryMibComamnd().QueryAsync(_Factory, IPAddress, token);
        }

        /// <summary>
        /// Query subscription information.
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/></param>
        /// <returns></returns>
        public Task<SubscInformation> QuerySubscInfo(CancellationToken? token = null)
        {
            // No QueryParam for subscription information appears in QueryCapabilities, so this
            // query is reachable only by calling it directly.
            return new SubscInformationMibComamnd().QueryAsync(_Factory, IPAddress, token);
        }
        #endregion

        /// <summary>
        /// Query acceptable command.
        /// </summary>
        public IEnumerable<Query2.LibraryInterface.QueryParam> QueryCapabilities
        {
            get {
                // A new list is built on every read, so a caller can change the result without
                // affecting later reads. These four entries are listed whatever the injected
                // commands are.
                List<Query2.LibraryInterface.QueryParam> retParams = new List<Query2.LibraryInterface.QueryParam>()
                {
                    Query2.LibraryInterface.QueryParam.GetStatus,
                    Query2.LibraryInterface.QueryParam.GetFirmwareInfo,
                    Query2.LibraryInterface.QueryParam.GetSecureFunctionLockInfo,
                    Query2.LibraryInterface.QueryParam.GetLocalizationCountry,
                };

                // GetScanCount is advertised only when the injected command does not implement
                // INotSupportedCommand. For example, with both optional commands not supported the
                // list has four entries. With both supported it has six, ending GetScanCount,
                // GetFaxMemoryInfo.
                if (!(_ScanCountMibCommand is INotSupportedCommand))
                {
                    retParams.Add(Query2.LibraryInterface.QueryParam.GetScanCount);
                }


                // The fax memory check is made independently of the scan count result, so either
                // optional entry can appear without the other.
                if (!(_FaxMemoryInformationMibCommand is INotSupportedCommand))
                {
                    retParams.Add(Query2.LibraryInterface.QueryParam.GetFaxMemoryInfo);
                }

                return retParams;
            }
        }



        /// <summary>
        /// Communication timeout.
        /// </summary>
        public TimeSpan CommunicationTimeout
        {
            get {
                // The timeout is read from the factory on every access instead of being stored, so
                // it always reflects the factory's current value. CreateSerializableObject saves
                // whatever this returns.
                return _Factory.ConnectionTimeout;
            }
        }

        /// <summary>
        /// For network client factory.
        /// </summary>
        private IBrNetworkClientFactory _Factory { get; }

        /// <summary>
        /// For StatusInformationMibCommand.
        /// </summary>
        private Query2.Communication.Command.MIBCommand.StatusInformationMIB.IStatusInformationMibCommand _StatusInformationMibCommand { get; }


        /// <summary>
        /// For ScanCount mib command.
        /// </summary>
        private Communication.Command.MIBCommand.ScanCountMIB.IScanCountMibCommand _ScanCountMibCommand { get; }

        /// <summary>
        /// For FaxMemoryInformation mib command.
        /// </summary>
        private Communication.Command.MIBCommand.FaxMemoryInformationMIB.Other.IFaxMemoryInformationMibCommand _FaxMemoryInformationMibCommand { get; }


        #region IDisposable Support
        /// <summary>
        /// None of the query methods read this flag, so queries keep working after Dispose.
        /// </summary>
        private bool disposedValue = false; // これは、重複する呼び出しを検出するために用います

        /// <summary>
        /// Dispose management resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated call finds the flag already set and does nothing. The disposing argument
            // is not consulted, and no field is released or cleared.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose all management resources.
        /// </summary>
        public void Dispose()
        {
            // The call goes through the virtual overload with true, so a subclass that overrides
            // Dispose(bool) can release its own resources there.
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// For localization country acquisition.
        /// </summary>
        public class LocalizationCountryMibComamnd
        {
            /// <summary>
            /// Query localization country.
            /// </summary>
            /// <param name="factory">Factory for <see cref="IBrNetworkClientFactory"/></param>
            /// <param name="ipAddress">IP address for <see cref="IBrIPAddress"/></param>
            /// <param name="token">For cancellationToken<see cref="CancellationToken"/></param>
            /// <returns>Task<string/></returns>
            public async Task<string> QueryAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null)
            {
                // A fresh SingleMibCommand is created per call and holds nothing between calls.
                var mibCommand = new SingleMibCommand();
                // The result of the single request for the localization country OID is returned as
                // is. ConfigureAwait(false) keeps the continuation off the caller's
                // synchronization context.
                return await mibCommand.SendAsync(factory, ipAddress, new OID_PrtLocalizationCountry(), token).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// For subscription information acquisition.
        /// </summary>
        public class SubscInformationMibComamnd
        {
            /// <summary>
            /// Query Subscription information.
            /// </summary>
            /// <param name="factory">Factory for <see cref="IBrNetworkClientFactory"/></param>
            /// <param name="ipAddress">IP address for <see cref="IBrIPAddress"/></param>
            /// <param name="token">For cancellationToken<see cref="CancellationToken"/></param>
            /// <returns>Task<SubscInformation/></returns>
            public async Task<SubscInformation> QueryAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null)
            {
                var mibCommand = new SingleMibCommand();
                // A single request is made for the subscription capability OID, following the same
                // pattern as the localization country query.
                var mibResult = await mibCommand.SendAsync(factory, ipAddress, new OID_BrInfoSubscCapability(), token).ConfigureAwait(false);

                // The raw MIB result is passed to the SubscInformation constructor unchanged, and
                // no checks are made on it here.
                return new SubscInformation(mibResult);
            }
        }
    }
}
