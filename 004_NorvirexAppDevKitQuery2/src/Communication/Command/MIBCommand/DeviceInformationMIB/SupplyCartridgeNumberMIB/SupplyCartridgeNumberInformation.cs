/*
 * Pairs a supply's detailed color type with its cartridge model number, as one entry in the list
 * that SupplyCartridgeNumberMibCommand returns.
 */
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.DeviceInformationMIB.SupplyCartridgeNumberMIB
{
    /// <summary>
    /// SupplyCartridgeNumberMibCommandの戻り値。
    /// </summary>
    public class SupplyCartridgeNumberInformation
    {
        /// <summary>
        /// Color情報
        /// </summary>
        public SuppliesDetailedType DetailedType { get; }

        /// <summary>
        /// 型番
        /// </summary>
        public string SupplyCartridgeNumber { get; }

        /// <summary>
        /// Both values are stored as given, and the get-only properties keep an instance unchanged
        /// after construction.
        /// </summary>
        public SupplyCartridgeNumberInformation(SuppliesDetailedType detailedType, string supplyCartridgeNumber)
        {
            this.DetailedType = detailedType;
            this.SupplyCartridgeNumber = supplyCartridgeNumber;
        }
    }
}
