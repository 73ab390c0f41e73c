/*
 * Finds one device through a COM object served by a local Windows service and answers queries
 * about it by calling that object. The constructor first requires the service to be running, then
 * creates the COM object by CLSID and walks its device list. It keeps the first entry whose serial
 * number matches and whose port type suits the connection interface; for USB the model name must
 * match as well. Every query method then passes the stored device id to one COM call on a
 * thread-pool task and converts or returns the result. Most queries swallow exceptions and return
 * an empty string or zero, QueryPrintingMode maps COM errors to fixed modes, and the firmware,
 * status and subscription queries let errors fault their task. Dispose drops the COM reference and
 * forces a collection.
 */
using Norvirex.AppDevKit.Query2.Device.DeviceInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.PrintingMode;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo;
using Norvirex.AppDevKit.Query2.Device.ScanCountInfo;
using Norvirex.AppDevKit.Query2.Device.StatusInfo;
using Norvirex.AppDevKit.Query2.LibraryInterface;
using Norvirex.Common.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Rendatix.AppDevKit.Query2.Communication.BrYNSvc;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.SecureFunctionLockMIB;

namespace Norvirex.AppDevKit.Query2.Device
{
    /// <summary>
    /// Holds a single matched device id for its lifetime; a new instance is needed to query a
    /// different device.
    /// </summary>
    internal class BrYNSvcDevice : IDevice
    {
        /// <summary>
        /// Name of the Windows service that the constructor requires to be in the Running state on
        /// the local machine.
        /// </summary>
        private readonly string _serviceName = "BrYNSvc";
        /// <summary>
        /// The only handle to the COM object; it is not readonly because Dispose sets it to null.
        /// After that, the methods that catch Exception return their default values, while the
        /// others fault their task with a NullReferenceException.
        /// </summary>
        private BrYNSvcLib.BrDeviceInfo _brDeviceInfo;
        /// <summary>
        /// Set only on a successful match in the constructor and passed as the first argument to
        /// every COM call, so all queries target that one device.
        /// </summary>
        private readonly uint ulDeviceId;
        /// <summary>
        /// The matched entry's basic data, kept because QueryStatus needs it to build a
        /// StatusInformation.
        /// </summary>
        private readonly DeviceBasicInfo deviceBasicInfo;

        /// <summary>
        /// Either finishes with a matched device or throws: it throws when the service is not
        /// running, and again when no enumerated entry passes the serial, port type and model
        /// checks.
        /// </summary>
        public BrYNSvcDevice(Common.DeviceInfo deviceInfo)
        {
            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.Debug, RENTANIXLogger.LogEvent.Create, "In ByYNDevice - " + deviceInfo.ModelName);
            // The controller is disposed as soon as the status check ends; "." selects the local
            // machine. If the service is not installed, reading Status throws instead of reaching
            // the check.
            using (var bryncSvc = new ServiceController(_serviceName, "."))
            {
                if (bryncSvc.Status != ServiceControllerStatus.Running)
                {
                    RENTANIXLogger.Write(RENTANIXLogger.LogLevel.Error, RENTANIXLogger.LogEvent.Create, $"{_serviceName} is {bryncSvc.Status} for {deviceInfo.ModelName}", bryncSvc);
                    throw new Exception("No " + _serviceName + " is running for " + deviceInfo.ModelName);
                }
            }

