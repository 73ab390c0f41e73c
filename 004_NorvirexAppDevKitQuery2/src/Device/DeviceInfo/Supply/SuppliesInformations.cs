/*
 * Data-contract types for supply status. SupplyStatusCommon gives every status a MaxNum and a
 * CurrentNum. Life-page, remaining-amount, paper and genuine statuses derive from it directly.
 * Ink/toner statuses go through BaseInfoedSupplyStatusCommon, which also keeps a
 * SuppliesBaseInformation giving the category, detailed type, method and model number.
 * SimpleCartridgeStatus extends the ink/toner status with separate cartridge and tank remaining
 * amounts. Only members marked DataMember take part in serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply
{
    [DataContract]
    public class InkTonnerSupplyStatus : BaseInfoedSupplyStatusCommon
    {
        /// <summary>
        /// Null life-page arguments become not-supported instances, so both life-page properties
        /// are non-null right after construction; drum values default to -1 when they are not
        /// given.
        /// </summary>
        public InkTonnerSupplyStatus(SuppliesBaseInformation baseInfo, SuppliesStatusType statusType, int maxNum, int currentNum, LifePageStatus isolifePageStatus = null, LifePageStatus coveragelifePageStatus = null, int drumLife = -1, int singleDrumLife = -1) :base(baseInfo, maxNum, currentNum)
        {
            StatusType = statusType;
            IsoLifePageStatus = isolifePageStatus ?? LifePageStatus.CreateNotSupported();
            CoverageLifePageStatus = coveragelifePageStatus ?? LifePageStatus.CreateNotSupported();
            // MethodType and ModelNumber are copied from the base information once, here; later
            // changes to BaseInfo do not update them.
            MethodType = BaseInfo.Method;
            ModelNumber = BaseInfo.SuppliesModelNumber;
            // Only the four ink/toner detailed types map to a color; every other detailed type
            // gives Unknown.
            Color = baseInfo.DetailedType == SuppliesDetailedType.BlackInkToner ? InkTonerColorType.Black :
                        baseInfo.DetailedType == SuppliesDetailedType.CyanInkToner ? InkTonerColorType.Cyan :
                        baseInfo.DetailedType == SuppliesDetailedType.MagentaInkToner ? InkTonerColorType.Magenta :
                        baseInfo.DetailedType == SuppliesDetailedType.YellowInkToner ? InkTonerColorType.Yellow : InkTonerColorType.Unknown;
            DrumLife = drumLife;
            SingleDrumLife = singleDrumLife;
        }

        [DataMember]
        public InkTonerColorType Color { get; set; }
        [DataMember]
        public SuppliesStatusType StatusType { get; set; }
        [DataMember]
        public SuppliesMethodType MethodType { get; set; }
        [DataMember]
        public LifePageStatus IsoLifePageStatus { get; set; }
        [DataMember]
        public LifePageStatus CoverageLifePageStatus { get; set; }
        [DataMember]
        public string ModelNumber { get; set; }
        [DataMember]
        public int DrumLife { get; set; }
        [DataMember]
        public int SingleDrumLife { get; set; }
    }

    /// <summary>
    /// F2-2m 対応
    /// </summary>
    [DataContract]
    public class SimpleCartridgeStatus : InkTonnerSupplyStatus
    {
        /// <summary>
        /// Calls the base constructor without drum values, so DrumLife and SingleDrumLife stay -1.
        /// </summary>
        public SimpleCartridgeStatus(SuppliesBaseInformation baseInfo, SuppliesStatusType statusType, int maxNum, int currentNum, InkTonnerRemainInformation cartridge, InkTonnerRemainInformation tank, LifePageStatus isolifePageStatus = null, LifePageStatus coveragelifePageStatus = null) : base(baseInfo, statusType, maxNum, currentNum, isolifePageStatus, coveragelifePageStatus)
        {
            StatusType = statusType;
            Cartridge = cartridge;
            Tank = tank;
        }

        /// <summary>
        /// Cartridge and tank each carry their own MaxNum and CurrentNum, separate from the counts
        /// of the status itself.
        /// </summary>
        [DataMember]
        public InkTonnerRemainInformation Cartridge { get; set; }
        [DataMember]
        public InkTonnerRemainInformation Tank { get; set; }
    }

    [DataContract]
    public class LifePageStatus : SupplyStatusCommon
    {
        /// <summary>
        /// The static factories below cover the two usual cases, so callers rarely set IsSupported
        /// by hand.
        /// </summary>
        public LifePageStatus( bool isSupported, int maxNum, int currentNum, bool isLowLifePage) : base(maxNum, currentNum)
        {
            IsSupported = isSupported;
            IsLowLifePage = isLowLifePage;
        }

        /// <summary>
        /// LifePageが計測対象となるタイプの機種であるか
        /// </summary>
        [DataMember]
        public bool IsSupported { get; set; }
        /// <summary>
        /// trueになるとLifeが少なくなっているのでアラートを出すようにして下さい
        /// </summary>
        [DataMember]
        public bool IsLowLifePage { get; set; }

        public static LifePageStatus CreateNotSupported() => new LifePageStatus(false, 0, 0, false);
        /// <summary>
        /// Marks the status as supported and stores the device's hyphen-display flag as
        /// IsLowLifePage; CreateNotSupported instead gives an unsupported status with zero counts.
        /// </summary>
        public static LifePageStatus Create(int maxNum, int currentNum, bool isHyphenDisplayedInDevice) => new LifePageStatus(true, maxNum, currentNum, isHyphenDisplayedInDevice);
    }

    [DataContract]
    public class InkTonnerRemainInformation : SupplyStatusCommon
    {
        /// <summary>
        /// The argument order is current first, unlike the base constructor: new
        /// InkTonnerRemainInformation(40) gives MaxNum 100 and CurrentNum 40.
        /// </summary>
        public InkTonnerRemainInformation(int currentNum, int maxNum = 100) : base(maxNum, currentNum)
        {
        }
    }


    [DataContract]
    public class PaperSupplyStatus : SupplyStatusCommon
    {
        public PaperSupplyStatus(PaperTrayType paperTrayType, int maxNum, int currentNum) : base(maxNum, currentNum)
        {
            PaperTray = paperTrayType;
        }

        [DataMember]
        public PaperTrayType PaperTray { get; set; }
    }

    [DataContract]
    public abstract class SupplyStatusCommon : ISupplyStatus
    {
        [DataMember]
        public int MaxNum { get; set; }
        [DataMember]
        public int CurrentNum { get; set; }

        /// <summary>
        /// 全ての消耗品はMax/Currentを持つようにして制御を共通化
        /// 以下のうち、表示順序はデバイス送信順
        /// 2018.10.6～
        /// 表示の整理～MaxNum/CurrentNumの意味
        /// InkTonner   Max:常に100%     Current：現在値 (-1は異常値 nullは通信エラー)　※一つでも-1の場合は統合制御コードに統合して"--"で表示
        ///                               ※InkTonnerが「BK/C/M/Y/LifePage（ISO/Coverage）」で制御
        /// LifePage    Max:BK-LifePageの最大値  Current:現在値　(-1は異常値 nullは通信エラー)　true/false:デバイスに"--"を表示させるか　※InkTonnerとは独立制御
        /// Paper       Max:常に100%     Current：
        /// Service     Max:常に100%     Current：現在値 (-1:正常 初回起動時 (a):検品中 H:エラー)
        /// </summary>
        /// <param name="maxNum">上限値(0-100 %)　(-1は異常値 nullは通信エラー)</param>
        /// <param name="currentNum">現在値(0-100 %)　(-1は異常値 nullは通信エラー)</param>
        public SupplyStatusCommon(int maxNum, int currentNum)
        {
            this.MaxNum = maxNum;
            this.CurrentNum = currentNum;
        }
    }

    [DataContract]
    public class SupplyGenuineStatus : SupplyStatusCommon
    {
        [DataMember]
        public SupplyGenuineColorType GenuineColorType { get; set; }
        [DataMember]
        public SupplyGenuineType GenuineType { get; set; }
        /// <summary>
        /// A genuine status carries no counts, so MaxNum and CurrentNum are both 0.
        /// </summary>
        public SupplyGenuineStatus(SupplyGenuineColorType color, SupplyGenuineType genuine) : base(0, 0)
        {
            GenuineColorType = color;
            GenuineType = genuine;
        }
    }

    [DataContract]
    public abstract class BaseInfoedSupplyStatusCommon : SupplyStatusCommon
    {
        /// <summary>
        /// Protected yet serialized: DataContractSerializer includes non-public members marked
        /// DataMember, and derived types read this property directly.
        /// </summary>
        [DataMember]
        protected SuppliesBaseInformation BaseInfo { get; set; }

        public BaseInfoedSupplyStatusCommon(SuppliesBaseInformation baseInfo, int maxNum, int currentNum) : base(maxNum, currentNum)
        {
            BaseInfo = baseInfo;
        }
    }
    
    [DataContract]
    public class SuppliesBaseInformation
    {
        [DataMember]
        public SuppliesType Type { get; set; }

        [DataMember]
        public SuppliesDetailedType DetailedType { get; set; }

        [DataMember]
        public string SuppliesModelNumber { get; set; }

        [DataMember]
        public SuppliesMethodType Method { get; set; }

        /// <summary>
        /// Method defaults to Unknown and the model number to null when they are omitted;
        /// DeviceInformationHelper passes only the first three arguments.
        /// </summary>
        public SuppliesBaseInformation(SuppliesType type, SuppliesDetailedType detailedType, SuppliesMethodType method = SuppliesMethodType.Unknown, string suppliesModelNumber = null)
        {
            Type = type;
            DetailedType = detailedType;
            SuppliesModelNumber = suppliesModelNumber;
            Method = method;
        }
    }
}
