/*
 * Plain holders for firmware query results. FirmwareInformation keeps the model name, CType,
 * serial number, spec and a list of per-firmware ID and version pairs, all fixed at construction.
 * The exception is DeviceType, which is settable and is not set by the constructor.
 */
using System;
using System.Collections.Generic;

namespace Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo
{
    public class FirmwareInformation
    {
        public string ModelName { get; }
        public string CType { get; }
        public string SerialNumber { get; }
        public string Spec { get; }
        public List<FirmwareVersion> FirmVersions { get; }
        public object DeviceType { get; set; }

        public FirmwareInformation(string modelName, string cType, string serialNumber,string spec, List<FirmwareVersion> firmVersions)
        {
            ModelName = modelName;
            CType = cType;
            SerialNumber = serialNumber;
            Spec = spec;
            // The caller's list is stored by reference, so later changes to it show here.
            FirmVersions = firmVersions;
        }
    }

    public class FirmwareVersion
    {
        public string FirmID { get; }
        public string Version { get; }

        public FirmwareVersion(string firmID, string firmVersion)
        {
            FirmID = firmID;
            Version = firmVersion;
        }
    }
}
