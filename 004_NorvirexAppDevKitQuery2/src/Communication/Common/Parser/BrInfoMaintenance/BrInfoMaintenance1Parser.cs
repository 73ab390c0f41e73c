/*
 * Builds supply status objects from maintenance block data, one for each entry of the caller's
 * order list, and drops entries that come out null. Ink/toner entries are read by the V2 layout
 * first and fall back to the V1 layout when V2 declines. Entries of any other type are read as a
 * remaining count against a maximum count. A SupplyIdHodler built from the entry's detailed type
 * supplies every block ID looked up. Lookups skip disabled blocks, except the life-page counts,
 * which are read whether or not their block is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance
{
    public class BrInfoMaintenance1Parser
    {
        /// <summary>
        /// If the buffer is malformed, the block list comes back empty. Ink/toner entries then
        /// still yield a status (0 percent, Unknown), while other entries yield null and are
        /// dropped.
        /// </summary>
        public static List<ISupplyStatus> Parse(List<SuppliesBaseInformation> orderList, bool isEnableDisplyaLifePageCount, byte[] rawData)
        {
            var dataList = BrInfoMaintenanceToBlockDataParser.Parse(rawData);
            return Parse(orderList, isEnableDisplyaLifePageCount, dataList);
        }

        public static List<ISupplyStatus> Parse(List<SuppliesBaseInformation> orderList, bool isEnableDisplyaLifePageCount, IEnumerable<BrInfoMaintenaceBlockData> dataBlocks)
        {
            // A null order list gives an empty list, not null. Results keep the order of
            // orderList, minus the dropped entries.
            var ret = orderList?.Select(
                    (supplyBaseInfo) =>
                    {
                        return GetSupplyStatus(dataBlocks, supplyBaseInfo, isEnableDisplyaLifePageCount);
                    })
                    .Where((supplyStatus) => supplyStatus != null)
                    .ToList();

            return ret ?? new List<ISupplyStatus>();
        }

        static ISupplyStatus GetSupplyStatus(IEnumerable<BrInfoMaintenaceBlockData> dataList, SuppliesBaseInformation baseInfo, bool isEnableDisplyaLifePageCount)
        {
            // Every type other than Ink_Toner is read by the document scanner reader, not just
            // scanner supplies.
            if (baseInfo.Type != SuppliesType.Ink_Toner)
            {
                return GetSupplyStatusDocumentScanner(dataList, baseInfo);
            }

            return GetSupplyStatusInkToner(dataList, baseInfo, isEnableDisplyaLifePageCount);
        }

        /// <summary>
        /// V2 returns null only when the new remaining block is absent and the old one is present.
        /// Otherwise V1 is never tried.
        /// </summary>
        static ISupplyStatus GetSupplyStatusInkToner(IEnumerable<BrInfoMaintenaceBlockData> dataList, SuppliesBaseInformation baseInfo, bool isEnableDisplyaLifePageCount)
            => GetSupplyStatusInkToner_V2(dataList, baseInfo, isEnableDisplyaLifePageCount) ?? GetSupplyStatusInkToner_V1(dataList, baseInfo);

        static ISupplyStatus GetSupplyStatusInkToner_V2(IEnumerable<BrInfoMaintenaceBlockData> dataList, SuppliesBaseInformation baseInfo, bool isEnableDisplyaLifePageCount)
        {
            var holder = new SupplyIdHodler(baseInfo.DetailedType);

            var remaining = dataList.FindOrNull((int)holder.RemainningID);
            // Without the remaining block, a device that reports the old block is read by V1.
            if (remaining == null && dataList.FindOrNull((int)holder.OldRemainningID) != null)
            {
                return null;
            }
            // A missing or disabled remaining block, on a device without the old block, reads as
            // 0 percent rather than unknown, while the status can still come from its own block.
            var remainingPer = (remaining == null) ? 0 : remaining.Value.Value;
            // V2 always reports the remaining value on a fixed 0–100 scale, unlike V1, which takes
            // its maximum from the device.
            var remainingPerMax = 100;
            var statusType = GetSupplyStatusType(dataList, holder);

            // SimpleCartridge statuses carry the cartridge and sub-tank remaining values. Every
            // other method gets the drum life values instead.
            if (baseInfo.Method == SuppliesMethodType.SimpleCartridge)
            {
                var lifePageStatusISO      = GetLifePageStatus(dataList, holder, baseInfo, isISO: true,  isEnableDisplyaLifePageCount: isEnableDisplyaLifePageCount);
                var lifePageStatusCoverage = GetLifePageStatus(dataList, holder, baseInfo, isISO: false, isEnableDisplyaLifePageCount: isEnableDisplyaLifePageCount);
                var inkTonnerRemainCartridgeInfomation    = GetInkTonnerRemainInformation(dataList, holder, isCartridge: true);
                var inkTonnerRemainCartridgeSubTankInfomation = GetInkTonnerRemainInformation(dataList, holder, isCartridge: false);

                return new SimpleCartridgeStatus(
                            baseInfo: baseInfo,
                            statusType: statusType,
                            maxNum: remainingPerMax,
                            currentNum: remainingPer,
                            cartridge: inkTonnerRemainCartridgeInfomation,
                            tank: inkTonnerRemainCartridgeSubTankInfomation,
                            isolifePageStatus: lifePageStatusISO,
                            coveragelifePageStatus: lifePageStatusCoverage);
            }

            // Drum values are the block value divided by 100 with integer division. For example,
            // 12345 becomes 123, and a missing or disabled block gives -1.
            var drumLife       = GetBlockDataValue(dataList, holder.DrumLife);
            var singleDrumLife = GetBlockDataValue(dataList, holder.SingleDrumLife);

            return new InkTonnerSupplyStatus(
                        baseInfo: baseInfo,
                        statusType: statusType,
                        maxNum: remainingPerMax,
                        currentNum: remainingPer,
                        isolifePageStatus:      GetLifePageStatus(dataList, holder, baseInfo, isISO: true,  isEnableDisplyaLifePageCount: isEnableDisplyaLifePageCount),
                        coveragelifePageStatus: GetLifePageStatus(dataList, holder, baseInfo, isISO: false, isEnableDisplyaLifePageCount: isEnableDisplyaLifePageCount),
                        drumLife:       drumLife,
                        singleDrumLife: singleDrumLife);
        }

        static InkTonnerRemainInformation GetInkTonnerRemainInformation(IEnumerable<BrInfoMaintenaceBlockData> dataList, SupplyIdHodler holder, bool isCartridge)
        {
            // Missing or disabled blocks give a current value of -1 against the fixed maximum of
            // 100.
            var remainningID = (isCartridge) ? holder.SimpleCartridgeRemainningID : holder.SimpleCartridgeSubTankRemainningID;

            var blockData = dataList.FindOrNull((int)remainningID);
            if (blockData == null)
            {
                return new InkTonnerRemainInformation(-1, 100);
            }
            else
            {
                return new InkTonnerRemainInformation(blockData.Value.Value, 100);
            }
        }

        static LifePageStatus GetLifePageStatus(IEnumerable<BrInfoMaintenaceBlockData> dataList, SupplyIdHodler holder, SuppliesBaseInformation baseInfo, bool isISO, bool isEnableDisplyaLifePageCount)
        {
            // When display is off, no blocks are read and both ISO and coverage report not
            // supported.
            if (!isEnableDisplyaLifePageCount)
            {
                return LifePageStatus.CreateNotSupported();
            }

            var lifepageID       = isISO ? holder.LifePageCount_ISO : holder.LifePageCount_Coverage;
            var lifepageMaxID    = isISO ? holder.LifePageMaxCount_ISO : holder.LifePageMaxCount_Coverage;

            // The enable check is turned off so that disabled count blocks are still found. Their
            // flag is reused below instead.
            var lifepageBlockData    = dataList.FindOrNull((int)lifepageID,    isCheckEnableFlag: false);
            var lifepageMaxBlockData = dataList.FindOrNull((int)lifepageMaxID, isCheckEnableFlag: false);

            // Both the count and its maximum must be present. A count without its maximum reads as
            // not supported.
            if (lifepageBlockData == null || lifepageMaxBlockData == null)
            {
                return LifePageStatus.CreateNotSupported();
            }

            // A disabled count block means the device shows a hyphen, not the number.
            var isCheckedHardwareDate = !lifepageBlockData.IsEnable;
            return LifePageStatus.Create(maxNum: lifepageMaxBlockData.Value.Value, currentNum: lifepageBlockData.Value.Value, isHyphenDisplayedInDevice: isCheckedHardwareDate);
        }

        static ISupplyStatus GetSupplyStatusInkToner_V1(IEnumerable<BrInfoMaintenaceBlockData> dataList, SuppliesBaseInformation baseInfo)
        {
            var holder = new SupplyIdHodler(baseInfo.DetailedType);

            var rawTankOfBlockData = dataList.FindOrNull((int)holder.OldRemainningID);
            if (rawTankOfBlockData == null)
            {
                return null;
            }

            // The old block must hold exactly two bytes, the maximum and then the current value.
            // For example, {0x64, 0x32} gives 50 of 100. Any other length drops the entry.
            if (rawTankOfBlockData.Value.RawData.Length != 2)
            {
                return null;
            }

            var remainningPerMax = rawTankOfBlockData.Value.RawData[0];
            var remaining = GetSupplyStatusType(dataList, holder);
            var remainningPer = rawTankOfBlockData.Value.RawData[1];

            // V1 has no life-page or drum data, so those fields are null or -1.
            return new InkTonnerSupplyStatus(baseInfo, remaining, remainningPerMax, remainningPer, null, null, -1, -1);
        }

        /// <summary>
        /// Remaining and maximum come from two separate blocks, and both must be present and
        /// enabled.
        /// </summary>
        static ISupplyStatus GetSupplyStatusDocumentScanner(IEnumerable<BrInfoMaintenaceBlockData> dataList, SuppliesBaseInformation baseInfo)
        {
            var holder = new SupplyIdHodler(baseInfo.DetailedType);
            var remaining = dataList.FindOrNull((int)holder.RemainningID);
            var maxRemaining = dataList.FindOrNull((int)holder.MaxRemainningID);

            if (remaining == null || maxRemaining == null)
            {
                return null;
            }

            int remainingPerMax = maxRemaining.Value.Value;
            int remainingPer = remaining.Value.Value;
            // Any count below the maximum reports NearEmpty, so only a value at or above the
            // maximum is Ready.
            SuppliesStatusType status = (remainingPer < remainingPerMax) ? SuppliesStatusType.NearEmpty : SuppliesStatusType.Ready;

            // For example, 80 of 100 is NearEmpty and 100 of 100 is Ready. The current value is
            // passed as it is, even when it exceeds the maximum.
            return new InkTonnerSupplyStatus(baseInfo, status, remainingPerMax, remainingPer, null, null, -1, -1);
        }

        /// <summary>
        /// A missing or disabled status block, or a value with no matching enum member, gives
        /// Unknown rather than an invalid enum value.
        /// </summary>
        static SuppliesStatusType GetSupplyStatusType(IEnumerable<BrInfoMaintenaceBlockData> dataList, SupplyIdHodler holder)
        {
            var data = dataList.FindOrNull((int)holder.StatusID);
            if (data == null)
            {
                return SuppliesStatusType.Unknown;
            }

            return (System.Enum.IsDefined(typeof(SuppliesStatusType), data.Value.Value) == false)
                   ? SuppliesStatusType.Unknown
                   : (SuppliesStatusType)data.Value.Value;
        }

        static int GetBlockDataValue(IEnumerable<BrInfoMaintenaceBlockData> dataList, BrInfoMaitenaceID id)
        {
            var data = dataList.FindOrNull((int)id);
            return (data != null) ? (data.Value.Value / 100) : -1 /* -1のままで良い */;
        }
    }
}
