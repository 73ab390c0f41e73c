/*
 * Extension methods that turn parsed model information into DeviceInformation. Scanners get
 * scanner information. Every other device type gets printer information built from its supply
 * order, with each detailed supply type mapped to a SuppliesBaseInformation.
 */
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.ModelInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
using System.Collections.Generic;
using System.Linq;

namespace Norvirex.AppDevKit.Query2.Device.DeviceInfo
{
    public static class DeviceInformationHelper
    {
        /// <summary>
        /// this 拡張メソッドとしてコンパイルすることのできるクラスは、名前空間直下に作成する必要があるとのこと。
        /// ネストしているクラスでは上手く動かないので、このクラスは別クラスとしておきました。
        /// </summary>

        public static SuppliesBaseInformation ToSupplyBaseInformation(this SuppliesDetailedType self, SuppliesMethodType suppliesMethod)
        {
            // The middle branch relies on enum order: every value from BlackInkToner to
            // YellowInkToner counts as ink or toner and keeps the given method. Any other known
            // value is treated as paper with an Unknown method, and Unknown stays Unknown for all
            // fields. No model number is passed, so SuppliesModelNumber is null in each result.
            if (self == SuppliesDetailedType.Unknown)
                return new SuppliesBaseInformation(SuppliesType.Unknown, self, SuppliesMethodType.Unknown);
            else if (self >= SuppliesDetailedType.BlackInkToner && self <= SuppliesDetailedType.YellowInkToner)
                return new SuppliesBaseInformation(SuppliesType.Ink_Toner, self, suppliesMethod);
            else
                return new SuppliesBaseInformation(SuppliesType.Paper, self, SuppliesMethodType.Unknown);
        }

        public static IEnumerable<SuppliesBaseInformation> ToSupplyBaseInformation(this IEnumerable<SuppliesDetailedType> self, SuppliesMethodType suppliesMethod)
        {
            // Select is deferred; ToDeviceInformation calls ToList on the result, so the mapping
            // runs once there and the list is fixed.
            return self.Select(s => s.ToSupplyBaseInformation(suppliesMethod));
        }

        public static DeviceInformation ToDeviceInformation(this ModelInfoPJLData self, bool isEnableDisplayLifePageCount, SuppliesMethodType suppliesMethod)
        {
            // Every type other than Scanner, including unrecognised ones, takes the printer path
            // with supply information.
            if (self.DeviceType != BRDevKitQueryCommonDataLib.CommonData.DeviceType.Scanner)
                return DeviceInformation.CreatePrinterDeviceInformation(self.DeviceType, self.OrderOfSupply.ToSupplyBaseInformation(suppliesMethod).ToList(), isEnableDisplayLifePageCount, suppliesMethod);
            else
                return DeviceInformation.CreateScannerDeviceInformation();
        }
    }
}
