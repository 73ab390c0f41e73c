/*
 * Turns a keyed data object into typed fields, one class for a device's basic settings and one for
 * its firmware details. Both classes hand the raw object to the KeyValues base and read each entry
 * once in their constructors, through the GetString, GetValue, GetBoolean and GetDynamic helpers.
 * DeviceBasicInfo keeps its values as public fields. FirmInfo keeps its values private and exposes
 * them only by building a FirmwareInformation.
 */
using System.Collections.Generic;

using Norvirex.AppDevKit.Query2.Communication.BrYNSvc;
using Norvirex.AppDevKit.Query2.ETC.Serialize;
using Norvirex.AppDevKit.Query2.Device;

namespace Rendatix.AppDevKit.Query2.Communication.BrYNSvc
{
    /// <summary>
    /// Each field is filled from the key spelled exactly like the field. The getter is chosen by
    /// field type: GetString for strings, GetValue for ulong and GetBoolean for bool. A new field
    /// needs both a matching key and the getter for its type; otherwise it keeps its default value.
    /// </summary>
    class DeviceBasicInfo : KeyValues
    {
        internal DeviceBasicInfo(object obj) : base(obj)
        {
            PrinterDriverName = GetString("PrinterDriverName");
            PrinterFriendlyName = GetString("PrinterFriendlyName");
            ModelName = GetString("ModelName");
            PrinterPortName = GetString("PrinterPortName");
            PrinterPortType = GetValue("PrinterPortType");
            Company = GetString("Company");
            EngineType = GetValue("EngineType");
            RemainingAmountColorNum = GetValue("RemainingAmountColorNum");
            DisplayRawRemainingAmountColor = GetBoolean("DisplayRawRemainingAmountColor");
            Series = GetString("Series");
            SCModelName = GetString("SCModelName");
            FirmUpdate = GetBoolean("FirmUpdate");
            AppliUpdate = GetBoolean("AppliUpdate");
            OnlyBlackPrinting = GetBoolean("OnlyBlackPrinting");
            WarningDialog = GetBoolean("WarningDialog");
            TroubleShooting = GetBoolean("TroubleShooting");
            WakeupModel = GetBoolean("WakeupModel");
            OfflineChecker = GetBoolean("OfflineChecker");
            InstalledModel = GetBoolean("InstalledModel");
            StatusIndicator = GetBoolean("StatusIndicator");
            AdditionalMessage = GetBoolean("AdditionalMessage");
            ProtocolVersion = GetValue("ProtocolVersion");
            BrMfInfoSectionName = GetString("BrMfInfoSectionName");
            ScannerName = GetString("ScannerName");
            SupplyNameList = GetString("SupplyNameList");
            TimeAdjustDirect = GetBoolean("TimeAdjustDirect");
            ManualExecutionForNetworkRepairTool = GetBoolean("ManualExecutionForNetworkRepairTool");
            SimpleCartridgeEnable = GetBoolean("SimpleCartridgeEnable");
            LifePageCountVisible = GetBoolean("LifePageCountVisible");
            PowerSaving = GetBoolean("PowerSaving");
            SupportPrintFinishNotice = GetBoolean("SupportPrintFinishNotice");
            SolutionStatusFlag = GetBoolean("SolutionStatusFlag");
            SerialNO = GetString("SerialNO");
        }

        /// <summary>
        /// The fields are public and writable, so code holding the object can change a value after
        /// the constructor has read it.
        /// </summary>
        public string PrinterDriverName;
        public string PrinterFriendlyName;
        public string PrinterPortName;
        public ulong PrinterPortType;
        public ulong EngineType;
        public ulong RemainingAmountColorNum;
        public bool DisplayRawRemainingAmountColor;
        public string Company;
        public string Series;
        public string ModelName;
        public string SCModelName;
        public bool FirmUpdate;
        public bool AppliUpdate;
        public bool OnlyBlackPrinting;
        public bool WarningDialog;
        public bool TroubleShooting;
        public bool WakeupModel;
        public bool OfflineChecker;
        public bool InstalledModel;
        public bool StatusIndicator;
        public bool AdditionalMessage;
        public ulong ProtocolVersion;
        public string BrMfInfoSectionName;
        public string ScannerName;
        public string SupplyNameList;
        public bool TimeAdjustDirect;
        public bool ManualExecutionForNetworkRepairTool;
        public bool SimpleCartridgeEnable;
        public bool LifePageCountVisible;
        public bool PowerSaving;
        public bool SupportPrintFinishNotice;
        public bool SolutionStatusFlag;
        public string SerialNO;
    }

    /// <summary>
    /// Reads the firmware identity and the list of per-component versions once, at construction.
    /// </summary>
    class FirmInfo : KeyValues
    {
        private readonly string ModelName;
        private readonly string Spec;
        private readonly string Serial;
        private readonly string ServiceTag;
        /// <summary>
        /// This initializer runs before the base constructor is called, so the list already exists
        /// when the constructor loop adds to it.
        /// </summary>
        private readonly List<Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo.FirmwareVersion> FirmVersions = new List<Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo.FirmwareVersion>();

        internal FirmInfo(object obj):base(obj)
        {
            // The key read here is "Model", while the field is named ModelName.
            ModelName = GetString("Model");
            Spec = GetString("Spec");
            Serial = GetString("Serial");
            ServiceTag = GetString("ServiceTag");


            // Each FirmArray item is indexed like a table: [0, 1] gives the component type and [1,
            // 1] gives its version. For example, a two-item array yields two FirmwareVersion
            // entries, in array order.
            var FArray = GetDynamic("FirmArray");
            for (int i = 0; i < FArray.Length; i++)
            {
                var FArrayItem = FArray[i];
                string type = FArrayItem[0, 1];
                string version = FArrayItem[1, 1];
                FirmVersions.Add(new Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo.FirmwareVersion(type, version));
            }
        }

        /// <summary>
        /// Creates a new FirmwareInformation on each call from the values the constructor stored,
        /// so it reflects the data object as it was at construction.
        /// </summary>
        internal Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo.FirmwareInformation CreateFirmwareInformation()
        {
            return new Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo.FirmwareInformation(ModelName, "", Serial, Spec, FirmVersions);
        }
    }
}
