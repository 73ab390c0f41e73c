namespace Norvirex.AppDevKit.Query2.Device.DeviceInfo
{
    using Norvirex.AppDevKit.Common;
    using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;
    using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Device information.
    /// </summary>
    [DataContract]
    public class DeviceInformation : SerializableObject
    {
        /// <summary>
        /// Device type.
        /// </summary>
        ///<remarks>Printer's category. It is not device's acual type.</remarks>
        [DataMember]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Supply information list.
        /// </summary>
        [DataMember]
        public List<SuppliesBaseInformation> SupplyBaseInformationList { get; set; }

        /// <summary>
        /// Is enable to display life page.
        /// </summary>
        [DataMember]
        public bool IsEnableDisplayLifePageCount { get; set; }

        /// <summary>
        /// Supply method.
        /// </summary>
        [DataMember]
        public SuppliesMethodType SuppliesMethod { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceType"><see cref="DeviceType"/></param>
        /// <param name="supplyBaseInformationList"><see cref="SuppliesBaseInformation"/></param>
        /// <param name="isEnableDisplayLifePageCount">If suppliies method is Rendatix original method, it is False.</param>
        /// <param name="suppliesMethodType"><see cref="SuppliesMethodType"/></param>
        private DeviceInformation(
            DeviceType deviceType,
            List<SuppliesBaseInformation> supplyBaseInformationList,
            bool isEnableDisplayLifePageCount,
            SuppliesMethodType suppliesMethodType)
        {
            DeviceType = deviceType;
            // A null supply list is replaced with an empty one, so SupplyBaseInformationList is
            // never null after construction. A deserializer that bypasses constructors may still
            // leave it null.
            SupplyBaseInformationList = supplyBaseInformationList ?? new List<SuppliesBaseInformation>();
            IsEnableDisplayLifePageCount = isEnableDisplayLifePageCount;
            SuppliesMethod = suppliesMethodType;
        }

        /// <summary>
        /// Create scanner device information.
        /// </summary>
        /// <returns><see cref="DeviceInformation"/></returns>
        public static DeviceInformation CreateScannerDeviceInformation()
        {
            // Scanners have no supplies, so the life page count display is off and the supplies
            // method is Unknown.
            return new DeviceInformation(DeviceType.Scanner, new List<SuppliesBaseInformation>(), false, SuppliesMethodType.Unknown);
        }

        /// <summary>
        /// Create printer device information.
        /// </summary>
        /// <param name="deviceType"><see cref="DeviceType"/></param>
        /// <param name="supplyBaseInformationList"><see cref="SuppliesBaseInformation"/></param>
        /// <param name="isEnableDisplayLifePageCount">If suppliies method is Rendatix original method, it is False.</param>
        /// <param name="suppliesMethodType"><see cref="SuppliesMethodType"/></param>
        /// <returns><see cref="DeviceInformation"/></returns>
        public static DeviceInformation CreatePrinterDeviceInformation(
            DeviceType deviceType, List<SuppliesBaseInformation> supplyBaseInformationList, bool isEnableDisplayLifePageCount, SuppliesMethodType suppliesMethodType)
        {
            return new DeviceInformation(deviceType, supplyBaseInformationList, isEnableDisplayLifePageCount, suppliesMethodType);
        }

        /// <summary>
        /// Create deviceinformation device type only.
        /// </summary>
        /// <param name="deviceInfo"><see cref="DeviceInfo"/></param>
        /// <returns></returns>
        public static DeviceInformation CreateDeviceTypeOnlyDeviceInformation(DeviceInfo deviceInfo)
        {
            // Mapping device type.
            DeviceType deviceType;
            // Categories with no direct match fall to Unknown, including any category added later.
            // MultiFunctionCentre is never produced by this mapping.
            switch (deviceInfo.Category)
            {
                case DeviceCategory.MonochromePrinter:
                    deviceType = DeviceType.MonochromePrinter;
                    break;
                case DeviceCategory.ColorPrinter:
                    deviceType = DeviceType.ColorPrinter;
                    break;
                case DeviceCategory.DocumentScanner:
                    deviceType = DeviceType.Scanner;
                    break;
                case DeviceCategory.Unclassified:
                default:
                    deviceType = DeviceType.Unknown;
                    break;
            }


            // Only the type is known here. Supplies are empty and the life page count display is
            // off.
            return new DeviceInformation(deviceType, new List<SuppliesBaseInformation>(), isEnableDisplayLifePageCount:false, SuppliesMethodType.Unknown);
        }
    }


}