            // Activates the COM class registered under this CLSID; the cast throws if the created
            // object does not implement the expected interface.
            _brDeviceInfo = (BrYNSvcLib.BrDeviceInfo) Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("F2189AE3-E432-427F-93B6-38D1C6F5E8D4")));
            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.Debug, RENTANIXLogger.LogEvent.Create, "In ByYNDevice - BrYnSvc is there " + deviceInfo.ModelName, deviceInfo);
            // Built only from the caller's DeviceInfo, so the device type does not depend on
            // anything the service reports.
            DeviceInformation = Norvirex.AppDevKit.Query2.Device.DeviceInfo.DeviceInformation.CreateDeviceTypeOnlyDeviceInformation(deviceInfo);

            // A count of zero skips the loop and leads straight to the throw at the end.
            _brDeviceInfo.GetDeviceCount(out var ulCount);
            for (uint i = 0; i < ulCount; i++)
            {
                // Positions 0 to ulCount-1 are mapped to device ids, and the id, not the position,
                // is what later calls take.
                _brDeviceInfo.GetDeviceId(i, out var ulDevID);

                _brDeviceInfo.GetDeviceBasicInfo(ulDevID, out var rrDevBasicInfo);
                var brDeviceInfo = new Rendatix.AppDevKit.Query2.Communication.BrYNSvc.DeviceBasicInfo(rrDevBasicInfo);
                RENTANIXLogger.Write(RENTANIXLogger.LogLevel.Debug, RENTANIXLogger.LogEvent.Info, $"In BrYNDevice - Get Device Info [{i}] - Device ID : {ulDevID} ", deviceInfo, brDeviceInfo, i, ulDevID, rrDevBasicInfo);

                // An exact, case-sensitive string comparison; any difference, including
                // whitespace, skips the entry.
                if (brDeviceInfo.SerialNO != deviceInfo.SerialNumber)
                {
                    RENTANIXLogger.Write(RENTANIXLogger.LogLevel.Debug, RENTANIXLogger.LogEvent.Info,
                        "In BrYNDevice - Serial No is not matched " + brDeviceInfo.SerialNO + " != " +
                        deviceInfo.SerialNumber + " for " + deviceInfo.ModelName, deviceInfo, brDeviceInfo);
                    continue;
                }

                // Only IPv4Network and USB can produce a match; with any other interface every
                // entry reaches the default case, and the constructor throws.
                switch (deviceInfo.ConnectionInfo.Interface)
                {
                    case Common.ConnectionType.IPv4Network:
                        // A network connection accepts only port type 3; the model name is not
                        // compared on this path.
                        if (brDeviceInfo.PrinterPortType != 3)
                        {
                            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.Debug, RENTANIXLogger.LogEvent.Info, $"In BrYNDevice - - Serial No is not matched for Net {brDeviceInfo.PrinterPortType} != 3 for {deviceInfo.ModelName}", deviceInfo, brDeviceInfo);
                            continue;
                        }
                        break;
                    case Common.ConnectionType.USB:
                        // A USB connection accepts only port type 2, and the model name is checked
                        // afterwards.
                        if (brDeviceInfo.PrinterPortType != 2)
                        {
                            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.Debug, RENTANIXLogger.LogEvent.Info, $"In BrYNDevice - Port Info is not matched for USB {brDeviceInfo.PrinterPortType} != 2 for {deviceInfo.ModelName}", deviceInfo, brDeviceInfo);
                            continue;
                        }
                        // An extra check for USB only: the entry must match on serial number, port
                        // type and model name.
                        if (brDeviceInfo.ModelName != deviceInfo.ModelName)
                        {
                            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.Debug, RENTANIXLogger.LogEvent.Info,
                                "In BrYNDevice - ModelName is not matched " + brDeviceInfo.ModelName + " != " +
                                deviceInfo.ModelName + " for " + deviceInfo.ModelName, deviceInfo, brDeviceInfo);
                            continue;
                        }
                        break;
                    default:
                        continue;
                }

                RENTANIXLogger.Write(RENTANIXLogger.LogLevel.Debug, RENTANIXLogger.LogEvent.Info,
                    "In BrYNDevice - Device is found " + brDeviceInfo.ModelName + " == " + deviceInfo.ModelName,
                    deviceInfo, brDeviceInfo, ulDevID);
                // The first entry that passes wins and later entries are not read. Example: with
                // three entries, index 0 has a different serial, index 1 has the right serial but
                // port type 2 on a network connection, and index 2 passes, so the id from index 2
                // is stored.
                this.deviceBasicInfo = brDeviceInfo;
                this.ulDeviceId = ulDevID;
                return;
            }
            // Reached only when every entry was skipped, or when there were none.
            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.Debug, RENTANIXLogger.LogEvent.Error, $"In BrYNDevice - {deviceInfo.ModelName}");
            throw new Exception("No devInfo from BrYNSvc for " + deviceInfo.ModelName);
        }


        /// <summary>
        /// Returns a new list on each read and names just three queries, although the class also
        /// implements the other query methods.
        /// </summary>
        public IEnumerable<QueryParam> QueryCapabilities
        {
            get
            {
                return new List<QueryParam>
                {
                    QueryParam.GetStatus,
                    QueryParam.GetFirmwareInfo,
                    QueryParam.GetTotalPageCount
                };
            }
        }


        public DeviceInformation DeviceInformation { get; }


        /// <summary>
        /// The reference is dropped before the forced collection, and the wait for pending
        /// finalizers lets the runtime callable wrapper release its COM reference before Dispose
        /// returns, provided nothing else still holds it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            _brDeviceInfo = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }


        /// <summary>
        /// Any COM or conversion error faults the returned task rather than yielding a default
        /// value.
        /// </summary>
        public Task<FirmwareInformation> QueryFirmwareInformation(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                _brDeviceInfo.GetFirmInfo(ulDeviceId, out var rrFirmInfo);
                var brFimrInfo = new Rendatix.AppDevKit.Query2.Communication.BrYNSvc.FirmInfo(rrFirmInfo);

                return brFimrInfo.CreateFirmwareInformation();
            });
        }


        public Task<StatusInformation> QueryStatus(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                // Reads the extended status for the matched id; errors here fault the task.
                _brDeviceInfo.GetAllStatusEx(ulDeviceId, out var rrStatusInfEx);
                var statusExData = new Rendatix.AppDevKit.Query2.Communication.BrYNSvc.AllStatusExData(rrStatusInfEx);

                // Combines the live status with the basic info captured in the constructor, then
                // adjusts its message for the device type.
                var statusInfo = statusExData.CreateStatusInformation(deviceBasicInfo);
                statusInfo = statusInfo.UpdateStatusInformationMessageByDeviceType(DeviceInformation.DeviceType);
                return statusInfo;
            });
        }


        public Task<SubscInformation> QuerySubscInfo(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                // Function data is turned into a SubscInformation; errors propagate into the task.
                _brDeviceInfo.GetFunction(ulDeviceId, out var subsInfo);
                var brSubscInfo = new Norvirex.AppDevKit.Query2.Communication.BrYNSvc.FunctionInfo(subsInfo);

                return brSubscInfo.CreateSubscInformation();
            });
        }


        /// <summary>
        /// When the COM call throws, the exception goes to Trace and the task completes with
        /// string.Empty, so an empty result can mean either no history or a failure.
        /// </summary>
        public Task<string> QueryErrorHistory(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                var _data = string.Empty;

                try
                { 
                    _brDeviceInfo.GetErrorHistory(ulDeviceId, out _data);
                }
                catch(Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        /// <summary>
        /// pIndex goes to the service unchanged; this code does no range check, and any error
        /// yields string.Empty.
        /// </summary>
        public Task<string> QueryErrorHistoryDescription(uint pIndex, System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                var _data = string.Empty;

                try
                {
                    _brDeviceInfo.GetErrorHistoryDescription(ulDeviceId, pIndex, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        /// <summary>
        /// Returns 0 when the call fails, so a failure cannot be told apart from a real count of
        /// zero.
        /// </summary>
        public Task<uint> QueryErrorHistoryPageCount(uint pIndex, System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                uint _data = 0;

                try
                {
                    _brDeviceInfo.GetErrorHistoryPageCount(ulDeviceId, pIndex, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        /// <summary>
        /// Follows the same pattern as the other string queries: a single COM call, with
        /// string.Empty on any exception.
        /// </summary>
        public Task<string> QueryMachineInfo(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                var _data = string.Empty;

                try
                {
                    _brDeviceInfo.GetMachineInfo(ulDeviceId, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        /// <summary>
        /// Returns the raw string from the service without parsing it; it is string.Empty on
        /// failure.
        /// </summary>
        public Task<string> QueryPageCountInfo(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                var _data = string.Empty;

                try
                {
                    _brDeviceInfo.GetPageCountInfo(ulDeviceId, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        public Task<string> QueryReplaceCountInfo(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                var _data = string.Empty;

                try
                {
                    _brDeviceInfo.GetReplaceCountInfo(ulDeviceId, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        /// <summary>
        /// Returns the service's string as is, or string.Empty if the call throws.
        /// </summary>
        public Task<string> QueryJamsCountInfo(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                var _data = string.Empty;

                try
                {
                    _brDeviceInfo.GetJamsCountInfo(ulDeviceId, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        public Task<string> QueryCoverageInfo(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                var _data = string.Empty;

                try
                {
                    _brDeviceInfo.GetCoverageInfo(ulDeviceId, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        public Task<string> QueryNextCareInfo(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                var _data = string.Empty;

                try
                {
                    _brDeviceInfo.GetNextCareInfo(ulDeviceId, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        /// <summary>
        /// Calls the service method spelled GetMaintenceInfo and returns string.Empty when it
        /// fails.
        /// </summary>
        public Task<string> QueryMaintenceInfo(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                var _data = string.Empty;

                try
                {
                    _brDeviceInfo.GetMaintenceInfo(ulDeviceId, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        /// <summary>
        /// pIndex goes to the service unchanged; any exception yields 0.
        /// </summary>
        public Task<uint> QueryPaperTypeCount(uint pIndex, System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                uint _data = 0;

                try
                {
                    _brDeviceInfo.GetPaperTypeCount(ulDeviceId, pIndex, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        public Task<uint> QueryMediaTypeCount(uint pIndex, System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                uint _data = 0;

                try
                {
                    _brDeviceInfo.GetMediaTypeCount(ulDeviceId, pIndex, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        /// <summary>
        /// Returns the value read for pIndex as a uint, or 0 on any exception.
        /// </summary>
        public Task<uint> QueryPageFuncType(uint pIndex, System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                uint _data = 0;

                try
                {
                    _brDeviceInfo.GetPageFuncType(ulDeviceId, pIndex, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        public Task<uint> QueryPageFuncCount(uint pIndex, System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                uint _data = 0;

                try
                {
                    _brDeviceInfo.GetPageFuncCount(ulDeviceId, pIndex, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }

        /// <summary>
        /// Reads the scan count at pIndex through GetScanCount; a failure returns 0.
        /// </summary>
        public Task<uint> QuerySpecifiedScanCount(uint pIndex, System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                uint _data = 0;

                try
                {
                    _brDeviceInfo.GetScanCount(ulDeviceId, pIndex, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }


        /// <summary>
        /// Only a COMException is caught here, so other exception types fault the task.
        /// </summary>
        public Task<PrintingMode> QueryPrintingMode(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                try
                { 
                    _brDeviceInfo.GetPrintMode(ulDeviceId, out uint printMode);
                    // The raw uint is boxed before it is handed to the PrintMode converter, which
                    // takes an object.
                    return new Norvirex.AppDevKit.Query2.Communication.BrYNSvc.PrintMode((object)printMode).CreatePrintingMode();
                }
                catch (COMException e)
                {
                    // This one HRESULT yields PrintingMode(1); every other COMException yields
                    // PrintingMode(0), so callers receive a mode instead of an error.
                    if (e.ErrorCode == -536870906)
                    {
                        return new PrintingMode(1ul);
                    }
                    else
                    {
                        return new PrintingMode(0ul);
                    }
                }
            });
        }


        /// <summary>
        /// This is the one count query listed in QueryCapabilities; it returns 0 when the COM call
        /// throws.
        /// </summary>
        public Task<uint> QueryTotalPageCount(System.Threading.CancellationToken? token = null)
        {
            return Task.Run(() =>
            {
                uint _data = 0;

                try
                {
                    _brDeviceInfo.GetTotalPage(ulDeviceId, out _data);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }

                return _data;
            });
        }
    }
}
