/*
 * Defines a supply level as a maximum and a current count marked with DataMember, plus enums that
 * classify supplies by kind, color, tray, status, genuineness and method.
 */
using System.Runtime.Serialization;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;

namespace Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply
{
    public interface ISupplyStatus
    {
        /// <summary>
        /// Maximum value
        /// </summary>
        [DataMember]
        int MaxNum { get; set; }

        /// <summary>
        /// Current value
        /// </summary>
        [DataMember]
        int CurrentNum { get; set; }
    }

    public enum SuppliesType
    {
        Ink_Toner = 0,
        Paper = 1,
        Unknown = 2,
    }
    public enum InkTonerColorType
    {
        Unknown = 0,
        Black = 1,
        Cyan = 2,
        Magenta = 3,
        Yellow = 4
    }
    /// <summary>
    /// Uses the same values as InkTonerColorType for the four colors but has no member for zero.
    /// </summary>
    public enum SupplyGenuineColorType
    {
        Black = 1,
        Cyan = 2,
        Magenta = 3,
        Yellow = 4
    }
    public enum PaperTrayType
    {
        /// <summary>
        /// The tray values skip 205, so PaperTray4 is 204 and PaperTray5 is 206. Arithmetic such as
        /// 200 plus a tray number gives the wrong value from tray five onward.
        /// </summary>
        PaperTray1 = 201,//BrPaperFeedingTray1
        PaperTray2 = 202,//BrPaperFeedingTray2
        PaperTray3 = 203,//BrPaperFeedingTray3
        PaperTray4 = 204,//BrPaperFeedingTray4
        PaperTray5 = 206,//BrPaperFeedingTray5
        PaperTray6 = 207,//BrPaperFeedingTray6
        Unknown = -1,
    }

    public enum SuppliesDetailedType
    {
        /// <summary>
        /// Combines the four color values of InkTonerColorType with the tray values of
        /// PaperTrayType, so a value of either enum can be cast to this one unchanged.
        /// </summary>
        BlackInkToner = 01,
        CyanInkToner = 02,
        MagentaInkToner = 03,
        YellowInkToner = 04,
        PaperTray1 = 201,//BrPaperFeedingTray1
        PaperTray2 = 202,//BrPaperFeedingTray2
        PaperTray3 = 203,//BrPaperFeedingTray3
        PaperTray4 = 204,//BrPaperFeedingTray4
        PaperTray5 = 206,//BrPaperFeedingTray5
        PaperTray6 = 207,//BrPaperFeedingTray6
        Unknown = -1,
    }

    public enum SuppliesStatusType
    {
        Ready = 1, //正常
        NearEmpty = 2,//残量少
        Empty = 3,//なし
        NoCartridge = 4,//インク未装着
        Empty_Warning = 5,//なし(警告)
        Toner_Ended = 6,//寿命
        CartridgeError = 7,//セットアップエラー
        /// <summary>
        /// Offline is 0 and Unknown is -1. Both are written last but sort below Ready in numeric
        /// order.
        /// </summary>
        Offline = 0,//オフライン
        Unknown = -1,//取得失敗
    }

    public enum SupplyGenuineType
    {
        NonSpecified = 0,
        Genuine = 1,     //純正
        NonGenuine = 2,  //非純正
        RecycledGenuine = 3, //リサイクル純正
        RecycledThirdParty = 4 //リサイクル
    }

    public enum SuppliesMethodType
    {
        Unknown = -1,
        Cartridge = 0,
        SimpleCartridge = 1,
        Tank = 2,
    }
}
