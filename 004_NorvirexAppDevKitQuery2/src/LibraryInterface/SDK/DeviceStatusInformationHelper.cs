/*
 * Converts internal device status into SDK status objects. The status code, message and type are
 * copied across. Each supply goes through the ISupplyStatus overload, which handles only ink or
 * toner supplies. Supplies of another kind, or with an unmapped color, become null and are
 * filtered out. Supply states are folded into fewer SDK states, and a remaining percentage is
 * derived from the current and maximum counts.
 */
namespace Norvirex.AppDevKit.Query2.LibraryInterface.SDK
{
    using System.Collections.Generic;
    using System.Linq;

    using DeviceStatusCodeSdk = Query2.Device.StatusInfo.StatusInformation;
    using BRDevKitQueryCommonDataLib = Query2.BRDevKitQueryCommonDataLib.CommonData;
    using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

    public class SdkDeviceStatusInformation
    {
        public int StatusCode { get; }

        public string StatusMessage { get; }
        public BRDevKitQueryCommonDataLib.StatusType Status { get; }
        public List<SdkInkTonerInformation> InkTonerList { get; }

        public SdkDeviceStatusInformation(int statusCode, string statusMessage, BRDevKitQueryCommonDataLib.StatusType status, List<SdkInkTonerInformation> inkTonerList = null)
        {
            this.StatusCode = statusCode;
            this.StatusMessage = statusMessage;
            this.Status = status;
            // A null list is replaced with an empty one, so InkTonerList is never null.
            this.InkTonerList = inkTonerList ?? new List<SdkInkTonerInformation>();
        }
    }

    public class SdkInkTonerInformation
    {
        public SdkInkTonerColorType Color { get; }
        public int CurrentPercentage { get; }
        public SdkInkTonerStatusType Status { get; }

        public SdkInkTonerInformation(SdkInkTonerColorType color, SdkInkTonerStatusType status, int currentPercentage)
        {
            this.Color = color;
            this.Status = status;
            this.CurrentPercentage = currentPercentage;
        }
    }

    internal static class SdkDeviceStatusInformationHelper
    {
        /// <summary>
        /// NearEmpty and Empty_Warning both become NearEmpty, and Empty and Toner_Ended both become
        /// Empty. Any status not listed becomes Unknown.
        /// </summary>
        public static SdkInkTonerStatusType ToSdkInkTonnerStatusType(this SuppliesStatusType self)
        {
            switch (self)
            {
                case SuppliesStatusType.Ready:
                    return SdkInkTonerStatusType.Ready;
                case SuppliesStatusType.NearEmpty:
                case SuppliesStatusType.Empty_Warning:
                    return SdkInkTonerStatusType.NearEmpty;
                case SuppliesStatusType.Empty:
                case SuppliesStatusType.Toner_Ended:
                    return SdkInkTonerStatusType.Empty;
                case SuppliesStatusType.NoCartridge:
                    return SdkInkTonerStatusType.NoCartridge;
                case SuppliesStatusType.CartridgeError:
                    return SdkInkTonerStatusType.CartridgeError;
                default:
                    return SdkInkTonerStatusType.Unknown;
            }
        }

        public static SdkDeviceStatusInformation ToSdkDeviceStatusInformation(this DeviceStatusCodeSdk self)
        {
            return new SdkDeviceStatusInformation(
                self.StatusCode,
                self.StatusMessage,
                self.StatusType,
                self.Supplies.Select(s =>
                    s.ToSdkInkTonnerInformation()).Where(s =>
                    s != null).ToList());
        }

        public static SdkInkTonerInformation ToSdkInkTonnerInformation(this ISupplyStatus self)
        {
            // The as-cast yields null for other supply kinds, and the overload below returns null
            // for that.
            return (self as InkTonnerSupplyStatus).ToSdkInkTonnerInformation();
        }

        public static SdkInkTonerInformation ToSdkInkTonnerInformation(this InkTonnerSupplyStatus self)
        {
            // Because of the null-conditional operator, a null supply also gives a null color, so
            // this single check covers both a missing supply and an unmapped color.
            var color = self?.Color.ToSdkInkTonerColorType();
            if (color == null)
            {
                return null;
            }
            var status = self.StatusType.ToSdkInkTonnerStatusType();
            // For a cartridge error, no cartridge, or an empty supply, the percentage is forced to
            // 0 whatever the counts say.
            var percentage = (status == SdkInkTonerStatusType.CartridgeError ||
                status == SdkInkTonerStatusType.NoCartridge ||
                status == SdkInkTonerStatusType.Empty)
                ? 0
                : CalucuratePercentage(self.CurrentNum, self.MaxNum);
            return new SdkInkTonerInformation(color.Value, status, percentage);
        }

        /// <summary>
        /// Only yellow, magenta, cyan and black are mapped. Any other color returns null, which
        /// drops that supply.
        /// </summary>
        public static SdkInkTonerColorType? ToSdkInkTonerColorType(this InkTonerColorType self)
        {
            switch (self)
            {
                case InkTonerColorType.Yellow:
                    return SdkInkTonerColorType.Yellow;
                case InkTonerColorType.Magenta:
                    return SdkInkTonerColorType.Magenta;
                case InkTonerColorType.Cyan:
                    return SdkInkTonerColorType.Cyan;
                case InkTonerColorType.Black:
                    return SdkInkTonerColorType.Black;
                default:
                    return null;
            }
        }
        /// <summary>
        /// The percentage uses integer division and is clamped to 0 through 100. For example, 37 of
        /// 50 gives 74, 60 of 50 gives 120 and is clamped to 100, and a maximum of 0 gives 0 rather
        /// than dividing by zero.
        /// </summary>
        private static int CalucuratePercentage(int currentNum, int maxNum)
        {
            if(maxNum == 0)
            {
                return 0;
            }
            var value = currentNum * 100 / maxNum;
            return value > 100
                ? 100
                : value < 0
                ? 0
                : value;
        }
    }
}
