/*
 * A lightweight device handle that needs only a client factory and an IP address and does no
 * device discovery. It offers a firmware query, a diagnosis query over a PJL connection, and
 * setting of the device clock. Each call builds its command or connection afresh from the shared
 * factory and address. Only the diagnosis command is kept for the object's lifetime, either
 * injected or a default instance. NetworkDeviceCreater.CreateSimpleDeviceAsync constructs it with
 * the default command.
 */
using Norvirex.AppDevKit.Query2.BrCoverage;
using Norvirex.AppDevKit.Query2.BrInfo;
using Norvirex.AppDevKit.Query2.BrInfo.IF;
using Norvirex.AppDevKit.Query2.BrMem;
using Norvirex.AppDevKit.Query2.BrPort;
using Norvirex.AppDevKit.Query2.Communication.Common.Argument.Snmp;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Common.Response.Snmp;
using Norvirex.AppDevKit.Query2.Communication.Command.CapCommand;
using Norvirex.AppDevKit.Query2.Communication.Command.Common;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.CoverageInfoMIB.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.DeviceMibUtility;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.ErrorHistory.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FirmVersionMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.MachineInfo.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.MaintenanceInfoMIB.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.ScanCountMIB.Other;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.StatusInformationMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.SyncDeviceDateTimeMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.DiagnosisPJL;
using Norvirex.AppDevKit.Query2.Communication.Command.SpecMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.XMLCommand.PageMemInformation;
using Norvirex.AppDevKit.Query2.Communication.Drive.TcpDriver.Connect;
using Norvirex.AppDevKit.Query2.Communication.Mib;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Communication.Network.PJL.CommunicationByPJL;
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
using Norvirex.AppDevKit.Query2.LibraryInterface.CAP.IF;
using Norvirex.AppDevKit.Query2.LibraryInterface.ETC.Diagnosis;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Norvirex.AppDevKit.Query2.Device.Network
{
    /// <summary>
    /// Network device
    /// </summary>
    public class SimpleNetworkDevice : ISimpleDevice, IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">For <see cref="Network.IBrNetworkClientFactory"/></param>
        /// <param name="ipAddress"><see cref="IBrIPAddress"/></param>
        /// <param name="diagnosisPJLCommand"><see cref="IDiagnosisPJLCommand"/></param>
        public SimpleNetworkDevice(
            IBrNetworkClientFactory factory,
            IBrIPAddress ipAddress,
            IDiagnosisPJLCommand diagnosisPJLCommand=null) 
        {
            // The factory and address are kept as given, with no null checks, and are used by
            // every query.
            _Factory = factory;
            IPAddress = ipAddress;
            // When no command is injected, a DiagnosisPJLCommand built with two null arguments is
            // used. Every instance therefore holds a diagnosis command, and
            // QueryDiagnosisInformation needs no null check.
            DiagnosisPJLCommand = diagnosisPJLCommand ?? new DiagnosisPJLCommand(null, null);
        }

        /// <summary>
        /// Dispose all management resources.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Query firmware information.
        /// </summary>
        /// <remarks>Support MIB only</remarks>
        /// <param name="token"><see cref="CancellationToken"/></param>
        /// <returns>Task&lt;Firmware information.&gt;</returns>
        public Task<FirmwareInformation> QueryFirmwareInformation(CancellationToken? token = null)
        {
            // This is the same firmware query as NetworkDevice.QueryFirmwareInformation, with a
            // new command built on each call.
            return new FirmVersionMibCommand().QueryAsync(_Factory, IPAddress, token);
        }
        /// <summary>
        /// Get IP address.
        /// </summary>
        /// <returns><see cref="IBrIPAddress"/></returns>
        public IBrIPAddress IPAddress { get; }

        /// <summary>
        /// For network client factory.
        /// </summary>
        private IBrNetworkClientFactory _Factory { get; }

        /// <summary>
        /// For DiagnosisPJLCommand.
        /// </summary>
        private IDiagnosisPJLCommand DiagnosisPJLCommand { get; }

        /// <summary>
        /// Query diagnosis information.
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/></param>
        /// <returns><see cref="DiagnosisData"/></returns>
        public async Task<DiagnosisData> QueryDiagnosisInformation(CancellationToken? token = null)
        {
            // The connection is disposed when the query task completes.
            using (NetworkCommunicationByPJL networkCommunication = new NetworkCommunicationByPJL(_Factory, IPAddress))
            {
                // A new PJL communication object is created for each diagnosis query. Awaiting
                // inside the using block keeps it alive until the query ends, whereas returning
                // the task without await would dispose it while the query is still running. This
                // await has no ConfigureAwait(false), so the method resumes on the caller's
                // synchronization context when one exists.
                return await DiagnosisPJLCommand.QueryAsync(networkCommunication, token);
            }
        }

        /// <summary>
        /// Set device current time.
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/></param>
        /// <returns><see cref="bool"/></returns>
        public Task<bool> SetCurrentTime(CancellationToken? token = null)
        {
            // Unlike the sync in NetworkDeviceCreater.CreateAsync, nothing here catches
            // exceptions, so failures reach the caller through the returned task. The bool result
            // is passed on unchanged.
            SyncDeviceDateTimeMibCommand syncDevieDate = new SyncDeviceDateTimeMibCommand();
            return syncDevieDate.SyncDateAsync(_Factory, IPAddress, token);
        }
    }
}
